using System.Runtime.CompilerServices;

namespace Circuit {
/// <summary>
/// Entry point for loading netlist text into a circuit.
/// </summary>
public class SpiceReader
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Read(string text, CirSim circuit)
	{
	}
} // HS: SpiceReader

} // NS: Circuit
