using SceneKit;
using UIKit;
using Circuit2.Resources;

namespace Circuit2.Elements.Batteries
{
    public class AAABattery : CylinderAlkalineBattery
    {
		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Alkaline_battery";
	}
}
