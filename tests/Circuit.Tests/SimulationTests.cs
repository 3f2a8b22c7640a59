using System;
using System.Collections.Generic;
using System.Linq;
using Circuit;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
	public class SimulationTests
	{
		// A 10 V source with 1 kΩ and 2 kΩ in series, the 2 kΩ to ground.
		const string Divider = "$ 0 1e-6 10 1 50\ng 0 64 0 80 0\nv 0 64 0 0 0 0 40 10 0 0 0.5\nw 0 0 64 0 0\nr 64 0 64 32 0 1000\nr 64 32 64 64 0 2000\nw 64 64 0 64 0\n";

		/// <summary>
		/// Each call builds a separate simulator from the dump text. Error messages go into errors
		/// when a list is given and are dropped when it is null.
		/// </summary>
		static CirSim Load (string dump, List<string> errors = null)
		{
			var sim = new CirSim (new NoCircuitRepo ());
			sim.Error += (s, e) => errors?.Add (e.GetException ().Message);
			sim.ReadDump (dump, false);
			return sim;
		}

		static void Run (CirSim sim, double seconds)
		{
			// Ends early once the simulator stops itself, so a circuit that fails cannot keep this
			// loop going.
			while (sim.SimTime < seconds && !sim.IsStopped)
				sim.Update ();
		}

		[Fact]
		public void DividerGivesTwoThirdsAtTheJunction ()
		{
			var sim = Load (Divider);
			Run (sim, 1e-5);
			// Elements keep dump order, so the last resistor is the 2 kΩ one next to ground.
			var r2 = sim.Elements.OfType<ResistorElm> ().Last ();
			// The 2 kΩ drops 10 × 2000 / 3000 = 6.667 V, and 10 V / 3000 Ω = 3.33 mA flows through
			// it.
			Assert.Equal (20.0 / 3, r2.getVoltageDiff (), 6);
			Assert.Equal (10.0 / 3000, r2.getCurrent (), 9);
		}

		[Fact]
		public void DumpReadBackGivesTheSameCircuit ()
		{
			var sim = Load (Divider);
			var dump = sim.DumpCircuit (false);
			var again = Load (dump);
			Assert.Equal (dump, again.DumpCircuit (false));
			Assert.Equal (sim.Elements.Select (e => e.GetType ()), again.Elements.Select (e => e.GetType ()));
		}

		[Fact]
		public void DependentSourceKeepsItsFormulaInTheDump ()
		{
			var sim = Load ("$ 0 1e-6 10 1 50\nv 0 64 0 0 0 6 40 1 0 0 0.5\nr 0 0 0 64 0 1000\n");
			var v = sim.Elements.OfType<VoltageElm> ().Single ();
			var formula = v.EditInfos.Single (e => e.ValueIndex == 6);
			// The source's waveform is assumed to make it follow the formula. It is set through
			// its edit info, which is how the inspector sets it.
			formula.textf.Text = "2000*t+0.5";
			v.setEditValue (6, formula);
			var again = Load (sim.DumpCircuit (false));
			Run (again, 1e-3);
			// After the dump is read back, 2000 × 0.001 + 0.5 = 2.5 V at 1 ms. Abs lets the check
			// pass whichever way round the terminals are read.
			Assert.Equal (2.5, Math.Abs (again.Elements.OfType<VoltageElm> ().Single ().getVoltageDiff ()), 2);
		}

		[Fact]
		public void SourceLoopIsReportedNotCrashedOn ()
		{
			var errors = new List<string> ();
			var sim = Load ("$ 0 1e-6 10 1 50\ng 0 64 0 80 0\nv 0 64 0 0 0 0 40 10 0 0 0.5\nv 64 64 64 0 0 0 40 5 0 0 0.5\nw 0 0 64 0 0\nw 0 64 64 64 0\n", errors);
			// One step is enough to find the two sources looped by wires: it stops the simulator
			// and reports a single error.
			sim.Update ();
			Assert.True (sim.IsStopped);
			Assert.Contains ("loop", Assert.Single (errors));
		}
	}
}
