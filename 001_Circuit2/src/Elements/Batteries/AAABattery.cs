using SceneKit;
using UIKit;

namespace Circuit2.Elements.Batteries
{
    public class AAABattery : CylinderAlkalineBattery
    {
        /// <summary>
        /// 10.5 mm across and 44.5 mm long, in centimetres.
        /// </summary>
        public AAABattery () : base (1.05, 4.45)
        {
        }

		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Alkaline_battery";
	}
}
