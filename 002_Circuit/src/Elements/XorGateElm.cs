namespace Circuit.Elements {
	/// <summary>
	/// Only the label and help page differ here, and all behaviour comes from OrGateElm.
	/// </summary>
	public class XorGateElm : OrGateElm {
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
