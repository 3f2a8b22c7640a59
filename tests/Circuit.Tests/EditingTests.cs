/*
 * Drives the simulator's editing calls on a small divider and checks the result by its text dump
 * and its voltages: selection and hit testing, moving, turning and flipping with wires kept,
 * routing, deleting and wire cleanup, the clipboard, undo and redo, subcircuits, and values set
 * through edit entries and the dial. Load wraps the repository in MemoryUndoRepository so edits
 * can be undone, and turns on ShouldKeepConnected. R2Volts steps the simulation and reads R2, so a
 * working divider gives 10 V × 2000 / 3000 = 20/3 V.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Circuit;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
	public class EditingTests
	{
		// A 10 V source with 1 kΩ (R1) and 2 kΩ (R2) in series, R2 to ground.
		const string Divider = "$ 0 1e-6 10 1 50\ng 0 64 0 80 0\nv 0 64 0 0 0 0 40 10 0 0 0.5\nw 0 0 64 0 0\nr 64 0 64 32 0 1000\nr 64 32 64 64 0 2000\nw 64 64 0 64 0\n";

		/// <summary>
		/// ShouldKeepConnected is set only after ReadDump, so it applies just to the edits each
		/// test makes.
		/// </summary>
		static CirSim Load (string dump = Divider)
		{
			var sim = new CirSim (new MemoryUndoRepository (new NoCircuitRepo ()));
			sim.ReadDump (dump, false);
			sim.ShouldKeepConnected = true;
			return sim;
		}

		/// <summary>
		/// The do-while always takes at least one Update, even when SimTime has already passed 1e-5
		/// from earlier steps. It stops early if the simulation stops. The last resistor in dump
		/// order is R2.
		/// </summary>
		static double R2Volts (CirSim sim)
		{
			do
				sim.Update ();
			while (sim.SimTime < 1e-5 && !sim.IsStopped);
			return sim.Elements.OfType<ResistorElm> ().Last ().getVoltageDiff ();
		}

		/// <summary>
		/// The selection is cleared first so R1, the first resistor in dump order, is the only one
		/// selected.
		/// </summary>
		static ResistorElm SelectR1 (CirSim sim)
		{
			var r1 = sim.Elements.OfType<ResistorElm> ().First ();
			sim.ClearSelection ();
			r1.Selected = true;
			return r1;
		}

		/// <summary>
		/// The dump's first line is the "$" header, which is why later checks skip one line.
		/// </summary>
		static string[] Lines (CirSim sim) => sim.DumpCircuit (false).Split ('\n');

		[Fact]
		public void SelectionByAreaWiresAndHits ()
		{
			var sim = Load ();
			sim.SelectArea (new List<PointF> { new (50, -10), new (80, -10), new (80, 70), new (50, 70) });
			Assert.Equal (new[] { "r 64 0 64 32 0 1000", "r 64 32 64 64 0 2000" }, sim.SelectedElements.Select (e => e.dump ()));
			Assert.Equal (new Rectangle (48, -16, 33, 97), sim.SelectedBoundingBox);
			SelectR1 (sim);
			// Expanding adds only the wire from 0,0 to 64,0, which touches R1's upper post; R2
			// stays unselected.
			sim.ExpandSelection ();
			Assert.Equal (new[] { "w 0 0 64 0 0", "r 64 0 64 32 0 1000" }, sim.SelectedElements.Select (e => e.dump ()));
			// The point 63,33 lies within 10 of R1's lower post at 64,32, so it hits that post,
			// post 1.
			var hit = sim.HitTest (new PointF (63, 33), 10);
			Assert.Equal ((HitType.WireNode, 1), (hit.HitType, hit.Post));
			Assert.Null (sim.HitTest (new PointF (300, 300), 10));
			sim.DeselectAll ();
			Assert.Equal (0, sim.NumSelectedElements);
		}

		[Fact]
		public void MovedAndTurnedSelectionStaysConnected ()
		{
			var sim = Load ();
			SelectR1 (sim);
			// R1 moves from x 64 to x 80, and the two wires checked below join its new posts back
			// to 64,0 and 64,32.
			sim.MoveRight ();
			sim.MoveSelectedEnded ();
			Assert.Contains ("r 80 0 80 32 0 1000", Lines (sim));
			Assert.Contains ("w 80 0 64 0 0", Lines (sim));
			Assert.Contains ("w 80 32 64 32 0", Lines (sim));
			Assert.Equal (20.0 / 3, R2Volts (sim), 6);

			// A second move lays the routes again from where the first ended, not on top of them.
			sim.MoveLeft ();
			sim.MoveSelectedEnded ();
			Assert.Equal (Lines (Load ()), Lines (sim));

			// R1 is back at 64,0 to 64,32. Turning it clockwise about its centre 64,16 takes the
			// upper end to 80,16 and the lower end to 48,16. Flipping then swaps the two ends.
			sim.RotateSelectedClockwise (true);
			Assert.Contains ("r 80 16 48 16 0 1000", Lines (sim));
			Assert.Equal (20.0 / 3, R2Volts (sim), 6);
			sim.FlipSelection ();
			Assert.Contains ("r 48 16 80 16 0 1000", Lines (sim));
			Assert.Equal (20.0 / 3, R2Volts (sim), 6);
		}

		[Fact]
		public void RoutesGoAroundParts ()
		{
			// Between two posts left and right of a resistor's body, the wires bend around it.
			var sim = Load ("$ 0 1e-6 10 1 50\nr 64 -32 64 32 0 1000\nr 0 0 16 0 0 1000\nr 112 0 128 0 0 1000\n");
			// The route runs from the middle resistor's right post at 16,0 to the right resistor's
			// left post at 112,0. The vertical resistor from 64,-32 to 64,32 stands between them.
			var router = new WireRouter (sim, sim.Elements, 0, 2);
			var route = new Astar (sim, sim.Elements).Route (new CircuitPoint (16, 0), new CircuitPoint (112, 0), router);
			Assert.True (route.Count > 2);
			var body = sim.Elements[0].boundingBox;
			// Each segment must be horizontal or vertical. Its one-unit-wide box must stay out of
			// the body shrunk by 1 on each side, so running along the body's edge still passes.
			for (int i = 0; i + 1 < route.Count; i++) {
				Assert.True (route[i].X == route[i + 1].X || route[i].Y == route[i + 1].Y);
				var seg = Rectangle.FromLTRB (System.Math.Min (route[i].X, route[i + 1].X), System.Math.Min (route[i].Y, route[i + 1].Y), System.Math.Max (route[i].X, route[i + 1].X) + 1, System.Math.Max (route[i].Y, route[i + 1].Y) + 1);
				Assert.False (seg.IntersectsWith (Rectangle.Inflate (body, -1, -1)));
			}
		}

		[Fact]
		public void DeleteAndCleanupWiring ()
		{
			var sim = Load ();
			SelectR1 (sim);
			sim.MoveRight ();
			sim.MoveSelectedEnded ();
			// Deleting the resistor takes the wires laid to keep it connected.
			sim.DeleteSelection ();
			// The divider has six elements. Deleting R1 leaves five, with no wire added by the
			// move left behind.
			Assert.Equal (5, sim.NumElements);
			Assert.DoesNotContain (Lines (sim), l => l.StartsWith ("r 80"));

			// A wire ending on another's middle splits it; two wires in line meet end to end and
			// become one; a wire of no length goes.
			sim = Load ("$ 0 1e-6 10 1 50\nw 0 0 64 0 0\nw 32 0 32 32 0\nw 0 64 32 64 0\nw 32 64 64 64 0\nw 96 96 96 96 0\n");
			sim.CleanupWiring ();
			// The wire from 0,0 to 64,0 splits at 32,0, where the T-wire ends, and its right half
			// comes last in the dump. The two wires at y 64 merge into one from 0 to 64. The
			// zero-length wire at 96,96 goes.
			Assert.Equal (new[] { "w 0 0 32 0 0", "w 32 0 32 32 0", "w 0 64 64 64 0", "w 32 0 64 0 0" }, Lines (sim).Skip (1).Where (l => l != ""));
		}

		[Fact]
		public void CopyPasteAndCutPaste ()
		{
			var sim = Load ();
			foreach (var r in sim.Elements.OfType<ResistorElm> ())
				r.Selected = true;
			sim.CopySelection ();
			Assert.True (sim.CanPaste);
			sim.Paste (new CircuitPoint (200, 100));
			Assert.Equal (new[] { "r 192 96 192 128 0 1000", "r 192 128 192 160 0 2000" }, sim.SelectedElements.Select (e => e.dump ()));
			// Six elements plus the two pasted resistors make eight, and the pasted copies stay
			// selected.
			Assert.Equal (8, sim.NumElements);

			sim = Load ();
			sim.Elements.OfType<ResistorElm> ().Last ().Selected = true;
			sim.CutSelection ();
			// Cutting R2 leaves five elements. Pasting it back at 64,32, where R2's upper post
			// was, makes the divider give 20/3 V again.
			Assert.Equal (5, sim.NumElements);
			sim.Paste (new CircuitPoint (64, 32));
			Assert.Equal (20.0 / 3, R2Volts (sim), 6);
			sim.ClearClipboard ();
			Assert.False (sim.CanPaste);
		}

		[Fact]
		public void UndoPutsAMoveBackAndRedoMovesAgain ()
		{
			var sim = Load ();
			var before = Lines (sim);
			SelectR1 (sim);
			// BeginEdit and EndEdit group the move and its wiring into one revision. One Undo
			// restores the whole dump and leaves nothing more to undo.
			sim.BeginEdit ("Move");
			sim.MoveRight ();
			sim.MoveSelectedEnded ();
			sim.EndEdit ();
			var after = Lines (sim);
			Assert.True (sim.CanUndo);
			sim.Undo ();
			Assert.Equal (before, Lines (sim));
			Assert.False (sim.CanUndo);
			Assert.True (sim.CanRedo);
			sim.Redo ();
			Assert.Equal (after, Lines (sim));
			// A new edit after an undo drops what was undone.
			sim.Undo ();
			SelectR1 (sim);
			sim.DeleteSelection ();
			Assert.False (sim.CanRedo);

			// An edit that changes nothing is no revision, and a repository without history has
			// nothing to undo.
			sim = new CirSim (new NoCircuitRepo ());
			sim.ReadDump (Divider, false);
			sim.BeginEdit ("Nothing");
			sim.EndEdit ();
			SelectR1 (sim);
			sim.DeleteSelection ();
			Assert.False (sim.CanUndo);
		}

		[Fact]
		public void SavedSubcircuitSimulatesLikeTheOriginal ()
		{
			var repo = new SubcircuitRepo ();
			// Both simulators share one SubcircuitRepo. The saved circuit is found under its
			// repository's Name, "divider", which is the name the host's subcircuit line gives.
			// The three pins in, out and gnd are numbered 0, 1 and 2.
			var sub = new CirSim (new NoCircuitRepo { Name = "divider" }) { SubcircuitRepo = repo };
			sub.ReadDump ("$ 0 1e-6 10 1 50\np 0 0 0 -16 0 0 in\nr 0 0 0 32 0 1000\nr 0 32 0 64 0 2000\np 0 32 16 32 0 1 out\np 0 64 0 80 0 2 gnd\n", false);
			sub.SaveSubcircuit ();

			// Placed by name, with 10 V across its in and gnd pins.
			var host = new CirSim (new NoCircuitRepo ()) { SubcircuitRepo = repo };
			host.ReadDump ("$ 0 1e-6 10 1 50\n425 96 0 96 32 0 divider\nv 144 48 96 0 0 0 40 10 0 0 0.5\ng 144 48 144 64 0\nw 144 0 144 48 0\n", false);
			Assert.Equal (20.0 / 3, Pin (host, 1), 6);

			// Saved again, it is read again where it is placed.
			sub.Elements.OfType<ResistorElm> ().Last ().setEditValue (0, new EditInfo ("Resistance", 1000));
			sub.SaveSubcircuit ();
			// With R2 set to 1000 Ω and saved again, the placed copy reads 10 × 1000 / 2000 = 5 V
			// without reloading the host.
			Assert.Equal (5, Pin (host, 1), 6);
		}

		[Fact]
		public void APastedSubcircuitSimulatesLikeThePlacedOne ()
		{
			var repo = new SubcircuitRepo ();
			var sub = new CirSim (new NoCircuitRepo { Name = "rc" }) { SubcircuitRepo = repo };
			// Like the divider, but with a 1 nF capacitor from out, wired across to gnd.
			sub.ReadDump ("$ 0 1e-6 10 1 50\np 0 0 0 -16 0 0 in\nr 0 0 0 32 0 1000\nr 0 32 0 64 0 2000\np 0 32 16 32 0 1 out\np 0 64 0 80 0 2 gnd\nc 0 32 32 32 0 1e-9 0\nw 32 32 32 64 0\nw 32 64 0 64 0\n", false);
			sub.SaveSubcircuit ();

			// The placed one is copied and pasted where a second source waits for it.
			var host = new CirSim (new NoCircuitRepo ()) { SubcircuitRepo = repo };
			host.ReadDump ("$ 0 1e-6 10 1 50\n425 96 0 96 32 0 rc\nv 144 48 96 0 0 0 40 10 0 0 0.5\ng 144 48 144 64 0\nw 144 0 144 48 0\nv 144 128 96 80 0 0 40 10 0 0 0.5\ng 144 128 144 144 0\nw 144 80 144 128 0\n", false);
			host.Elements.OfType<SubcircuitElm> ().Single ().Selected = true;
			host.CopySelection ();
			host.Paste (new CircuitPoint (96, 80));
			// Both copies are driven by identical 10 V sources. After 1 ms the pasted copy's out
			// pin matches the original's.
			host.Run (1e-3);
			var subs = host.Elements.OfType<SubcircuitElm> ().ToArray ();
			Assert.Equal (2, subs.Length);
			Assert.Equal (20.0 / 3, subs[0].getPostVoltage (1), 3);
			Assert.Equal (subs[0].getPostVoltage (1), subs[1].getPostVoltage (1), 6);
		}

		/// <summary>
		/// Pin runs 10 µs past the current time, so each call moves the simulation on. Single needs
		/// exactly one subcircuit in the host.
		/// </summary>
		static double Pin (CirSim sim, int pin)
		{
			var end = sim.SimTime + 1e-5;
			do
				sim.Update ();
			while (sim.SimTime < end && !sim.IsStopped);
			return sim.Elements.OfType<SubcircuitElm> ().Single ().getPostVoltage (pin);
		}

		[Fact]
		public void ValuesSetThroughEditInfoChangeTheSimulation ()
		{
			var sim = Load ();
			sim.Elements.OfType<ResistorElm> ().Last ().setEditValue (0, new EditInfo ("Resistance", 1000));
			// After R2 is set to 1000 Ω, SetNeedsAnalysis makes the next steps use the new value:
			// 10 × 1000 / 2000 = 5 V.
			sim.SetNeedsAnalysis ();
			Assert.Equal (5, R2Volts (sim), 6);

			var step = sim.EditValues.First ();
			// The first entry sets the time step. "2u" reads as 2e-6, and one Update then advances
			// ten such steps.
			step.ValueText = "2u";
			sim.SetEditValue (step);
			var t = sim.SimTime;
			sim.Update ();
			Assert.Equal (10 * 2e-6, sim.SimTime - t, 12);
			var keep = sim.EditValues.ElementAt (1);
			// Unchecking the second entry turns off keeping wires connected, so moving R1 lays no
			// wire to its old posts.
			keep.checkbox.Checked = false;
			sim.SetEditValue (keep);
			SelectR1 (sim);
			sim.MoveRight ();
			Assert.DoesNotContain ("w 80 0 64 0 0", Lines (sim));

			// The dial sets the value of its entry's element while a finger holds its ring.
			sim = Load ();
			var r2 = sim.Elements.OfType<ResistorElm> ().Last ();
			var dial = new Dial { Theme = new BlackTheme (), Info = new EditInfo ("Value", 95, 90, 100, 1) { Element = r2 } };
			// The dial is drawn before it is touched.
			dial.Draw (new SvgGraphics (new System.IO.StringWriter ()));
			dial.TouchesBegan (new[] { new CrossGraphics.CanvasTouch { Location = new PointF (100, 40) } }, CrossGraphics.CanvasKeys.None);
			dial.Tick ();
			dial.TouchesEnded (new CrossGraphics.CanvasTouch[0]);
			Assert.Equal ("r 64 32 64 64 0 0.6", r2.dump ());
			// R2 now reads 0.6 Ω against R1's 1000 Ω, so it gets 10 × 0.6 / 1000.6 V.
			Assert.Equal (10 * 0.6 / 1000.6, R2Volts (sim), 6);
			// Handed another entry once drawn, it turns that one the same way.
			var r1 = sim.Elements.OfType<ResistorElm> ().First ();
			dial.Info = new EditInfo ("Value", 95, 90, 100, 1) { Element = r1 };
			dial.TouchesBegan (new[] { new CrossGraphics.CanvasTouch { Location = new PointF (100, 40) } }, CrossGraphics.CanvasKeys.None);
			dial.Tick ();
			Assert.Equal ("r 64 0 64 32 0 0.6", r1.dump ());
			// Over a range of decades it shows the value with its prefix, to two digits.
			dial.Info = new EditInfo ("Resistance", 4720, 0, 1e6, 1) { Element = r1, UnitText = "Ω" };
			Assert.Equal ("4.70 kΩ", dial.ValueText.String);
		}
	}
}
