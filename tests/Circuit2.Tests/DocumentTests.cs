using System.IO;
using System.Linq;
using Circuit2.Elements;
using System;
using System.Threading;
using Circuit2.Elements.Actuators;
using Circuit2.Elements.Batteries;
using Circuit2.Elements.Switches;
using Foundation;
using UIKit;
using Xunit;

namespace Circuit2.Tests
{
	/// <summary>
	/// xUnit runs the tests of one collection one at a time. These tests share the static Document.
	/// </summary>
	[Collection ("Document")]
	public class DocumentTests
	{
		/// <summary>
		/// One loop: cell, switch, motor and back. Only the return wire gets gauge 18; the other
		/// two keep the default, which the reopen test expects to be 22.
		/// </summary>
		static Elements.Circuit CellSwitchMotor (out AABattery a, out SpstRockerSwitch s, out DCMotor m)
		{
			var c = new Elements.Circuit ();
			c.Add (a = new AABattery { Name = "A", Voltage = 3, Charge = 40 });
			c.Add (s = new SpstRockerSwitch { Name = "S" });
			c.Add (m = new DCMotor { Name = "M", InternalResistance = 6 });
			c.Add (new Wire (a.Ports[0], s.Ports[0]));
			c.Add (new Wire (s.Ports[1], m.Ports[0]));
			c.Add (new Wire (m.Ports[1], a.Ports[1]) { Gauge = 18 });
			return c;
		}

		[Fact]
		public void APickedDocumentOpensWithTheSavedPartsValuesAndConnections ()
		{
			var path = Path.Combine (Path.GetTempPath (), "document-test.icircuit3d");
			var saved = CellSwitchMotor (out var cell, out var switch0, out _);
			switch0.On = true;
			saved.Add (new Glue { StickyElement = cell, StuckElement = switch0 });
			var doc = new CircuitDocument (NSUrl.FromFilename (path)) { Circuit = saved };
			// Written to disk before the open, so the values below come from the file and not from
			// the objects in memory.
			doc.Save (doc.FileUrl, UIDocumentSaveOperation.ForCreating, null);

			Document.OpenPath (path);

			var c = Document.CircuitDocument.Circuit;
			var a = Assert.IsType<AABattery> (c.Children[0]);
			var s = Assert.IsType<SpstRockerSwitch> (c.Children[1]);
			var m = Assert.IsType<DCMotor> (c.Children[2]);
			var w = c.Children.OfType<Wire> ().ToArray ();
			Assert.Equal (new[] { "A", "S", "M" }, new Element[] { a, s, m }.Select (l => l.Name));
			Assert.Equal ((3.0, 40.0), (a.Voltage, a.Charge));
			Assert.True (s.On);
			Assert.Equal (6, m.InternalResistance);
			Assert.Equal (new[] { 22, 22, 18 }, w.Select (x => x.Gauge));
			// Each wire reopens with its start and end on the same ports it was built with.
			Assert.Equal (new[] { a.Ports[0], s.Ports[1], m.Ports[1] }, w.Select (x => x.ActiveStartPort));
			Assert.Equal (new[] { s.Ports[0], m.Ports[0], a.Ports[1] }, w.Select (x => x.ActiveEndPort));
			// The port itself lists the wire, so the reopen restores both sides of each
			// connection.
			Assert.Same (w[0], a.Ports[0].FirstConnection);
			var glue = c.Children.OfType<Glue> ().Single ();
			Assert.Equal ((a, s), (glue.StickyElement, glue.StuckElement));
			// Loading must not leave undo steps behind.
			Assert.False (c.CanUndo);
			// The glue goes with one of its parts.
			s.Delete ();
			Assert.DoesNotContain (glue, c.Children);
		}

		[Fact]
		public void AnEagleBoardOpensAsADocumentWithItsPins ()
		{
			var path = Path.Combine (Path.GetTempPath (), "uno-test.brd");
			File.WriteAllText (path, FormatsTests.Uno);

			Document.OpenPath (path);

			var board = Assert.IsType<Elements.Boards.EagleBoard> (Assert.Single (Document.CircuitDocument.Circuit.Children));
			// The editor's first frame builds it.
			Document.CircuitDocument.Circuit.UpdateSimulation (0.01);
			Assert.Equal (new[] { "GND", "JP1.2", "5V" }, board.Ports.Select (p => p.Name));
		}

		[Fact]
		public void TheSoundersSettingsSurviveASaveAndReopen ()
		{
			var path = Path.Combine (Path.GetTempPath (), "sounders-test.icircuit3d");
			var saved = new Elements.Circuit ();
			saved.Add (new Elements.Audio.Buzzer { Frequency = 2000, Resistance = 8, Volume = 20 });
			saved.Add (new Elements.Audio.Speaker { Impedance = 4 });
			new CircuitDocument (NSUrl.FromFilename (path)) { Circuit = saved }.Save (NSUrl.FromFilename (path), UIDocumentSaveOperation.ForCreating, null);

			Document.OpenPath (path);

			var b = Assert.IsType<Elements.Audio.Buzzer> (Document.CircuitDocument.Circuit.Children[0]);
			Assert.Equal ((2000.0, 8.0, 20.0), (b.Frequency, b.Resistance, b.Volume));
			Assert.Equal (4, Assert.IsType<Elements.Audio.Speaker> (Document.CircuitDocument.Circuit.Children[1]).Impedance);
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

			// A new document is named Untitled in the browser's documents directory.
			Assert.Equal (Path.Combine (browser.DocumentsDirectory, "Untitled.icircuit3d"), Document.Path);
			var editor = Assert.IsType<Views.EditorViewController> (((UINavigationController) browser.PresentedViewController).TopViewController);
			Assert.Same (Document.CircuitDocument.Circuit, editor.Circuit);
			Assert.Empty (editor.Circuit.Children);
		}

		[Fact]
		public void OnAHomeWithNoDocumentsFolderANewDocumentGoesIntoOneMadeForIt ()
		{
			var home = Environment.GetEnvironmentVariable ("HOME");
			// HOME points at a new, empty folder, so there is no Documents folder. The finally
			// block restores it so that later tests see the real home.
			Environment.SetEnvironmentVariable ("HOME", Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ()));
			try {
				var browser = new UIDocumentBrowserViewController (new[] { Views.DocumentsBrowserDelegate.DocumentType }) { Delegate = new Views.DocumentsBrowserDelegate () };
				browser.RequestDocumentCreation ();
				((UI.ChooseTemplateViewController) ((UINavigationController) browser.PresentedViewController).TopViewController).CollectionView.TapItem (NSIndexPath.FromItemSection (0, 0));
				Assert.Equal (Path.Combine (Environment.GetEnvironmentVariable ("HOME"), "Documents", "Untitled.icircuit3d"), Document.Path);
			}
			finally {
				Environment.SetEnvironmentVariable ("HOME", home);
			}
		}

		[Fact]
		public void AChangeUndoneAndRedoneComesBackAndCountsForTheDocument ()
		{
			var doc = new CircuitDocument (NSUrl.FromFilename (Path.GetTempFileName ())) { Circuit = CellSwitchMotor (out var a, out _, out var m) };
			// Clears the steps made while building the circuit, so the first undo is the voltage
			// change.
			doc.Circuit.ClearUndo ();

			a.Voltage = 9;
			Assert.True (doc.HasUnsavedChanges);
			// The undo step takes the edited property's name.
			Assert.Equal ("Voltage", doc.UndoManager.UndoActionName);
			doc.Circuit.Undo ();
			Assert.Equal (3, a.Voltage);
			doc.Circuit.Redo ();
			Assert.Equal (9, a.Voltage);

			m.Delete ();
			Assert.DoesNotContain (m, doc.Circuit.Children);
			// Deleting the motor also takes its two wires, leaving only the wire from the cell to
			// the switch.
			Assert.Single (doc.Circuit.Children.OfType<Wire> ());
			// Its two wires come back, then the motor.
			doc.Circuit.Undo ();
			doc.Circuit.Undo ();
			doc.Circuit.Undo ();
			Assert.Contains (m, doc.Circuit.Children);
			Assert.Equal (3, doc.Circuit.Children.OfType<Wire> ().Count ());
		}

		[Fact]
		public void CopyAndPasteAddsACopy ()
		{
			var c = CellSwitchMotor (out var b, out _, out _);
			b.SetViewMode (ViewMode.Selected);

			c.CopySelection (UIPasteboard.General, Library.Load ());
			c.PasteWithSelection (UIPasteboard.General, Library.Load ());

			var copy = Assert.IsType<AABattery> (c.Children.Last ());
			Assert.NotSame (b, copy);
			Assert.Equal ("A", copy.Name);
			Assert.Equal (40, copy.Charge);
			Assert.Equal (3, copy.Voltage);
			// Three parts and three wires, plus the pasted copy, make 7.
			Assert.Equal (7, c.Children.Count);
			// A paste selects what it added.
			Assert.Equal (new Element[] { copy }, c.SelectedElements);

			c.DuplicateSelection (Library.Load (), true);
			Assert.Equal (new Element[] { c.Children.Last () }, c.SelectedElements);
			c.CutSelection (UIPasteboard.General, Library.Load ());
			// The duplicate made 8; cutting it brings the count back to 7, and pasting it adds it
			// again, making 8.
			Assert.Equal (7, c.Children.Count);
			c.PasteWithSelection (UIPasteboard.General, Library.Load ());
			Assert.Equal (8, c.Children.Count);
		}

		[Fact]
		public void CurrentFlowsThroughTheMotorWhileTheSwitchIsOn ()
		{
			var c = CellSwitchMotor (out _, out var s, out var m);
			double t = 0;
			bool RunUntil (Func<bool> done)
			{
				// Each pass moves simulated time on by 10 ms. It gives up after 5 s of wall time.
				for (var end = DateTime.UtcNow.AddSeconds (5); DateTime.UtcNow < end; Thread.Sleep (10)) {
					c.UpdateSimulation (t += 0.01);
					if (done ())
						return true;
				}
				return false;
			}
			c.IsSimulating = true;
			try {
				// Lets a simulation run for a while before the open switch is checked for zero
				// current.
				Assert.True (RunUntil (() => c.Simulator.LastSimulation?.RunTime > 0.1));
				Assert.Equal (0, m.Current, 6);
				s.On = true;
				Assert.True (RunUntil (() => m.Current > 0));
				// 3 V across the motor's 6 Ω gives 0.5 A, and in a series loop the first wire
				// carries the same current.
				Assert.Equal (0.5, m.Current, 3);
				Assert.Equal (0.5, c.Children.OfType<Wire> ().First ().Current, 3);
				s.On = false;
				Assert.True (RunUntil (() => Math.Abs (m.Current) < 1e-6));
			}
			finally {
				// Turns simulation off even when an assert fails, so it does not keep running into
				// other tests.
				c.IsSimulating = false;
			}
		}
	}
}
