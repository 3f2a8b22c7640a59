// Stand-in for Apple's WebKit as Xamarin.iOS names it: nothing is fetched or shown.
using CoreGraphics;
using Foundation;
using UIKit;

namespace WebKit
{
	public class WKWebViewConfiguration : NSObject
	{
	}

	public class WKWebView : UIView
	{
		public WKWebView (CGRect frame, WKWebViewConfiguration configuration) : base (frame) { }

		public void LoadRequest (NSUrlRequest request) { }
	}
}

namespace Foundation
{
	public class NSUrlRequest : NSObject
	{
		public NSUrlRequest (NSUrl url) { }
	}
}
