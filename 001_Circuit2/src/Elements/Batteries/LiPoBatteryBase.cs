/*
 * Abstract lithium-polymer battery layer that only overrides the WikipediaUrl property.
 */
using SceneKit;
using UIKit;

namespace Circuit2.Elements.Batteries
{
    public abstract class LiPoBatteryBase : BatteryBase
    {
		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Lithium_polymer_battery";

	    protected LiPoBatteryBase ()
        {
        }
    }
}
