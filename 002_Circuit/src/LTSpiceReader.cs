using CirSimLib;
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

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Read (string text, CirSim circuit)
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		void SetElmValue (CircuitElm elm, string valString)
		{
			var ct = elm as CurrentElm;
			if (ct != null) {
				// double.Parse uses the current culture and throws on malformed text.
				ct.ElementDataProvider.CurrentValue = double.Parse (valString);
				return;
			}

			var vt = elm as VoltageElm;
			if (vt != null) {
				// Zero frequency with a DC waveform turns the source into a constant of that
				// value.
				vt.ElementDataProvider.Frequency = 0;
				vt.ElementDataProvider.PeakValue = double.Parse (valString);
				vt.ElementDataProvider.WaveForm = ElementTypeConstants.DC;
			}
		}
	}
}
