/*
 * Abstract lithium-ion battery layer that only overrides the WikipediaUrl property.
 */
using SceneKit;
using UIKit;
using CoreGraphics;

namespace Circuit2.Elements.Batteries
{
    public abstract class LiIonBatteryBase : BatteryBase
    {
		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Lithium-ion_battery";

        protected LiIonBatteryBase ()
        {
        }
    }
}
