/*
 * Resets the library scene's background from the theme whenever the view's traits change, such as
 * a switch between light and dark appearance.
 */
using CoreGraphics;
using Foundation;
using NGraphics;
using SceneKit;
using UIKit;

namespace Circuit2.UI
{
	public partial class LibraryViewController : UIViewController
	{
		private partial class LibrarySceneView : SCNView
		{
			public override void TraitCollectionDidChange(UITraitCollection? previousTraitCollection)
			{
				base.TraitCollectionDidChange(previousTraitCollection);
				WorkspaceBackground = Theme.Colors.Workspace;
			}
		}
	}
}
