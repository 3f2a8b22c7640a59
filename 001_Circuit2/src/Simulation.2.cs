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
