using Circuit2.Elements;
using CoreGraphics;
using Graphance;
using OpenTK;
using SceneKit;
using UIKit;

namespace Circuit2.Geometry
{
	public struct LineSegment2
	{
		/// <summary>
		/// Segment running from start to end in 2D.
		/// </summary>
		public LineSegment2(Vector2 start, Vector2 end)
		{
		}
	}
}
