// Stand-in for Apple's CoreGraphics contexts as Xamarin.iOS names them: paths and bitmap contexts (over the
// caller's bytes); nothing draws.
namespace CoreGraphics
{
	public partial class CGContext
	{
		public void MoveTo (nfloat x, nfloat y) { }
		public void AddLineToPoint (nfloat x, nfloat y) { }
	}

	public enum CGImageAlphaInfo { None, PremultipliedLast, PremultipliedFirst, Last, First, NoneSkipLast, NoneSkipFirst }

	public class CGColorSpace
	{
		public static CGColorSpace CreateDeviceRGB () => new CGColorSpace ();
	}

	public class CGBitmapContext : CGContext
	{
		public CGBitmapContext (byte[] data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
		{
		}
	}
}
