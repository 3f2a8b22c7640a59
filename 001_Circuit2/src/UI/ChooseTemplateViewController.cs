/*
 * The screen titled "New" where a template is picked. Selecting a cell loads a document from that
 * template.
 */
using System;
using CoreGraphics;
using EasyLayout;
using Circuit.Templates;
using Foundation;
using UIKit;

namespace Circuit2.UI
{
	public partial class ChooseTemplateViewController : UICollectionViewController
	{
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			Title = "New";

			EdgesForExtendedLayout = UIRectEdge.Bottom;
			CollectionView!.BackgroundColor = Theme.Colors.DocumentBackground;
		}

		public override void ViewDidDisappear(bool animated)
		{
			base.ViewDidDisappear(animated);
		}

		public override void ItemSelected(UICollectionView collectionView, NSIndexPath indexPath)
		{
			OnTemplateSelected(collectionView, EventArgs.Empty);
		}

		/// <summary>
		/// Being async void, the load carries on after ItemSelected has returned, and nothing
		/// awaits it.
		/// </summary>
		private async void OnTemplateSelected(object s, EventArgs e)
		{
			// The item is read back from the collection view's first selected index path, not from
			// the index path that ItemSelected received.
			var item = (ChooseTemplateItem)DataSource!.GetItem(CollectionView!, CollectionView!.IndexPathsForSelectedItems![0])!;
			await Circuit2.UI.ChooseTemplateViewController.LoadDoc(item);
		}
	}
}
