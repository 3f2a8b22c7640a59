using UIKit;

namespace Circuit2.UI
{
	/// <summary>
	/// Covers the editor's view and keeps the selection hand in it, where the scene controller
	/// puts the hand; touches go through it to the scene.
	/// </summary>
	public class SelectionDogView : UIView
	{
		SelectionHandView selectionHandView;

		public SelectionDogView () : base (UIScreen.MainScreen.Bounds)
		{
			UserInteractionEnabled = false;
			AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
		}

		public SelectionHandView SelectionHandView {
			get => selectionHandView;
			set {
				selectionHandView?.RemoveFromSuperview ();
				selectionHandView = value;
				if (value != null)
					AddSubview (value);
			}
		}

		public SceneController SceneController { get; set; }
	}
}
