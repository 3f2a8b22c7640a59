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
		public Box3(SCNVector3 min, SCNVector3 max)
		{
		}

		/// <summary>
		/// Allows var (min, max) = box.
		/// </summary>
		public void Deconstruct(out SCNVector3 min, out SCNVector3 max)
		{
			min = default;
			max = default;
		}

		public Box3(IEnumerable<SCNVector3> points)
		{
		}

		/// <summary>
		/// Bounds built from other boxes rather than from points.
		/// </summary>
		public Box3(IEnumerable<Box3> points)
		{
		}
	}
}
