/*
 * Carries a hole's position and drill size; each starts as NaN, so a value never set can be told
 * from zero.
 */
using Circuit2.Geometry;
using CoreGraphics;
using NGraphics;
using SceneKit;
using Circuit2.Utilities;
using OpenTK;

namespace Circuit2.FileFormats.Eagle
{
	// <hole x="0" y="0" drill="2"/>
	public class Hole : DrawingElement
	{
		public float X { set; get; } = float.NaN;
		public float Y { set; get; } = float.NaN;
		public float Drill { set; get; } = float.NaN;
	}
}
