/*
 * A view controller whose root view holds a white, rounded scroll view that subclasses fill with
 * content. After each layout, every direct subview of the root view, the scroll view included, is
 * resized to fill the root view's bounds.
 */
using Foundation;
using UIKit;

namespace Circuit2.UI
{
	/// <summary>
	/// UIViewController that has a ContentView inside a UIScrollView.
	/// </summary>
	public abstract class ScrollViewController : UIViewController
	{
		readonly UIScrollView scrollView;

		public UIScrollView ScrollView {
			get { return scrollView; }
		}

		readonly UIVisualEffectView blurEffectView;

		/// <summary>
		/// Create an instance.
		/// </summary>
		protected ScrollViewController ()
		{
			scrollView = new UIScrollView() {
				BackgroundColor = UIColor.White,
			};
			// MasksToBounds makes the 8-point corner radius clip the content, not only the
			// background.
			scrollView.Layer.CornerRadius = 8;
			scrollView.Layer.MasksToBounds = true;
			scrollView.Layer.BorderColor = UIColor.Clear.CGColor;
			scrollView.TranslatesAutoresizingMaskIntoConstraints = true;
		}

		UIView ContentView {
			get;
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			// The scroll view joins the view tree only once the view loads, so subclasses must
			// call this base method before adding to ScrollView.
			View.AddSubview (scrollView);
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);
		}

		public override void ViewDidAppear (bool animated)
		{
			base.ViewDidAppear (animated);
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);
		}

		public override void ViewDidLayoutSubviews ()
		{
			base.ViewDidLayoutSubviews ();

			var bounds = View.Frame;
			foreach (var view in View.Subviews) {
				// Bounds rather than Frame is used so that subviews start at the root view's own
				// origin.
				view.Frame = View.Bounds;
			}
			if (blurEffectView != null) {
				blurEffectView.Frame = bounds;
			}
		}
	}
}
