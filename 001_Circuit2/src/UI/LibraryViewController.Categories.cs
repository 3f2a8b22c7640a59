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
			var p = SceneController.PointOnLevel(sceneView, point, 0);
			if (instances == null || p == null)
				return null;
			var half = lastThumbSize * lastUnitsPerPoint / 2;
			return instances.FirstOrDefault((instance) => System.Math.Abs(instance.LayoutNode.Position.X - p.Value.X) <= half && System.Math.Abs(instance.LayoutNode.Position.Z - p.Value.Z) <= half);
		}

		private partial class LibrarySceneView
		{
			/// <summary>
			/// The scene view's background, in the workspace's colour.
			/// </summary>
			UIColor WorkspaceBackground
			{
				get => BackgroundColor;
				set => BackgroundColor = value;
			}
		}
	}
}
