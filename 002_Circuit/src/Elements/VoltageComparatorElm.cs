/*
 * Models a voltage comparator on top of the op-amp element; a new comparator, built with no
 * tokenizer, gets an output range of 0 to 5 V, and one loaded from saved text keeps what the base
 * constructor set.
 */
using CrossGraphics;

namespace Circuit.Elements  {
	public class VoltageComparatorElm : OpAmpElm {
        public VoltageComparatorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st) {
            if (st == null) {
                maxOut = 5;
                minOut = 0;
            }
        }

        public override int GetTypeId() => 429;

        public override string DescriptionText {
            get {
                return Strings.Localizer.Localize("Voltage Comparator");
            }
        }
        public override string WikipediaUrl {
            get {
                return "Comparator.html";
            }
        }
        public override void getInfo(string[] arr) {
            // The swing is maxOut minus minOut, so a new comparator reports 5 - 0 = 5 V.
            arr[0] = Strings.Localizer.Localize("op-amp") + " (" + Strings.Localizer.Localize("swing") + " = " + getVoltageText(maxOut - minOut, false) + ")";
		}
	}
}
