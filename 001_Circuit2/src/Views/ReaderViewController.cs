/*
 * Shows the web page at a URI in a navigation controller whose Done button dismisses it.
 * PresentFrom wraps this controller and presents it, and ViewDidLoad then fills the view with a
 * web view that loads the URI.
 */
using System;
using Foundation;
using UIKit;
using WebKit;

namespace Circuit2.Views
{
    /// <summary>
    /// Shows a web page, such as the user guide, in its own navigation controller.
    /// </summary>
    public class ReaderViewController : UIViewController
    {
        readonly Uri url;

        public ReaderViewController (Uri url)
        {
            this.url = url;
        }

        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();
            var web = new WKWebView (View.Bounds, new WKWebViewConfiguration ());
            web.LoadRequest (new NSUrlRequest (new NSUrl (url.AbsoluteUri)));
            View.AddSubview (web);
            NavigationItem.RightBarButtonItems = new[] {
                new UIBarButtonItem (UIBarButtonSystemItem.Done, (s, e) => DismissViewController (true, null))
            };
        }

        public void PresentFrom (UIViewController presenter)
        {
            // The navigation controller supplies the bar where ViewDidLoad's Done button appears.
            presenter.PresentViewController (new UINavigationController (this), true, null);
        }
    }
}
