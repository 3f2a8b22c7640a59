namespace Circuit2
{
	public partial class Simulation
	{
		/// <summary>
		/// What a path search looks for: a loop of inductors, of voltage sources, a short, or a
		/// loop of capacitors and voltage sources.
		/// </summary>
		private enum FindPathType
		{
			Induct = 1,
			Voltage,
			Short,
			CapV
		}
	}
}
