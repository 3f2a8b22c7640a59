using CoreGraphics;
using UIKit;

namespace Circuit2.Views
{
	/// <summary>
	/// A view that keeps at least its minimum size inside a container that grows and shrinks.
	/// </summary>
	public class MinSizeView : UIView
	{
		public CGSize MinimumSize { get; set; }

		/// <summary>
		/// The container's size changed: the view takes the container's bounds, or its minimum size
		/// where they are smaller.
		/// </summary>
		public void SizeChanged ()
		{
			var b = Superview?.Bounds ?? Bounds;
			Frame = new CGRect (Frame.X, Frame.Y, System.Math.Max (b.Width, MinimumSize.Width), System.Math.Max (b.Height, MinimumSize.Height));
		}
	}

	/// <summary>
	/// Keeps a view at least the distance, in points, from a point of its superview.
	/// </summary>
	public class MinDistanceConstraint : NSLayoutConstraint
	{
		public MinDistanceConstraint (UIView view, CGPoint point, double distance)
		{
			View = view;
			Point = point;
			Distance = distance;
			Active = true;
		}

		public UIView View { get; }

		public CGPoint Point { get; }

		public double Distance { get; }
	}
}
