// Stand-in for Apple's CoreGraphics as Xamarin.iOS names it: the drawing calls of the parts' screens and
// textures. Nothing is drawn.
using System;
using Foundation;

namespace CoreGraphics
{
	public enum CGTextDrawingMode { Fill }

	public partial class CGContext
	{
		public void SetAllowsAntialiasing (bool allows) { }
		public void SetAllowsFontSmoothing (bool allows) { }
		public void SetShouldSmoothFonts (bool should) { }
		public void SetShouldAntialias (bool should) { }
		public void SetFillColor (nfloat red, nfloat green, nfloat blue, nfloat alpha) { }
		public void SetTextDrawingMode (CGTextDrawingMode mode) { }
		public void StrokeLineSegments (CGPoint[] points) { }
		public void StrokeRect (CGRect rect) { }
		public void FillEllipse (CGRect rect) { }
		public void ShowTextAtPoint (nfloat x, nfloat y, string str, int count) { }
	}

	public partial class CGBitmapContext
	{
		/// <summary>An image of what was drawn.</summary>
		public CGImage ToImage () => new CGImage ();
	}
}
