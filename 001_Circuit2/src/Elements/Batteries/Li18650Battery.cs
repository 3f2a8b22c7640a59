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
		/// <summary>
		/// 18 mm across and 65 mm long.
		/// </summary>
		public static readonly double Diameter = 18*Global.mm;

		private static readonly double length = 65*Global.mm;

		/// <summary>
		/// Battery mass in kg.
		/// </summary>
		public static readonly double BatteryMass = 0.046;

		static Lazy<SCNGeometry> sharedGeometry;

		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Lithium-ion_battery";

		public Li18650Battery ()
		{
			// The lugs at the cell's two ends.
			foreach (var p in Ports)
				p.Position *= (float) length;
		}

		public override void Mutate (Random random)
		{
			// A cell of another colour.
			Color = UIColor.FromHSBA (random.NextDouble (), 0.8, 0.7, 1);
		}

		UIColor color;
		/// <summary>
		/// Common.Set runs the callback, so a colour change refreshes the material.
		/// </summary>
		public UIColor Color { get => color; set { Common.Set (ref color, value, () => UpdateMaterial ()); } }

		protected override void UpdateMaterial ()
		{
			if (GeometryNode.Geometry != null && color != null) {
				GeometryNode.Geometry.FirstMaterial.Diffuse.Contents = color;
			}
		}
	}
}
