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
		public NSObject From { get; set; }
		public NSObject To { get; set; }

		public static CABasicAnimation FromKeyPath (string path) => new CABasicAnimation ();
	}

	public class CAMediaTimingFunction : NSObject
	{
		public static readonly NSString EaseIn = new NSString ("easeIn");
		public static readonly NSString EaseOut = new NSString ("easeOut");

		public static CAMediaTimingFunction FromName (NSString name) => new CAMediaTimingFunction ();
	}
}

namespace CoreAnimation
{
	public enum CATextLayerAlignmentMode { Natural, Left, Right, Center }

	/// <summary>A 3D transform of a layer, as the values of its matrix that the program sets.</summary>
	public struct CATransform3D
	{
		public nfloat m12, m21;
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
		public CATransform3D Transform { get; set; }

		public void DrawInContext (CoreGraphics.CGContext ctx) { }
	}
}
