namespace Circuit2
{
	/// <summary>
	/// What a board's controller stamps and reports beyond the simulator's own stamps.
	/// </summary>
	public partial class Simulation
	{
		/// <summary>
		/// A wire between two nets: a conductance of a gigasiemens.
		/// </summary>
		public void stampWire(int n1, int n2) => StampConductance(n1, n2, 1e9);

		/// <summary>
		/// The net's right side changes every step, as at a voltage source's common end.
		/// </summary>
		public void StampVoltageSourceCommon(int n) => StampRightSide(n);

		public void RaiseSimZeroVoltages() => ReportError("A board's supply is at 0 V.");

		public void RaiseSimOverVoltage() => ReportError("A board's supply is above 5.5 V.");

		public void RaiseSimFry() => ReportError("A board burnt: its supply was driven backwards.");

		public void RaiseDisplayException(string message) => ReportError(message);
	}
}
