using System.Linq;

namespace Circuit.Elements {
	/// <summary>
	/// Only the label, the help page and the function differ here; the rest comes from OrGateElm.
	/// </summary>
	public class XorGateElm : OrGateElm {
		public XorGateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st) {
		}

		public override int GetTypeId() => 154;

		/// <summary>
		/// High when an odd number of inputs are high.
		/// </summary>
		protected override bool calcFunction(bool[] inputs) => inputs.Count(b => b) % 2 == 1;

		public override string DescriptionText {
			get {
				return Strings.Localizer.Localize("XOR Gate");
			}
		}
		public override string WikipediaUrl {
			get {
				return "Exclusive_or.html";
			}
		}
	}
}
