/*
 * Abstract alkaline cylinder cell. Subclasses pass in its diameter and length, and the constructor
 * stretches each port's position by that length. Material updates go through a static cache shared
 * by every instance, together with the diameter.
 */
using Newtonsoft.Json;
using UIKit;
using SceneKit;
using CoreGraphics;
using Circuit2.Utilities;

namespace Circuit2.Elements.Batteries
{
	public abstract class CylinderAlkalineBattery : AlkalineBatteryBase
	{
		public readonly double Diameter;

		private readonly double length;

		/// <summary>
		/// Battery mass in kg.
		/// </summary>
		public static readonly double BatteryMass;

		private static readonly Cache<int, SCNMaterial> materials = new Cache<int, SCNMaterial> ();

		public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Alkaline_battery";

		/// <summary>
		/// Base constructors run first, so Ports is already populated when the loop below scales
		/// each position by length.
		/// </summary>
		protected CylinderAlkalineBattery (double diameter, double length)
		{
			Diameter = diameter;
			this.length = length;
			// The lugs at the cell's two ends.
			foreach (var p in Ports)
				p.Position *= (float) length;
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
