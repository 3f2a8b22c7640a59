using Circuit2.Geometry;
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
		public float X { set; get; } = float.NaN;
		public float Y { set; get; } = float.NaN;
		public float Drill { set; get; } = float.NaN;
        public float Diameter { set; get; } = float.NaN;
        /// <summary>
        /// The pad's name in the package; the readers keep Name the same.
        /// </summary>
        public string Number { set; get; }

        /// <summary>
        /// The file gives a pad no layer: pads stand on EAGLE's Pads layer, 17.
        /// </summary>
        public Pad ()
        {
            LayerIndex = 17;
        }
	}
}
