namespace Circuit.Elements
{
	/// <summary>
	/// A logic input: a one-post source at its high or its low voltage, flipped by a tap.
	/// </summary>
	public class DigitalElm : RailElm
	{
		bool _isHigh;
		double _highVoltage = 5, _lowVoltage;

		/// <summary>
		/// After the rail's values, reads whether it is high, then its high and low voltages.
		/// </summary>
		public DigitalElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st, WaveForm.DC)
		{
			if (st != null && st.hasMoreTokens())
			{
				_isHigh = st.nextInt() != 0;
				_highVoltage = st.nextDouble();
				_lowVoltage = st.nextDouble();
			}
		}

		public override int GetTypeId() => 'L';

		public override string dump() => base.dump() + " " + (_isHigh ? 1 : 0) + " " + dumpValue(_highVoltage) + " " + dumpValue(_lowVoltage);

		public bool IsHigh => _isHigh;

		public override double getVoltage() => _isHigh ? _highVoltage : _lowVoltage;

		/// <summary>
		/// High becomes low and low high; the circuit takes it at its next analysis.
		/// </summary>
		public void ToggleValue()
		{
			_isHigh = !_isHigh;
		}

		public override void getInfo(string[] arr)
		{
			arr[0] = "logic input";
			arr[1] = _isHigh ? "high" : "low";
			arr[2] = "V = " + getVoltageText(volts[0]);
		}
	}
}
