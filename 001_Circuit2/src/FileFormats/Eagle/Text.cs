/*
 * Carries a text element's position, size, font, alignment and string; the numbers start as NaN
 * and the strings as null, so unset fields can be told from real values.
 */
using Circuit2.Geometry;
using CoreGraphics;
using NGraphics;
using SceneKit;
using Circuit2.Utilities;
using OpenTK;

namespace Circuit2.FileFormats.Eagle
{
	//<text x="-29.21" y="21.59" size="1.778" layer="99" align="center-left">&gt;NET</text>
	public class Text : DrawingElement
	{
		public float X { set; get; } = float.NaN;
        public float Y { set; get; } = float.NaN;
        public float Size { set; get; } = float.NaN;
        public string Font { set; get; } = null;
        public string Align { set; get; } = null;
        public string Value { set; get; } = null;
	}
}
