using System;
using Newtonsoft.Json;
using UIKit;
using SceneKit;
using CoreGraphics;
using Circuit2.Utilities;

namespace Circuit2.Elements.Batteries
{
	/// <summary>
	/// 18650 lithium-ion cell with a user-settable colour.
	/// </summary>
	public class Li18650Battery : LiIonBatteryBase, IHasColor
	{
		public static readonly double Diameter;

		private static readonly double length;

		/// <summary>
		/// Battery mass in kg.
		/// </summary>
		public static readonly double BatteryMass;

		static Lazy<SCNGeometry> sharedGeometry;

		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Lithium-ion_battery";

		public Li18650Battery ()
		{
		}

		public override void Mutate (Random random)
		{
		}

		UIColor color;
		/// <summary>
		/// Common.Set runs the callback, so a colour change refreshes the material.
		/// </summary>
		public UIColor Color { set { Common.Set (ref color, value, () => UpdateMaterial ()); } }

		protected override void UpdateMaterial ()
		{
		}
	}
}
