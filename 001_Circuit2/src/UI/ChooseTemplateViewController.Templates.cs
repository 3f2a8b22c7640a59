using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoreGraphics;
using Circuit.Templates;
using Foundation;
using UIKit;

namespace Circuit2.UI
{
	/// <summary>
	/// The chooser offers the built-in templates, then the user's; the one picked becomes the new document.
	/// </summary>
	public partial class ChooseTemplateViewController
	{
		/// <summary>
		/// Set by the document browser's request for a new document: it takes the document made, or
		/// null when the user cancels.
		/// </summary>
		public static Action<NSUrl, UIDocumentBrowserImportMode> ImportHandler;

		public TemplateDataSource DataSource { get; }

		public ChooseTemplateViewController()
			: base(new UICollectionViewFlowLayout { ItemSize = new CGSize(160, 200), SectionInset = new UIEdgeInsets(20, 20, 20, 20) })
		{
			var templates = TemplateManager.Shared;
			DataSource = new TemplateDataSource(templates.BuiltinItems.Concat(templates.UserItems).Select(x => new ChooseTemplateItem(x)).ToArray());
			CollectionView!.RegisterClassForCell(typeof(ChooseTemplateCell), TemplateDataSource.CellId);
			CollectionView.DataSource = DataSource;
			NavigationItem.LeftBarButtonItems = new[] { new UIBarButtonItem(UIBarButtonSystemItem.Cancel, (s, e) => Finish(null)) };
		}

		static void Finish(NSUrl url)
		{
			var handler = ImportHandler;
			ImportHandler = null;
			handler?.Invoke(url, url == null ? UIDocumentBrowserImportMode.None : UIDocumentBrowserImportMode.Move);
		}

		/// <summary>
		/// Makes the new document from the template in the temporary folder and hands it over; the
		/// browser moves it in among the user's documents.
		/// </summary>
		public static Task LoadDoc(ChooseTemplateItem item)
		{
			var url = NSUrl.FromFilename(Path.Combine(Path.GetTempPath(), "Untitled" + TemplateManager.Extension));
			new CircuitDocument(url).LoadFromTemplate(item.Item);
			Finish(url);
			return Task.CompletedTask;
		}
	}
}

namespace Circuit.Templates
{
	/// <summary>
	/// The templates as items of one section, each shown in a ChooseTemplateCell.
	/// </summary>
	public class TemplateDataSource : UICollectionViewDataSource
	{
		public const string CellId = "TemplateCell";

		readonly Circuit2.UI.ChooseTemplateItem[] items;

		public TemplateDataSource(Circuit2.UI.ChooseTemplateItem[] items)
		{
			this.items = items;
		}

		public object GetItem(UICollectionView collectionView, NSIndexPath indexPath) => items[(int)indexPath.Item];

		public override nint GetItemsCount(UICollectionView collectionView, nint section) => items.Length;

		public override UICollectionViewCell GetCell(UICollectionView collectionView, NSIndexPath indexPath)
		{
			var cell = (Circuit2.UI.ChooseTemplateCell)collectionView.DequeueReusableCell(CellId, indexPath);
			cell.BindItem(items[(int)indexPath.Item]);
			return cell;
		}
	}
}
