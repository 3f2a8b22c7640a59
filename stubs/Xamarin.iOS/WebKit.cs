// Stand-in for Apple's WebKit as Xamarin.iOS names it: the web view remembers what it was asked to load,
// nothing is fetched or shown.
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

		public NSUrl Url { get; private set; }

		public void LoadRequest (NSUrlRequest request) => Url = request.Url;
	}
}

namespace Foundation
{
	public class NSUrlRequest : NSObject
	{
		public NSUrlRequest (NSUrl url) { Url = url; }

		public NSUrl Url { get; }
	}
}
