// Stand-in for Apple's CoreGraphics contexts as Xamarin.iOS names them: paths and bitmap contexts (over the
// caller's bytes); nothing draws.
using System;

namespace CoreGraphics
{
	public partial class CGContext
	{
		public void MoveTo (nfloat x, nfloat y) { }
		public void AddLineToPoint (nfloat x, nfloat y) { }
		public void AddLines (CGPoint[] points) { }
		/// <summary>
		/// The transform is dropped here, so unlike CoreGraphics the current transformation matrix
		/// never changes for the calls that follow.
		/// </summary>
		public void ConcatCTM (CGAffineTransform transform) { }
		public void SelectFont (string name, nfloat size, CGTextEncoding encoding) { }
		public void ShowTextAtPoint (nfloat x, nfloat y, string text) { }
		public void SetShadow (CGSize offset, nfloat blur) { }
		public void SetShadow (CGSize offset, nfloat blur, CGColor color) { }
		public void DrawImage (CGRect rect, CGImage image) { }
	}

	public class CGImage
	{
	}

	public enum CGTextEncoding { MacRoman }

	/// <summary>A 2D affine transform: a point (x, y) goes to (xx x + xy y + x0, yx x + yy y + y0).</summary>
	public struct CGAffineTransform
	{
		public nfloat xx, yx, xy, yy, x0, y0;

		public CGAffineTransform (nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
		{
			this.xx = xx; this.yx = yx; this.xy = xy; this.yy = yy; this.x0 = x0; this.y0 = y0;
		}

		public static CGAffineTransform MakeScale (nfloat sx, nfloat sy) => new CGAffineTransform (sx, 0, 0, sy, 0, 0);

		public static CGAffineTransform MakeTranslation (nfloat tx, nfloat ty) => new CGAffineTransform (1, 0, 0, 1, tx, ty);

		public static CGAffineTransform MakeRotation (nfloat angle) =>
			new CGAffineTransform (Math.Cos (angle), Math.Sin (angle), -Math.Sin (angle), Math.Cos (angle), 0, 0);

		/// <summary>a then b.</summary>
		public static CGAffineTransform Multiply (CGAffineTransform a, CGAffineTransform b) =>
			new CGAffineTransform (a.xx * b.xx + a.yx * b.xy, a.xx * b.yx + a.yx * b.yy, a.xy * b.xx + a.yy * b.xy, a.xy * b.yx + a.yy * b.yy,
				a.x0 * b.xx + a.y0 * b.xy + b.x0, a.x0 * b.yx + a.y0 * b.yy + b.y0);

		public CGPoint TransformPoint (CGPoint p) => new CGPoint (xx * p.X + xy * p.Y + x0, yx * p.X + yy * p.Y + y0);
	}

	public enum CGImageAlphaInfo { PremultipliedLast }

	public class CGColorSpace
	{
		public static CGColorSpace CreateDeviceRGB () => new CGColorSpace ();
	}

	public partial class CGBitmapContext : CGContext
	{
		/// <summary>
		/// The bytes are never written in this stub, unlike CoreGraphics, which renders into the
		/// caller's buffer. They keep what the caller put there.
		/// </summary>
		public CGBitmapContext (byte[] data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
		{
		}
	}
}
