/*
 * A point with double coordinates, plus helpers that place a point on the line between two others.
 * The ends come in by ref and the results go out through out parameters.
 */
using System;

namespace Circuit
{
	public struct CircuitPointD
	{
		public double X;
		public double Y;

		public CircuitPointD (double x, double y)
		{
			X = x;
			Y = y;
		}

		public CircuitPointD (CircuitPoint p)
		{
			X = p.X;
			Y = p.Y;
		}

		/// <summary>
		/// Places c at the fraction f/g of the way from a to b. With f = 1 and g = 4, c lies a
		/// quarter of the way from a.
		/// </summary>
		public static void InterpPoint (
			ref CircuitPointD a,
			ref CircuitPointD b,
			out CircuitPointD c,
			double f, double g)
		{
			c.Y = a.Y + (b.Y - a.Y) * f / g;
			c.X = a.X + (b.X - a.X) * f / g;
		}

		public static void InterpPoint (
			ref CircuitPointD a,
			ref CircuitPointD b,
			out CircuitPointD c, double f)
		{
			c.Y = a.Y + (b.Y - a.Y) * f;
			c.X = a.X + (b.X - a.X) * f;
		}

		/// <summary>
		/// Takes the unit direction from a to b. Then c steps f*g in from a, and d steps f*g back
		/// from b along that direction.
		/// </summary>
		public static void InterpPoint2 (
			ref CircuitPointD a,
			ref CircuitPointD b,
			out CircuitPointD c, out CircuitPointD d,
			double f, double g)
		{
			var dx = b.X - a.X;
			var dy = b.Y - a.Y;
			var len = Math.Sqrt (dx * dx + dy * dy);
			dx /= len;
			dy /= len;

			c.X = a.X + dx * f * g;
			c.Y = a.Y + dy * f * g;

			d.X = b.X - dx * f * g;
			d.Y = b.Y - dy * f * g;
		}
	}
}
