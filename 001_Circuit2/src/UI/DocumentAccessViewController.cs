using System.IO;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using UIKit;
using Circuit2.Model;

namespace Circuit2.UI
{
	/// <summary>
	/// The workspace's settings, and where its circuit is kept.
	/// </summary>
	public class DocumentAccessViewController : UIViewController
	{
		readonly Workspace workspace;

		public DocumentAccessViewController (Workspace workspace)
		{
			this.workspace = workspace;
			Title = "Settings";
			PreferredContentSize = new CGSize (InspectorEditor.DefaultWidth + 30, 480);
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			var inspector = new StackInspectorViewController (workspace, null, InspectorEditor.DefaultWidth);
			AddChildViewController (inspector);
			View.AddSubview (inspector.View);
			inspector.DidMoveToParentViewController (this);
		}

		public class SaveLocation
		{
			/// <summary>
			/// Where the circuit went; null when the user did not pick a place.
			/// </summary>
			public NSUrl Url;
		}

		/// <summary>
		/// The workspace's circuit is written as a document of the name and handed to the document
		/// picker; the place the user picks becomes the workspace's.
		/// </summary>
		public static Task<SaveLocation> PickSaveLocation (UIViewController viewController, Workspace workspace, string name)
		{
			var path = Path.Combine (Path.GetTempPath (), name + TemplateManager.Extension);
			using (var file = File.Create (path)) {
				CircuitLoader.SaveBson (workspace.Circuit, file);
			}
			var picked = new TaskCompletionSource<SaveLocation> ();
			var picker = new UIDocumentPickerViewController (new[] { NSUrl.FromFilename (path) }, UIDocumentPickerMode.ExportToService);
			picker.DidPickDocumentAtUrls += (s, e) => {
				workspace.Url = e.Urls[0];
				picked.TrySetResult (new SaveLocation { Url = e.Urls[0] });
			};
			picker.WasCancelled += (s, e) => picked.TrySetResult (new SaveLocation ());
			viewController.PresentViewController (picker, true, null);
			return picked.Task;
		}
	}
}
