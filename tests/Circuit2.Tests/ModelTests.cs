/*
 * xUnit facts that exercise the model end to end. Workspace settings are read back from the
 * user-defaults string they are stored under. A mixed set of parts is cloned through pasteboard
 * data and checked part by part. Small circuits are wired together, stepped through Simulation,
 * and read off their ports, currents and instrument state. The Field helper reads private fields
 * by reflection so the instrument tests can inspect labels and scope channels, and each test
 * builds its own Circuit and Simulation.
 */
using System.Linq;
using Circuit2.Elements;
using Circuit2.Elements.Actuators;
using Circuit2.Elements.Batteries;
using Circuit2.Elements.Circuit1;
using Circuit2.Elements.Geometries;
using Circuit2.Elements.Instruments;
using Circuit2.Elements.Primitives;
using Circuit2.Elements.Switches;
using Circuit2.Model;
using Foundation;
using Xunit;

namespace Circuit2.Tests
{
	public class ModelTests
	{
		[Fact]
		public void WorkspaceSettingsAreStoredAndRestored ()
		{
			var w = new Workspace ();
			// The assertions below expect HDR off after the round trip but on in a fresh
			// Workspace, so this call must be what turns HDR off in the stored state.
			w.FastRendering ();
			w.FStop = 8;
			w.SurfaceType = SurfaceType.Grid;

			// No explicit save is made, so the calls above must already have written the settings
			// under "Workspace_" plus this workspace's Uid.
			var stored = NSUserDefaults.StandardUserDefaults.StringForKey ("Workspace_" + w.Uid);
			var restored = new Workspace ();
			// A second Workspace reads the stored string through a Scanner, so the checks compare
			// only what survived serialization.
			using (var s = new Scanner (stored))
				restored.DeserializeMembers (s);

			Assert.Equal (8, restored.FStop);
			Assert.Equal (SurfaceType.Grid, restored.SurfaceType);
			Assert.False (restored.HDR);
			Assert.True (new Workspace ().HDR);
		}

		[Fact]
		public void EachPartKeepsItsNodePortsAndValuesThroughASave ()
		{
			// Twelve parts are added in a fixed order, and the copy keeps that order, so every
			// index used below and every entry in the port-count array follows these Add calls.
			var c = new Elements.Circuit ();
			c.Add (new SpdtSlideSwitch { SwitchPosition = 1 });
			c.Add (new Servo { Size = ServoSize.Micro });
			c.Add (new Diode { ForwardVoltage = 0.7 });
			c.Add (new BoxSolid { Width = 12 });
			c.Add (new Block { Columns = 3 });
			c.Add (new Wheel { Radius = 30 });
			c.Add (new Elements.Image { Dpi = 300, File = FileBank.Instance.Images[0] });
			// Seeded with 1 so any random choice it makes is the same on each run.
			c.Add (new TestBox (new System.Random (1)));
			c.Add (Library.Load ().All.Single (i => i.Title == "Resistor").Create ());
			c.Add (new DCSupply { Voltage = 12 });
			c.Add (new WaveGenerator { Waveform = Waveform.Square, Frequency = 50 });
			c.Add (new Scope ());

			// Cloning goes through PasteboardData, so each part is rebuilt from what its copy data
			// holds rather than shared with the originals.
			var copy = CircuitLoader.Clone (new Element.PasteboardData (c.Children.ToArray ())).Elements;

			// By index: the slide switch has 3 ports, the servo 4, the diode 2, the box none, the
			// block 12, the wheel 1, the image none, then 2 each for the test box, resistor,
			// supply and generator, and the scope 8.
			Assert.Equal (new[] { 3, 4, 2, 0, 12, 1, 0, 2, 2, 2, 2, 8 }, copy.Select (e => e.Ports.Count));
			// A part's first port must hang two node levels below the part's own node; parts with
			// no ports fall back to their own node, so the check holds trivially for the box and
			// the image.
			Assert.All (copy, e => Assert.Same (e.Node, e.Ports.FirstOrDefault ()?.Node.ParentNode?.ParentNode ?? e.Node));
			Assert.Equal (1, ((SpdtSlideSwitch)copy[0]).SwitchPosition);
			Assert.Equal (ServoSize.Micro, ((Servo)copy[1]).Size);
			Assert.Equal (0.7, ((Diode)copy[2]).ForwardVoltage);
			Assert.Equal (12, ((BoxSolid)copy[3]).Width);
			Assert.Equal ((3, 30.0), (((Block)copy[4]).Columns, ((Wheel)copy[5]).Radius));
			// A diode's lead lies along it, and a wheel's port stands at its radius.
			Assert.Equal (1, System.Math.Abs (SceneKit.SCNVector3.TransformVector (new SceneKit.SCNVector3 (0, 1, 0), copy[2].Ports[0].TransformNode.Transform).X), 3);
			Assert.Equal (new SceneKit.SCNVector3 (-20, 0, 30), copy[5].Ports[0].Position);
			Assert.Equal ((300.0, "blank.png"), (((Elements.Image)copy[6]).Dpi, ((Elements.Image)copy[6]).File.FileName));
			// The library's Resistor item creates a Chip whose Dump must start with "r ", which
			// the cast and check confirm after cloning.
			Assert.StartsWith ("r ", ((Chip)copy[8]).Dump);
			Assert.Equal (12, ((DCSupply)copy[9]).Voltage);
			Assert.Equal ((Waveform.Square, 50.0), (((WaveGenerator)copy[10]).Waveform, ((WaveGenerator)copy[10]).Frequency));
		}

		/// <summary>
		/// GetField with NonPublic does not return private fields declared on base classes, so the
		/// loop walks from the runtime type up through each BaseType until one declares the name.
		/// </summary>
		static object Field (object o, string name)
		{
			for (var t = o.GetType (); t != null; t = t.BaseType) {
				var f = t.GetField (name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				if (f != null)
					return f.GetValue (o);
			}
			// Callers cast the result directly, so a misspelled or removed field fails the test at
			// the cast rather than here.
			return null;
		}

		[Fact]
		public void TheSupplyShowsTheCurrentItGivesAndTheScopeTheGeneratorsFrequency ()
		{
			var c = new Elements.Circuit ();
			var s = new DCSupply { Voltage = 5 };
			var r = Library.Load ().All.Single (i => i.Title == "Resistor").Create ();
			var g = new WaveGenerator { Waveform = Waveform.Square, Frequency = 50, Amplitude = 3 };
			var scope = new Scope ();
			foreach (var e in new Element[] { s, r, g, scope })
				c.Add (e);
			// The supply drives a loop through the resistor, while the generator is wired straight
			// across the scope's two inputs.
			c.Add (new Wire (s.Ports[1], r.Ports[0]));
			c.Add (new Wire (r.Ports[1], s.Ports[0]));
			c.Add (new Wire (g.Ports[1], scope.Ports[0]));
			c.Add (new Wire (g.Ports[0], scope.Ports[1]));

			var sim = new Simulation (c.Children.OfType<Wire> ().ToList (), true);
			for (var i = 0; i < 10; i++)
				sim.Update ();
			// The supply's labels are read only after its own Update runs, so it is called once
			// with a fixed-seed info after the simulation steps.
			var info = new Element.UpdateInfo (new System.Random (1), default, null);
			s.Update (ref info);

			// 5 V across the library resistor giving 5.00 mA is 5 / 1000, matching the 1 kΩ used
			// in the capacitor test.
			Assert.Equal (("5.00 V", "5.00 mA"), (((InstrumentBase.ScreenLabel)Field (s, "voltsValueLabel")).Text, ((InstrumentBase.ScreenLabel)Field (s, "currentValueLabel")).Text));
			var channel = ((System.Array)Field (scope, "channels")).GetValue (0);
			// The frequency is measured from the simulated samples, so it is checked within half a
			// hertz of the set 50 Hz.
			Assert.InRange ((double)Field (channel, "Frequency"), 49.5, 50.5);
			// The square wave's swing from minimum to maximum must equal the set amplitude of 3.
			Assert.Equal (3, (double)Field (channel, "MaxValue") - (double)Field (channel, "MinValue"), 6);
		}

		[Fact]
		public void AServoOnFiveVoltsDrawsCurrentAndTurnsToItsPulse ()
		{
			var c = new Elements.Circuit ();
			var s = new DCSupply { Voltage = 5 };
			// At 50 Hz the period is 20 ms, and a 7.5 % duty gives 0.075 × 20 = 1.5 ms high
			// pulses.
			var g = new WaveGenerator { Waveform = Waveform.Square, Frequency = 50, Amplitude = 5, DutyCycle = 7.5 };
			var servo = new Servo { TargetAngle = 0 };
			foreach (var e in new Element[] { s, g, servo })
				c.Add (e);
			c.Add (new Wire (s.Ports[1], servo.Ports[0]));
			c.Add (new Wire (servo.Ports[1], s.Ports[0]));
			c.Add (new Wire (g.Ports[1], servo.Ports[2]));
			// The generator's return is tied to the supply's negative side, so its pulse and the
			// servo's supply share one reference.
			c.Add (new Wire (g.Ports[0], s.Ports[0]));

			var sim = new Simulation (c.Children.OfType<Wire> ().ToList (), true);
			for (var i = 0; i < 5; i++)
				sim.Update ();

			// 5 V over its 100 Ω; pulses of 1.5 ms turn it to the middle.
			Assert.Equal (0.05, servo.Current, 6);
			Assert.Equal (90, servo.TargetAngle, 1);
			// It follows each later pulse too: 1 ms ones turn it to 0°.
			g.DutyCycle = 5;
			for (var i = 0; i < 5; i++)
				sim.Update ();
			Assert.Equal (0, servo.TargetAngle, 1);
		}

		[Fact]
		public void TheGeneratorsWavesTakeTheirPhaseInDegreesAndItsPulseItsDuty ()
		{
			var c = new Elements.Circuit ();
			var g = new WaveGenerator { Waveform = Waveform.AC, Frequency = 10, Amplitude = 5, Phase = 90 };
			var r = Library.Load ().All.Single (i => i.Title == "Resistor").Create ();
			c.Add (g);
			c.Add (r);
			c.Add (new Wire (g.Ports[1], r.Ports[0]));
			c.Add (new Wire (r.Ports[1], g.Ports[0]));
			var sim = new Simulation (c.Children.OfType<Wire> ().ToList (), true);
			sim.Update (true);
			// The expected 5e-3 is the peak of 5 over the resistor's 1 kΩ, so a 90° phase starts
			// the sine at its peak.
			Assert.Equal (5e-3, g.PowerOutput, 5);
			g.Waveform = Waveform.Pulse;
			g.Phase = 0;
			sim.Update (true);
			// Changing the waveform between updates must not leave the simulation in error.
			Assert.False (sim.HasError);
			Assert.Equal (5e-3, g.PowerOutput, 5);
			// High for the half period about the start, at 90° the pulse is a quarter period on: low.
			g.Phase = 90;
			sim.Update (true);
			Assert.Equal (0, g.PowerOutput, 5);
			// The triangle spans the amplitude: a quarter period on from its peak, it is halfway down.
			g.Waveform = Waveform.Triangle;
			sim.Update (true);
			// Halfway down from the peak gives 2.5 over 1 kΩ, that is 2.5e-3.
			Assert.InRange (g.PowerOutput, 2.4e-3, 2.6e-3);
			// 90° is a quarter period on from the ramp's middle: three quarters up it.
			g.Waveform = Waveform.Sawtooth;
			sim.Update (true);
			// Three quarters up the ramp gives 3.75 over 1 kΩ, that is 3.75e-3.
			Assert.InRange (g.PowerOutput, 3.7e-3, 3.8e-3);
		}

		[Fact]
		public void TheLibraryListsItsCategoriesAndEveryItemCreatesItsPart ()
		{
			var library = Library.Load ();

			Assert.Equal (new[] { "Physical Elements", "Symbols", "Chips", "Boards" }, library.Items.Select (c => c.Title));
			// The category counts must add up to All, so no item is listed outside a category.
			Assert.Equal (library.All.Count, library.Items.Sum (c => c.Children.Count));
			Assert.All (library.All, i => Assert.NotNull (i.Create ().Node));
			Assert.IsType<DCMotor> (library.All.Single (i => i.Title == "DC Motor").Create ());
			Assert.Equal (14, library.All.Single (i => i.Title == "IC4000").Create ().Ports.Count);
		}

		[Fact]
		public void AFlatChipTakesPartInTheCircuitThroughItsElement ()
		{
			var c = new Elements.Circuit ();
			var b = new AABattery { Voltage = 3 };
			// IsType also returns the part typed as Chip, confirming the flat chip joins the
			// circuit as a regular element.
			var r = Assert.IsType<Chip> (Library.Load ().All.Single (i => i.Title == "Resistor").Create ());
			c.Add (b);
			c.Add (r);
			c.Add (new Wire (b.Ports[0], r.Ports[0]));
			c.Add (new Wire (r.Ports[1], b.Ports[1]));

			var s = new Simulation (c.Children.OfType<Wire> ().ToList (), true);
			s.Update (true);

			// With the battery's second port as the reference, the resistor's first port sits at
			// the full 3 V, and 3 V over 1 kΩ gives 3 mA.
			Assert.Equal (3, r.Ports[0].Voltage, 3);
			Assert.Equal (0.003, r.Current, 6);
		}

		[Fact]
		public void ACapacitorChipChargesThroughAResistorChip ()
		{
			var c = new Elements.Circuit ();
			var b = new AABattery { Voltage = 3 };
			var r = Library.Load ().All.Single (i => i.Title == "Resistor").Create ();
			var k = Library.Load ().All.Single (i => i.Title == "Capacitor").Create ();
			foreach (var e in new Element[] { b, r, k })
				c.Add (e);
			c.Add (new Wire (b.Ports[0], r.Ports[0]));
			c.Add (new Wire (r.Ports[1], k.Ports[0]));
			c.Add (new Wire (k.Ports[1], b.Ports[1]));

			var s = new Simulation (c.Children.OfType<Wire> ().ToList (), true);
			s.Update ();
			// 10 µF through 1 kΩ for a sixtieth of a second: 3 V × (1 − e^−1.67).
			Assert.Equal (2.43, k.Ports[0].Voltage - k.Ports[1].Voltage, 2);
			// The time constant is 1 kΩ × 10 µF = 10 ms, and eleven sixtieths of a second is about
			// 183 ms, some eighteen time constants, so the capacitor ends at the full 3 V.
			for (var i = 0; i < 10; i++)
				s.Update ();
			Assert.Equal (3, k.Ports[0].Voltage - k.Ports[1].Voltage, 3);
		}

		[Fact]
		public void TheBlankTemplateIsBuiltIn ()
		{
			// Single with a predicate fails if there is no Blank template or more than one.
			var blank = Assert.Single (TemplateManager.Shared.BuiltinItems, t => t.Title == "Blank");
			Assert.True (System.IO.File.Exists (blank.FilePath));
			Assert.Equal ("Blank.icircuit3d", blank.FileName);
			Assert.EndsWith ("Blank.jpg", blank.ThumbnailUrl);
		}
	}
}
