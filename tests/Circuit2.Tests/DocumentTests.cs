using System.IO;
using System.Linq;
using Circuit2.Elements;
using Circuit2.Elements.Batteries;
using Foundation;
using UIKit;
using Xunit;

namespace Circuit2.Tests
{
	[Collection ("Document")]
	public class DocumentTests
	{
		static Elements.Circuit TwoCellsWired (out AABattery a, out AABattery b, out Wire w)
		{
			var c = new Elements.Circuit ();
			c.Add (a = new AABattery { Name = "A" });
			c.Add (b = new AABattery { Name = "B", Voltage = 7, Charge = 40 });
			c.Add (w = new Wire (a.Ports[1], b.Ports[0]) { Gauge = 18 });
			return c;
		}

		[Fact]
		public void APickedDocumentOpensWithTheSavedPartsValuesAndConnections ()
		{
			var path = Path.Combine (Path.GetTempPath (), "document-test.icircuit3d");
			var doc = new CircuitDocument (NSUrl.FromFilename (path)) { Circuit = TwoCellsWired (out _, out _, out _) };
			doc.Save (doc.FileUrl, UIDocumentSaveOperation.ForCreating, null);

			Document.OpenPath (path);

			var c = Document.CircuitDocument.Circuit;
			var cells = c.Children.OfType<AABattery> ().ToArray ();
			var w = c.Children.OfType<Wire> ().Single ();
			Assert.Equal (new[] { "A", "B" }, cells.Select (l => l.Name));
			Assert.Equal (7, cells[1].Voltage);
			Assert.Equal (40, cells[1].Charge);
			Assert.Equal (18, w.Gauge);
			Assert.Same (cells[0].Ports[1], w.ActiveStartPort);
			Assert.Same (cells[1].Ports[0], w.ActiveEndPort);
			Assert.Same (w, cells[0].Ports[1].FirstConnection);
			Assert.False (c.CanUndo);
		}

		[Fact]
		public void CreatingADocumentGoesThroughTheTemplateChooserAndOpensThePick ()
		{
			var browser = new UIDocumentBrowserViewController (new[] { Views.DocumentsBrowserDelegate.DocumentType }) {
				Delegate = new Views.DocumentsBrowserDelegate (),
				DocumentsDirectory = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ()),
			};

			browser.RequestDocumentCreation ();

			var chooser = Assert.IsType<UI.ChooseTemplateViewController> (((UINavigationController) browser.PresentedViewController).TopViewController);
			var blank = NSIndexPath.FromItemSection (0, 0);
			var cell = chooser.CollectionView.CellForItem (blank);
			Assert.Equal ("Blank", cell.ContentView.Subviews.OfType<UILabel> ().Single ().Text);
			chooser.CollectionView.TapItem (blank);

			Assert.Null (browser.PresentedViewController);
			Assert.Equal (Path.Combine (browser.DocumentsDirectory, "Untitled.icircuit3d"), Document.Path);
			Assert.Empty (Document.CircuitDocument.Circuit.Children);
		}

		[Fact]
		public void AChangeUndoneAndRedoneComesBackAndCountsForTheDocument ()
		{
			var doc = new CircuitDocument (NSUrl.FromFilename (Path.GetTempFileName ())) { Circuit = TwoCellsWired (out var a, out var b, out _) };
			doc.Circuit.ClearUndo ();

			b.Voltage = 9;
			Assert.True (doc.HasUnsavedChanges);
			Assert.Equal ("Voltage", doc.UndoManager.UndoActionName);
			doc.Circuit.Undo ();
			Assert.Equal (7, b.Voltage);
			doc.Circuit.Redo ();
			Assert.Equal (9, b.Voltage);

			a.Delete ();
			Assert.DoesNotContain (a, doc.Circuit.Children);
			Assert.Empty (doc.Circuit.Children.OfType<Wire> ());
			doc.Circuit.Undo ();
			doc.Circuit.Undo ();
			Assert.Contains (a, doc.Circuit.Children);
			Assert.Single (doc.Circuit.Children.OfType<Wire> ());
		}

		[Fact]
		public void CopyAndPasteAddsACopy ()
		{
			var c = TwoCellsWired (out _, out var b, out _);
			b.SetViewMode (ViewMode.Selected);

			c.CopySelected ();
			c.Paste (UIPasteboard.General, null);

			var copy = Assert.IsType<AABattery> (c.Children.Last ());
			Assert.NotSame (b, copy);
			Assert.Equal ("B", copy.Name);
			Assert.Equal (40, copy.Charge);
			Assert.Equal (7, copy.Voltage);
			Assert.Equal (4, c.Children.Count);
		}
	}
}
