using Circuit2.Utilities;
using CircuitTouchLib;
using SceneKit;
using System.Runtime.CompilerServices;

namespace Circuit2.Elements.Switches {
	public abstract class SpdtSwitch : Switch {
		public override int NumPositions { get; } = 2;

		public SpdtSwitch() {
			// The common contact and the two it throws between.
			con1 = Contact("1");
			con2 = Contact("2");
			con3 = Contact("3");
			// The contacts stand a quarter of the length apart along the switch.
			con1.Dx = -Frame.Width / 4;
			con3.Dx = Frame.Width / 4;
			SetPorts(new[] { con1, con2, con3 });
		}

		/// <summary>
		/// The resistance of a closed contact, in ohms.
		/// </summary>
		const double resistanceComplement = 0.05;

		/// <summary>
		/// The inner node the open contact leads to.
		/// </summary>
		public override int InternalNodeCount => 1;

		public override int VoltageSourceCount { get; } = 1;
		/// <summary>
		/// Stamps one voltage source between nets 0 and 1, then cross-wires two resistors whose
		/// values swap with IsOpen.
		/// </summary>
		public override void Stamp(Simulation simulation, int[] nets, int[] volts) {
			simulation.StampVoltageSource(nets[0], nets[1], volts[0]);
			// r0 is the largest resistance the simulation allows, from its minimum branch
			// conductance.
			double r0 = 1 / simulation.MinimumBranchConductance, rc = resistanceComplement;
			if (IsOpen) {
				simulation.StampResistor(nets[0], nets[2], r0);
				simulation.StampResistor(nets[1], nets[3], rc);
			}
			else {
				simulation.StampResistor(nets[0], nets[2], rc);
				simulation.StampResistor(nets[1], nets[3], r0);
			}
		}

		public void Toggle() {
			IsOpen = !IsOpen;
		}
	}
}
