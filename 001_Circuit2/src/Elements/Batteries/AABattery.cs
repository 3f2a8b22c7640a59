/*
 * Models an alkaline cylinder cell of the AA size by passing its fixed diameter and length, scaled
 * by Global.mm, to the shared cylinder base class.
 */
using SceneKit;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.Elements.Batteries
{
    public class AABattery : CylinderAlkalineBattery
    {
        /// <summary>
        /// 14.5 mm across and 50.5 mm long.
        /// </summary>
        public AABattery () : base (14.5*Global.mm, 50.5*Global.mm)
        {
        }

		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/AA_battery";
	}
}
