using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
	public class ElementTests
	{
		[Fact]
		public void CapacitorReaches63PercentAfterOneTimeConstant ()
		{
			// 10 V through 1 kΩ into 1 µF: τ = 1 ms.
			var sim = Circuits.Load ("rc.txt").Run (1e-3);
			Assert.Equal (10 * (1 - Math.Exp (-sim.SimTime / 1e-3)), sim.Nth<CapacitorElm> ().getVoltageDiff (), 1);
			Assert.InRange (sim.Nth<CapacitorElm> ().getVoltageDiff (), 6.2, 6.4);
		}

		[Fact]
		public void DiodeConductsOneWayOnly ()
		{
			var sim = Circuits.Load ("diode.txt").Run (1e-4);
			Assert.InRange (sim.Nth<Diode> (0).getCurrent (), 4e-3, 4.5e-3);
			Assert.InRange (Math.Abs (sim.Nth<Diode> (1).getCurrent ()), 0, 1e-9);
		}

		[Fact]
		public void InvertingAmplifierGainsAsItsResistorsSay ()
		{
			// 1 V in, 10 kΩ / 1 kΩ: -10 V out.
			var sim = Circuits.Load ("opamp.txt").Run (1e-4);
			Assert.Equal (-10, sim.Nth<OpAmpElm> ().getPostVoltage (2), 2);
		}

		[Fact]
		public void GatesGiveTheirTruthTables ()
		{
			var sim = Circuits.Load ("gates.txt").Run (1e-4);
			string Table<T> () where T : GateElm => string.Concat (sim.Elements.Where (e => e.GetType () == typeof (T)).Select (g => g.getPostVoltage (2) > 2.5 ? '1' : '0'));
			// Inputs 00, 01, 10, 11.
			Assert.Equal ("0001", Table<AndGateElm> ());
			Assert.Equal ("0111", Table<OrGateElm> ());
			Assert.Equal ("0110", Table<XorGateElm> ());
		}

		[Fact]
		public void ChipsWorkOutTheirOutputs ()
		{
			var sim = Circuits.Load ("chips.txt").Run (1e-3);
			Assert.Equal (5, sim.Nth<SevenSegElm> ().Digit);
			Assert.Equal (5, sim.Nth<LM317Elm> ().getPostVoltage (2), 2);
			Assert.Equal (3, sim.Nth<DacElm> ().getPostVoltage (0), 3);
			// The 4011's four NAND gates, inputs 00, 01, 10, 11.
			var nand = sim.Nth<IC4000Elm> ();
			Assert.Equal ("1110", string.Concat (new[] { 2, 5, 8, 11 }.Select (p => nand.getPostVoltage (p) > 2.5 ? '1' : '0')));
			// The 4017 clocked at 1 kHz has counted off 0: its pin 5 is no longer the low one.
			Assert.True (sim.Nth<IC4000Elm> (1).getPostVoltage (5) > 2.5);
			Assert.True (sim.Nth<SRFlipFlopElm> ().getPostVoltage (0) > 2.5);
			Assert.True (sim.Nth<SRFlipFlopWithClrAndPreElm> ().getPostVoltage (0) > 2.5);
			Assert.InRange (sim.Nth<CounterElm> ().Count, 1, 15);
		}

		[Fact]
		public void AMotorSettlesWhereItsTorqueMeetsItsFrictionAndIsDrawnAboutItsMiddle ()
		{
			// The default motor on 12 V: 54 Ω, k = 1.2 V per 1047.2 rad/s, and a friction of its
			// 1 oz·in (7.0616 mN·m) stall torque per 10 A of stall current.
			var sim = Circuits.LoadDump ("$ 0 1e-4 10 1 50\n416 64 0 64 24 0\nR 64 0 64 -16 0 0 40 12 0 0 0.5\ng 64 48 64 64 0\n").Run (1.5);
			double k = 1.2 / (10000 * 2 * Math.PI / 60), f = 7.0616e-3 / 10;
			var info = new string[4];
			sim.Nth<DCMotorElm> ().getInfo (info);
			Assert.Equal (12 * k / (54 * f + k * k) * 60 / (2 * Math.PI), double.Parse (info[3].Split (' ')[1]), 1);
			// Its circle spans half the 24 units it was placed over.
			Assert.Contains ("rx=\"12\"", System.Text.Encoding.UTF8.GetString (DrawingTests.Export (sim, 1)));
		}

		[Fact]
		public void SwitchesFusesAndRelaysConnectAsTheyStand ()
		{
			var sim = Circuits.Load ("switches.txt").Run (1e-3);
			double I (int n) => sim.Nth<ResistorElm> (n).getCurrent ();
			Assert.Equal (5e-3, I (0), 6);     // closed switch
			Assert.Equal (0, I (1), 6);        // open switch
			Assert.Equal (5e-3, I (2), 6);     // two-way switch at its first throw
			Assert.Equal (2.5e-3, I (13), 6);  // and at its second
			Assert.Equal (4.9e-3, I (8), 4);   // analog switch, control high
			Assert.Equal (0, I (9), 6);        // control low
			Assert.Equal (0, I (10), 6);       // a 1 A fuse with 5 A through it has blown
			Assert.Equal (5e-3, I (11), 6);    // one with 5 mA has not
			// The 2×2 and the ×2 switch close their poles at position 0 only.
			Assert.Equal ("5,0,5,0", string.Join (",", new[] { 4, 14, 6, 16 }.Select (n => Math.Round (I (n) * 1e3))));
			Assert.Equal (0, I (15) + I (17), 6);
			var misc = Circuits.Load ("misc.txt").Run (2e-3);
			Assert.StartsWith ("relay (on)", misc.Nth<RelayElm> ().Infos.ElementAt (1));
			// The relay's contact feeds a plain 1 kΩ, the sixth resistor of its kind there.
			Assert.Equal (5e-3, misc.Elements.Where (e => e.GetType () == typeof (ResistorElm)).ElementAt (5).getCurrent (), 6);
		}

		[Fact]
		public void ArduinoRunsItsSketch ()
		{
			var sim = Circuits.Load ("misc.txt").Run (5e-3);
			var arduino = sim.Nth<ArduinoElm> ();
			Assert.Equal ("hi", arduino.ConsoleLines.Last ());
			Assert.InRange (arduino.getPostVoltage (13), 4.5, 5);
			// Switched to 3 V, it runs on.
			arduino.setEditValue (4, new EditInfo ("3 V", true));
			Assert.False (sim.Run (5e-3).IsStopped);
		}

		[Fact]
		public void SubcircuitWorksThroughItsPorts ()
		{
			// 10 V into two 1 kΩ in series inside, 1 kΩ from their junction outside.
			var sim = Circuits.Load ("subcircuit.txt").Run (1e-4);
			Assert.Equal (10.0 / 3, sim.Nth<ResistorElm> ().getVoltageDiff (), 3);
		}

		[Fact]
		public void StopElementStopsTheRunAtItsThreshold ()
		{
			var errors = new List<string> ();
			var sim = Circuits.Load ("stop.txt", errors).Run (2e-3);
			Assert.True (sim.IsStopped);
			Assert.InRange (sim.SimTime, 0.9e-3, 0.93e-3);
			Assert.Contains ("stopped", Assert.Single (errors));
		}

		[Fact]
		public void EveryElementTypeLoadsAndSimulates ()
		{
			var simulated = new HashSet<Type> ();
			foreach (var file in Circuits.Files) {
				var errors = new List<string> ();
				var sim = Circuits.Load (Path.GetFileName (file), errors).Run (2e-3);
				if (sim.SimTime > 0)
					simulated.UnionWith (sim.Elements.Select (e => e.GetType ()));
				Assert.All (errors, e => Assert.True (file.EndsWith ("loop.txt") || file.EndsWith ("stop.txt"), file + ": " + e));
			}
			var types = typeof (CirSim).Assembly.GetTypes ()
				.Where (t => t.IsSubclassOf (typeof (CircuitElm)) && !t.IsAbstract && t.GetConstructor (new[] { typeof (CirSim), typeof (int), typeof (int), typeof (int), typeof (int), typeof (int), typeof (StringTokenizer) }) != null);
			Assert.Empty (types.Except (simulated).Select (t => t.Name));
		}

		[Fact]
		public void EveryCircuitReadsBackFromItsDump ()
		{
			foreach (var file in Circuits.Files) {
				var sim = Circuits.Load (Path.GetFileName (file));
				var dump = sim.DumpCircuit (false);
				Assert.Equal (dump, Circuits.LoadDump (dump).DumpCircuit (false));
			}
		}
	}
}
