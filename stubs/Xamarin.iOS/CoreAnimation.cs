// Stand-in for Apple's CoreAnimation as Xamarin.iOS names it: animations are kept as values, nothing animates.
using Foundation;

namespace CoreAnimation
{
	public class CAAnimation : NSObject
	{
		public double Duration { get; set; }
		public CAMediaTimingFunction TimingFunction { get; set; }
	}

	public class CABasicAnimation : CAAnimation
	{
		public string KeyPath { get; private set; }
		public NSObject From { get; set; }
		public NSObject To { get; set; }

		public static CABasicAnimation FromKeyPath (string path) => new CABasicAnimation { KeyPath = path };
	}

	public class CAMediaTimingFunction : NSObject
	{
		public static readonly NSString Linear = new NSString ("linear");
		public static readonly NSString EaseIn = new NSString ("easeIn");
		public static readonly NSString EaseOut = new NSString ("easeOut");
		public static readonly NSString EaseInEaseOut = new NSString ("easeInEaseOut");

		public NSString Name { get; private set; }

		public static CAMediaTimingFunction FromName (NSString name) => new CAMediaTimingFunction { Name = name };
	}
}

namespace CoreAnimation
{
	public enum CATextLayerAlignmentMode { Natural, Left, Right, Center, Justified }

	/// <summary>A 3D transform of a layer, as its sixteen values.</summary>
	public struct CATransform3D
	{
		public nfloat m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44;
	}

	/// <summary>A layer of text: it keeps what it shows and where; drawing it into a context draws nothing.</summary>
	public class CATextLayer : CALayer
	{
		public string String { get; set; }
		public nfloat FontSize { get; set; } = 36;
		public CATextLayerAlignmentMode TextAlignmentMode { get; set; } = CATextLayerAlignmentMode.Natural;
		public CoreGraphics.CGColor ForegroundColor { get; set; }
		public bool Wrapped { get; set; }
		public CoreGraphics.CGRect Frame { get; set; }
		public CoreGraphics.CGPoint Position { get; set; }
		public CoreGraphics.CGPoint AnchorPoint { get; set; } = new CoreGraphics.CGPoint (0.5, 0.5);
		public CATransform3D Transform { get; set; } = new CATransform3D { m11 = 1, m22 = 1, m33 = 1, m44 = 1 };

		public void DrawInContext (CoreGraphics.CGContext ctx) { }
	}
}
