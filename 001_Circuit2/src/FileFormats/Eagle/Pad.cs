using Circuit2.FileFormats.Schematic;
using Circuit2.Geometry;
using Circuit.iOS;
using CoreGraphics;
using NGraphics;
using SceneKit;
using Circuit2.Utilities;
using OpenTK;

namespace Circuit2.FileFormats.Eagle
{
	//<pad x="0" y="0" drill="1.016" diameter="1.2192"/>
	public class Pad : DrawingElement
	{
		/// <summary>
		/// Every field starts as NaN, so an unset drill or diameter differs from zero.
		/// </summary>
		public float X { set; private get; } = float.NaN;
		public float Y { set; private get; } = float.NaN;
		public float Drill { set; private get; } = float.NaN;
        public float Diameter { set; private get; } = float.NaN;
	}
}
