/*
 * Abstract lithium-ion cylinder cell that keeps the diameter and length passed in by subclass
 * constructors. For styling, it hands its diameter and a static material cache, shared by all
 * instances, to the inherited UpdateMaterial helper.
 */
using Newtonsoft.Json;
using UIKit;
using SceneKit;
using CoreGraphics;
using Circuit2.Utilities;

namespace Circuit2.Elements.Batteries
{
	public abstract class CellLiIonBattery : CellLiIonBatteryBase
	{
		public readonly double Diameter;

		private readonly double length;

		/// <summary>
		/// Battery mass in kg.
		/// </summary>
		public static readonly double BatteryMass;

		/// <summary>
		/// Static, so one cache serves every cell of this class whatever its size.
		/// </summary>
		private static readonly Cache<int, SCNMaterial> materials = new Cache<int, SCNMaterial> ();

		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Lithium-ion_battery";

		protected CellLiIonBattery (double diameter, double length)
		{
			Diameter = diameter;
			this.length = length;
		}

		/// <summary>
		/// Delegates to the base overload with this class's own cache and diameter.
		/// </summary>
		protected override void UpdateMaterial ()
		{
			UpdateMaterial (materials, Diameter);
		}
	}
}
