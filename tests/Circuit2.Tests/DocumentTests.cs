using System.IO;
using System.Linq;
using Circuit2.Elements;
using Foundation;
using UIKit;
using Xunit;

namespace Circuit2.Tests
{
	[Collection ("Document")]
	public class DocumentTests
	{
		/// <summary>A two-port part with one value, standing for the library's parts.</summary>
		class Lamp : CircuitElement
		{
			double watts = 5;
			public double Watts { get => watts; set => SetProperty (ref watts, value); }
			public Lamp () { SetPorts (new[] { new Port ("a"), new Port ("b") }); }
		}

		static Elements.Circuit TwoLampsWired (out Lamp a, out Lamp b, out Wire w)
		{
			var c = new Elements.Circuit ();
			c.Add (a = new Lamp { Name = "A" });
			c.Add (b = new Lamp { Name = "B", Watts = 7 });
			c.Add (w = new Wire (a.Ports[1], b.Ports[0]) { Gauge = 18 });
			return c;
		}

		[Fact]
		public void APickedDocumentOpensWithTheSavedPartsValuesAndConnections ()
		{
			var path = Path.Combine (Path.GetTempPath (), "document-test.icircuit3d");
			var doc = new CircuitDocument (NSUrl.FromFilename (path)) { Circuit = TwoLampsWired (out _, out _, out _) };
			doc.Save (doc.FileUrl, UIDocumentSaveOperation.ForCreating, null);

			Document.OpenPath (path);

			var c = Document.CircuitDocument.Circuit;
			var lamps = c.Children.OfType<Lamp> ().ToArray ();
			var w = c.Children.OfType<Wire> ().Single ();
			Assert.Equal (new[] { "A", "B" }, lamps.Select (l => l.Name));
			Assert.Equal (7, lamps[1].Watts);
			Assert.Equal (18, w.Gauge);
			Assert.Same (lamps[0].Ports[1], w.ActiveStartPort);
			Assert.Same (lamps[1].Ports[0], w.ActiveEndPort);
			Assert.Same (w, lamps[0].Ports[1].FirstConnection);
			Assert.False (c.CanUndo);
		}

		[Fact]
		public void CreatingADocumentOpensTheBlankTemplate ()
		{
			var browser = new UIDocumentBrowserViewController (new[] { Views.DocumentsBrowserDelegate.DocumentType }) {
				Delegate = new Views.DocumentsBrowserDelegate (),
				DocumentsDirectory = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ()),
			};

			browser.RequestDocumentCreation ();

			Assert.Equal (Path.Combine (browser.DocumentsDirectory, "Untitled.icircuit3d"), Document.Path);
			Assert.Empty (Document.CircuitDocument.Circuit.Children);
		}

		[Fact]
		public void AChangeUndoneAndRedoneComesBackAndCountsForTheDocument ()
		{
			var doc = new CircuitDocument (NSUrl.FromFilename (Path.GetTempFileName ())) { Circuit = TwoLampsWired (out var a, out var b, out _) };
			doc.Circuit.ClearUndo ();

			b.Watts = 9;
			Assert.True (doc.HasUnsavedChanges);
			Assert.Equal ("Watts", doc.UndoManager.UndoActionName);
			doc.Circuit.Undo ();
			Assert.Equal (7, b.Watts);
			doc.Circuit.Redo ();
			Assert.Equal (9, b.Watts);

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
			var c = TwoLampsWired (out _, out var b, out _);
			b.SetViewMode (ViewMode.Selected);

			c.CopySelected ();
			c.Paste (UIPasteboard.General, null);

			var copy = Assert.IsType<Lamp> (c.Children.Last ());
			Assert.NotSame (b, copy);
			Assert.Equal ("B", copy.Name);
			Assert.Equal (7, copy.Watts);
			Assert.Equal (4, c.Children.Count);
		}
	}
}
