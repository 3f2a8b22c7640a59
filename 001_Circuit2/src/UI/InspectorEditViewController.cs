/*
 * Shows one part's inspector in a popup: on load it titles itself after the part and embeds a
 * stack inspector, giving it an edit context built from the editor and the scene view's camera.
 */
using CoreGraphics;
using SceneKit;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	/// <summary>
	/// The popup that edits one part: the part's inspector editors, in a stack.
	/// </summary>
	public class InspectorEditViewController : UIViewController
	{
		public Elements.Element Element { get; set; }

		public Views.EditorViewController EditorViewController { get; set; }

		public SCNView SceneView { get; set; }

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			Title = Element?.Name;
			// The scene view is read null-conditionally, so a missing one leaves no camera and
			// empty bounds instead of failing.
			var pov = SceneView?.PointOfView;
			var context = new EditContext (EditorViewController, CGPoint.Empty, SCNVector3.Zero,
				new ProjectionInfo (pov, pov?.Camera, SceneView?.Bounds ?? CGRect.Empty, false));
			var inspector = new StackInspectorViewController (Element, context, InspectorEditor.DefaultWidth);
			AddChildViewController (inspector);
			View.AddSubview (inspector.View);
			inspector.DidMoveToParentViewController (this);
			PreferredContentSize = new CGSize (InspectorEditor.DefaultWidth + 30, 400);
		}
	}
}
