/*
 * An immutable 3D box held as two corners. It can be built from the corners directly, from points,
 * or from other boxes, and its centre and size are derived from the corners.
 */
using System.Collections.Generic;
using OpenTK;
using Circuit2.Elements;
using CoreGraphics;
using SceneKit;
using UIKit;

namespace Circuit2.Geometry
{
	public readonly struct Box3
	{
		public readonly SCNVector3 Min, Max;

		public Box3(SCNVector3 min, SCNVector3 max)
		{
			Min = min;
			Max = max;
		}

		/// <summary>
		/// Example: Min (0,0,0) and Max (2,4,6) give a centre of (1,2,3) and a size of (2,4,6).
		/// </summary>
		public SCNVector3 Center => (Min + Max) / 2;

		public SCNVector3 Size => Max - Min;

		public void Deconstruct(out SCNVector3 min, out SCNVector3 max)
		{
			min = Min;
			max = Max;
		}

		/// <summary>
		/// The smallest box holding the points; no points give an empty box at the origin.
		/// </summary>
		public Box3(IEnumerable<SCNVector3> points)
		{
			var first = true;
			Min = Max = SCNVector3.Zero;
			foreach (var p in points)
			{
				// The first point sets both corners, so the zero start never widens the box.
				Min = first ? p : new SCNVector3(System.Math.Min(Min.X, p.X), System.Math.Min(Min.Y, p.Y), System.Math.Min(Min.Z, p.Z));
				Max = first ? p : new SCNVector3(System.Math.Max(Max.X, p.X), System.Math.Max(Max.Y, p.Y), System.Math.Max(Max.Z, p.Z));
				first = false;
			}
		}

		/// <summary>
		/// Each box adds its two corners, so the result bounds every box given.
		/// </summary>
		public Box3(IEnumerable<Box3> points) : this(System.Linq.Enumerable.SelectMany(points, b => new[] { b.Min, b.Max }))
		{
		}
	}
}
