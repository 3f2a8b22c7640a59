using SceneKit;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.Elements.Batteries
{
    /// <summary>
    /// AA cell; overrides the alkaline article link with its own size-specific page.
    /// </summary>
    public class AABattery : CylinderAlkalineBattery
    {
		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/AA_battery";
	}
}
