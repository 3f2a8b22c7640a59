using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Circuit.Elements;
using CrossGraphics;
using Xunit;

namespace Circuit.Tests
{
	public class EditorTouchTests
	{
		// The divider of EditingTests, with its bottom wire missing, and a logic input over 1 kΩ.
		const string Open = "$ 0 1e-6 10 1 50\ng 0 64 0 80 0\nv 0 64 0 0 0 0 40 10 0 0 0.5\nw 0 0 64 0 0\nr 64 0 64 32 0 1000\nr 64 32 64 64 0 2000\nL 160 0 160 -16 0 0 40 5 0 0 0.5 0 5 0\nr 160 0 160 64 0 1000\ng 160 64 160 80 0\n";

		// The host's view: 400 by 300, the circuit's origin at its centre.
		class View : ICircuitView, IScrollableCircuitView, IZoomableCircuitView
		{
			public CirSim Sim;
			public float Scale = 1;
			public readonly List<string> Calls = new List<string> ();
			public CirSim GetCircuit () => Sim;
			public void NeedAnalyze () => Sim.SetNeedsAnalysis ();
			public int TransformX (int x) => (int)(x * Scale + 200);
			public int TransformY (int y) => (int)(y * Scale + 150);
			public RectangleF Bounds => new RectangleF (0, 0, 400, 300);
			public PointF AdjustLocationForSize (PointF l) => l;
			public void Scroll (float dx, float dy) => Calls.Add ($"Scroll {dx} {dy}");
			public void EndScrolling () => Calls.Add ("EndScrolling");
			public void ZoomBy (float s, PointF c) => Calls.Add ($"ZoomBy {s}");
			public void EndZooming () => Calls.Add ("EndZooming");
		}

		static View Setup (float scale)
		{
			var sim = new CirSim (new MemoryUndoRepository (new NoCircuitRepo ()));
			sim.ReadDump (Open, false);
			sim.ShouldKeepConnected = true;
			sim.TransformScale = scale;
			var view = new View { Sim = sim, Scale = scale };
			sim.View = view;
			return view;
		}

		// A finger at a circuit point: Position on the content, Location where the view shows it.
		static CanvasTouch[] At (View v, nint id, int x, int y)
		{
			var loc = new PointF (v.TransformX (x), v.TransformY (y));
			return new[] { new CanvasTouch { Id = id, Handle = id, Position = new Point (x, y), Location = loc, PreviousLocation = loc, FirstLocation = loc } };
		}

		static double Volts (CirSim sim, int resistor)
		{
			do
				sim.Update ();
			while (sim.SimTime < 1e-5 && !sim.IsStopped);
			return sim.Elements.OfType<ResistorElm> ().ElementAt (resistor).getVoltageDiff ();
		}

		static string[] Lines (CirSim sim) => sim.DumpCircuit (false).Split ('\n');

		[Fact]
		public void EditorCanvasSelectsDragsWiresAndToggles ()
		{
			var v = Setup (1);
			var sim = v.Sim;
			var editor = new CircuitEditor (v);
			editor.Draw (new SvgGraphics (new System.IO.StringWriter ()));

			// Wire the divider's bottom by dragging in the editing tool.
			editor.SetWiringMode ();
			editor.TouchesBegan (At (v, 1, 64, 64), CanvasKeys.None);
			editor.TouchesMoved (At (v, 1, 30, 66));
			editor.TouchesMoved (At (v, 1, 0, 64));
			editor.TouchesEnded (At (v, 1, 0, 64));
			Assert.Contains ("w 64 64 0 64 0", Lines (sim));
			Assert.Equal (20.0 / 3, Volts (sim, 1), 6);

			// Drag R1 one grid step right: it stays connected.
			editor.SetMoveMode ();
			editor.TouchesBegan (At (v, 2, 64, 16), CanvasKeys.None);
			editor.TouchesMoved (At (v, 2, 80, 17));
			editor.TouchesEnded (At (v, 2, 80, 17));
			Assert.Contains ("r 80 0 80 32 0 1000", Lines (sim));
			Assert.Equal (20.0 / 3, Volts (sim, 1), 6);
			sim.Undo ();

			// A rubber band from empty space selects what it holds; a command-tap adds to it.
			editor.TouchesBegan (At (v, 3, 40, -20), CanvasKeys.None);
			editor.TouchesMoved (At (v, 3, 90, 90));
			editor.TouchesEnded (At (v, 3, 90, 90));
			Assert.Equal (2, sim.NumSelectedElements);
			editor.TouchesBegan (At (v, 4, 160, 64), CanvasKeys.Command);
			Assert.Equal (3, sim.NumSelectedElements);

			// Tapping the logic input lifts the resistor under it to 5 V.
			editor.TouchesBegan (At (v, 5, 160, -8), CanvasKeys.None);
			editor.TouchesEnded (At (v, 5, 160, -8));
			Assert.Equal (5, Volts (sim, 2), 6);
		}

		[Fact]
		public void ModesSelectDragWireDeleteAndPan ()
		{
			var v = Setup (2);
			var sim = v.Sim;

			// Tap-tap wiring closes the divider.
			var wiring = new WiringMode (v);
			foreach (var (id, x) in new[] { ((nint)1, 64), (2, 0) }) {
				wiring.TouchesBegan (sim, At (v, id, x, 64), CanvasKeys.None);
				wiring.TouchesMoved (sim, At (v, id, x + 1, 64), CanvasKeys.None);
				wiring.TouchesEnded (sim, At (v, id, x + 1, 64));
			}
			Assert.Contains ("w 64 64 0 64 0", Lines (sim));

			// A tap selects R1, a drag moves it, a drag from a post moves that node.
			var editing = new EditingMode (v);
			editing.TouchesBegan (sim, At (v, 3, 66, 16), CanvasKeys.None);
			editing.TouchesEnded (sim, At (v, 3, 66, 16));
			Assert.Equal ("r 64 0 64 32 0 1000", Assert.Single (sim.SelectedElements).dump ());
			editing.TouchesBegan (sim, At (v, 4, 66, 16), CanvasKeys.None);
			editing.TouchesMoved (sim, At (v, 4, 82, 16), CanvasKeys.None);
			editing.TouchesEnded (sim, At (v, 4, 82, 16));
			Assert.Contains ("r 80 0 80 32 0 1000", Lines (sim));
			Assert.Equal (20.0 / 3, Volts (sim, 1), 6);
			sim.Undo ();
			editing.TouchesBegan (sim, At (v, 5, 64, 32), CanvasKeys.None);
			editing.TouchesMoved (sim, At (v, 5, 48, 48), CanvasKeys.None);
			editing.TouchesEnded (sim, At (v, 5, 48, 48));
			Assert.Contains ("r 64 0 48 48 0 1000", Lines (sim));
			Assert.Contains ("r 48 48 64 64 0 2000", Lines (sim));
			sim.Undo ();
			// A cancelled drag of a post lets go of it: the next drag from empty space pulls a band.
			editing.TouchesBegan (sim, At (v, 6, 64, 32), CanvasKeys.None);
			editing.TouchesMoved (sim, At (v, 6, 48, 48), CanvasKeys.None);
			editing.TouchesCancelled (sim, At (v, 6, 48, 48));
			sim.Undo ();
			var band = At (v, 7, 90, 90);
			band[0].FirstLocation = At (v, 7, 40, -20)[0].Location;
			editing.TouchesBegan (sim, At (v, 7, 40, -20), CanvasKeys.None);
			editing.TouchesMoved (sim, band, CanvasKeys.None);
			editing.TouchesMoved (sim, band, CanvasKeys.None);
			editing.TouchesEnded (sim, band);
			Assert.Equal (2, sim.NumSelectedElements);

			// Two fingers pan, then pinch; a second pinch that does not change selects everything.
			var move = new MoveMode (v);
			CanvasTouch[] Two (int ax, int bx, int pax, int pbx)
			{
				var t = new[] { At (v, 10, ax, 0)[0], At (v, 11, bx, 0)[0] };
				t[0].PreviousLocation = new PointF (v.TransformX (pax), t[0].Location.Y);
				t[1].PreviousLocation = new PointF (v.TransformX (pbx), t[1].Location.Y);
				return t;
			}
			move.TouchesBegan (sim, Two (0, 100, 0, 100), CanvasKeys.None);
			move.TouchesMoved (sim, Two (10, 110, 0, 100), CanvasKeys.None);
			move.TouchesEnded (sim, Two (10, 110, 10, 110));
			move.TouchesBegan (sim, Two (0, 100, 0, 100), CanvasKeys.None);
			move.TouchesMoved (sim, Two (-20, 120, 0, 100), CanvasKeys.None);
			move.TouchesEnded (sim, Two (-20, 120, -20, 120));
			Assert.Equal (new[] { "Scroll 20 0", "ZoomBy 1.4" }, v.Calls);
			move.TouchesBegan (sim, Two (0, 100, 0, 100), CanvasKeys.None);
			move.TouchesEnded (sim, Two (0, 100, 0, 100));
			move.TouchesBegan (sim, At (v, 12, 300, 300), CanvasKeys.None);
			Assert.Equal (new[] { "Scroll 20 0", "ZoomBy 1.4", "EndScrolling", "EndZooming" }, v.Calls);
			Assert.Equal (sim.NumElements, sim.NumSelectedElements);

			// A tap on R2's body deletes it.
			var deleting = new DeletingMode (v);
			deleting.TouchesBegan (sim, At (v, 13, 66, 48), CanvasKeys.None);
			Assert.DoesNotContain ("r 64 32 64 64 0 2000", Lines (sim));
		}
	}
}
