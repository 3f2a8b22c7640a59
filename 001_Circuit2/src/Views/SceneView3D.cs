using Foundation;
using SceneKit;
using UIKit;

namespace Circuit2.Views
{
	/// <summary>
	/// The editor's scene view: it plays, so its renderer runs every frame, and hands the touches on
	/// it to the editor that shows it, found up the responder chain.
	/// </summary>
	public class SceneView3D : SCNView
	{
		public SceneView3D ()
		{
			Playing = true;
		}

		EditorViewController Controller {
			get {
				for (var r = NextResponder; r != null; r = r.NextResponder) {
					if (r is EditorViewController c)
						return c;
				}
				return null;
			}
		}

		public override bool CanBecomeFirstResponder => true;

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			Controller?.SceneViewTouchesBegan (touches, evt);
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			Controller?.SceneViewTouchesMoved (touches, evt);
		}

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			Controller?.SceneViewTouchesEnded (touches, evt);
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt)
		{
			Controller?.SceneViewTouchesCancelled (touches, evt);
		}
	}
}
