using System.Linq;
using SceneKit;
using UIKit;

namespace Circuit2.UI
{
	public partial class LibraryViewController
	{
		/// <summary>
		/// The filters the search box offers: any category (null), then each of the library's.
		/// </summary>
		static readonly LibraryCategory[] Categories = new LibraryCategory[] { null }.Concat(LibraryCategories.All).ToArray();

		static string CategoryToString(LibraryCategory category) => category == null ? "All" : category.Name;

		/// <summary>
		/// The item whose square of the grid lies under the point of the scene view, which looks
		/// down on the grid.
		/// </summary>
		ItemInstance ItemAt(SCNView sceneView, CoreGraphics.CGPoint point)
		{
			var near = sceneView.UnprojectPoint(new SCNVector3((float)point.X, (float)point.Y, 0));
			var far = sceneView.UnprojectPoint(new SCNVector3((float)point.X, (float)point.Y, 1));
			if (instances == null || near.Y == far.Y)
				return null;
			var p = near + (far - near) * (near.Y / (near.Y - far.Y));
			var half = lastThumbSize * lastMmpp / 2;
			return instances.FirstOrDefault((wat) => System.Math.Abs(wat.LayoutNode.Position.X - p.X) <= half && System.Math.Abs(wat.LayoutNode.Position.Z - p.Z) <= half);
		}

		private partial class LibrarySceneView
		{
			/// <summary>
			/// The scene view's background, in the workspace's colour.
			/// </summary>
			UIColor ue
			{
				get => BackgroundColor;
				set => BackgroundColor = value;
			}
		}
	}
}
