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
