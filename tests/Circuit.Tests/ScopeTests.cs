using System.IO;
using System.Linq;
using Circuit;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
	public class ScopeTests
	{
		// A 50 Hz, 10 V sine source across 1 kΩ.
		const string Sine = "$ 0 1e-5 100 1 50\ng 0 64 0 80 0\nv 0 64 0 0 0 1 50 10 0 0 0.5\nw 0 0 64 0 0\nr 64 0 64 64 0 1000\nw 64 64 0 64 0\n";

		[Fact]
		public void SineGivesItsFrequencyAndRmsAndTheCsvHoldsTheSamples ()
		{
			var sim = new CirSim (new NoCircuitRepo ());
			sim.ReadDump (Sine, false);
			var scope = new Scope ();
			sim.AddScope (scope);
			var v = scope.AddTrack (sim.Elements.OfType<ResistorElm> ().Single (), 0);
			// 0.1 s is five periods at 50 Hz.
			while (sim.SimTime < 0.1)
				sim.Update ();
			Assert.Equal (50, v.Frequency, 1);
			// A sine of amplitude 10 V has an RMS of 10/√2 ≈ 7.07 V.
			Assert.Equal (10 / System.Math.Sqrt (2), v.Rms, 2);
			Assert.Equal (0.5, v.DutyCycle, 2);
			var csv = new StringWriter ();
			scope.WriteCsv (csv, ",");
			var rows = csv.ToString ().Split ('\n', System.StringSplitOptions.RemoveEmptyEntries);
			// One CSV row per iteration. The first row is at one time step, 10 µs, where the sine
			// is still 0.
			Assert.Equal (sim.CurrentIteration, rows.Length);
			Assert.Equal ("10 us,0", rows[0].Trim ());

			// The scope is saved with the circuit and read back with its track.
			var again = new CirSim (new NoCircuitRepo ());
			again.ReadDump (sim.DumpCircuit (false), false);
			var track = Assert.Single (Assert.Single (again.Scopes).Plots);
			Assert.Same (again.Elements.OfType<ResistorElm> ().Single (), track.Element);
		}
	
		[Fact]
		public void AFormulaTrackReadsBackAndABadScopeLineIsReported ()
		{
			var sim = Circuits.LoadDump (Sine);
			var scope = new Scope ();
			sim.AddScope (scope);
			scope.AddTrack (Expression.Parse ("max(#3.v,0)", System.Globalization.CultureInfo.InvariantCulture, sim.Elements.ToList ()));
			var errors = new System.Collections.Generic.List<string> ();
			// The appended scope line names #9, which matches no element, and is reported as bad.
			// The resistor line after it still loads: 5 elements plus 1 make 6.
			var again = Circuits.LoadDump (sim.DumpCircuit (false) + "o 0 0.01 1 #9.v,0\nr 0 0 0 64 0 10\n", errors);
			Assert.Equal ("max(#3.v,0)", Assert.Single (Assert.Single (again.Scopes).Plots).Expression.SourceText);
			Assert.StartsWith ("Bad dump line", Assert.Single (errors));
			Assert.Equal (6, again.Elements.Count ());
		}

		[Fact]
		public void AScopeThatFollowsTheSelectionShowsTheElementSelectedLast ()
		{
			var sim = DrawingTests.Divided ();
			var scope = new Scope { AutoAddSelected = true };
			sim.AddScope (scope);
			var resistors = sim.Elements.OfType<ResistorElm> ().ToArray ();
			foreach (var r in resistors) {
				// Each resistor in turn becomes the mouse element, and the scope holds only that
				// one, with the previous track replaced.
				sim.mouseElm = r;
				sim.Update ();
				sim.Update ();
				Assert.Same (r, Assert.Single (scope.Plots).Element);
			}
		}

		[Fact]
		public void FftPutsAToneInItsBinAndBackAgain ()
		{
			var d = new ComplexDataD (64);
			// Five whole cycles in 64 samples land in bin 5 and in its mirror, 64 − 5 = 59.
			for (int i = 0; i != 64; i++)
				d.Reals[i] = System.Math.Cos (2 * System.Math.PI * 5 * i / 64);
			Dsp.Fft (d, null, true);
			var mags = new double[64];
			Dsp.GetMagnitudesSquared (d, mags);
			// A cosine of amplitude 1 gives n/2 in its bin and its mirror.
			Assert.Equal (32 * 32, mags[5], 6);
			Assert.Equal (32 * 32, mags[59], 6);
			Assert.True (mags.Where ((m, i) => i != 5 && i != 59).All (m => m < 1e-9));
			var db = new double[1];
			// 10·log10(0.01/1) = −20 dB.
			Dsp.GetDecibelsFromPower (new[] { 0.01 }, new[] { 1.0 }, db);
			Assert.Equal (-20, db[0], 9);
			Dsp.Fft (d, null, false);
			// The inverse does not divide by n, so sample 0, which was cos 0 = 1, comes back as
			// 64.
			Assert.Equal (64, d.Reals[0], 9);
		}
	}
}
