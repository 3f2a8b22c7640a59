using System.Linq;
using Circuit;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
	public class SpiceTests
	{
		[Fact]
		public void DividerNetlistSimulatesToTwoThirdsAndTakesNewValues ()
		{
			var sim = new CirSim (new NoCircuitRepo ());
			new SpiceReader ().Read ("divider\n* 10 V over 1k and 2k\nV1 in 0 DC 10\nR1 in out 1k\n+\nR2 out 0 2k\nL1 out 0 1m\n.end\nR3 in 0 1\n", sim);
			var r2 = sim.Elements.OfType<ResistorElm> ().Last ();
			sim.Update ();
			Assert.Equal (2, sim.Elements.OfType<ResistorElm> ().Count ());
			Assert.Equal (20.0 / 3, r2.getVoltageDiff (), 6);

			// An LTspice netlist gives its values to the parts of the same name.
			sim.Elements.OfType<VoltageElm> ().Single ().Name = "V1";
			new LTSpiceReader ().Read ("* from LTspice\nV1 N001 0 5\nR9 N001 0 1k\n", sim);
			sim.Update ();
			Assert.Equal (10.0 / 3, r2.getVoltageDiff (), 6);
			// Its values may carry SPICE scale letters.
			new LTSpiceReader ().Read ("V1 N001 0 500m\n", sim);
			sim.Update ();
			Assert.Equal (1.0 / 3, r2.getVoltageDiff (), 6);
		}
	}
}
