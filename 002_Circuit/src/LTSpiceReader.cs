using System;
using System.Linq;
using Circuit.Elements;
using System.Runtime.CompilerServices;

namespace Circuit
{
	/// <summary>
	/// Reads component values from SPICE-style netlist text into an existing circuit.
	/// </summary>
	public class LTSpiceReader
	{
		/// <summary>
		/// Fields are split on single spaces only.
		/// </summary>
		static readonly char[] WS = new [] { ' ' };

		/// <summary>
		/// Each part line ("V1 N001 0 5") gives its value to the source of the circuit that has the
		/// part's name; comments, directives and parts the circuit has not are passed over.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Read (string text, CirSim circuit)
		{
			foreach (var raw in text.Split ('\n')) {
				var line = raw.Trim ();
				if (line.Length == 0 || line[0] == '*' || line[0] == '.')
					continue;
				var fields = line.Split (WS, StringSplitOptions.RemoveEmptyEntries);
				var elm = circuit.Elements.FirstOrDefault (e => e.Name == fields[0]);
				if (elm != null && fields.Length > 3)
					SetElmValue (elm, fields[3]);
			}
			circuit.SetNeedsAnalysis ();
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		void SetElmValue (CircuitElm elm, string valString)
		{
			var ct = elm as CurrentElm;
			if (ct != null) {
				// SpiceReader.Number reads SPICE scale letters in the invariant culture and throws on
				// malformed text.
				ct.ElementDataProvider.CurrentValue = SpiceReader.Number (valString);
				return;
			}

			var vt = elm as VoltageElm;
			if (vt != null) {
				// Zero frequency with a DC waveform turns the source into a constant of that
				// value.
				vt.ElementDataProvider.Frequency = 0;
				vt.ElementDataProvider.PeakValue = SpiceReader.Number (valString);
				vt.ElementDataProvider.WaveForm = ElementTypeConstants.DC;
			}
		}
	}
}
