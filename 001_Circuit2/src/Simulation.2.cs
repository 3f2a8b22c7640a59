namespace Circuit2
{
	public partial class Simulation
	{
		/// <summary>
		/// The voltage of each net, by net number.
		/// </summary>
		public double[] volts = new double[0];

		/// <summary>
		/// Simulated time so far, in seconds.
		/// </summary>
		public double RunTime => SimTime;

		public bool IsPlaying { get; set; }

		/// <summary>
		/// Stamps voltage source vs from ground to net n; the sign says which way it drives.
		/// </summary>
		public void Stamp(int n, int vs, int sign)
		{
			if (sign < 0)
			{
				StampVoltageSource(n, 0, vs);
			}
			else
			{
				StampVoltageSource(0, n, vs);
			}
		}
	}

	/// <summary>
	/// Settings shared by every simulation.
	/// </summary>
	public static class SimulationCore
	{
		/// <summary>
		/// When set, elements with two points are simulated as wires.
		/// </summary>
		public static bool simplify;
	}
}
