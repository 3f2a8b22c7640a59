/*
 * Simulation states; the members after Running take the numbers 3 to 6 in order.
 */
namespace Circuit2.Elements
{
	public enum SimulationMode
	{
		Stopped = 0,
		ElectricalOnly = 1,
		Running = 2,
		BodyAssembly,
		Kit,
		Assembled,
		Spice,
	}
}
