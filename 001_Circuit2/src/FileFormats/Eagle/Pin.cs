/*
 * Carries a pin's X and Y position; both start as NaN, so an unset coordinate can be told from
 * zero.
 */
using Circuit2.Geometry;
using CoreGraphics;
using NGraphics;
using SceneKit;
using Circuit2.Utilities;
using OpenTK;

namespace Circuit2.FileFormats.Eagle
{
	// <pin name="K" x="0" y="1.3970" length="middle" rot="R270"/>
	public class Pin : DrawingElement
	{
		public float X { set; get; } = float.NaN;
		public float Y { set; get; } = float.NaN;
	}
}
