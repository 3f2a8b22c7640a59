/*
 * A 2D line segment held as its start and end points.
 */
using Circuit2.Elements;
using CoreGraphics;
using OpenTK;
using SceneKit;
using UIKit;

namespace Circuit2.Geometry
{
	public struct LineSegment2
	{
		public readonly Vector2 Start, End;

		public LineSegment2(Vector2 start, Vector2 end)
		{
			Start = start;
			End = end;
		}
	}
}
