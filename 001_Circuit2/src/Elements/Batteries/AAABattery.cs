/*
 * Models an alkaline cylinder cell of the AAA size by passing its fixed diameter and length,
 * scaled by Global.mm, to the shared cylinder base.
 */
using SceneKit;
using UIKit;

namespace Circuit2.Elements.Batteries
{
    public class AAABattery : CylinderAlkalineBattery
    {
        /// <summary>
        /// 10.5 mm across and 44.5 mm long.
        /// </summary>
        public AAABattery () : base (10.5*Global.mm, 44.5*Global.mm)
        {
        }

		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Alkaline_battery";
	}
}
