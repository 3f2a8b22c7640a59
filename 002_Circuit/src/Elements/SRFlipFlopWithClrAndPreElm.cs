using System;
using System.Collections.Generic;


namespace Circuit.Elements {
    /// <summary>
    /// Flip-flop with clear and preset; pin 4 clears, and pin 5 high holds the set state.
    /// </summary>
    public class SRFlipFlopWithClrAndPreElm : ChipElm {
        private const int FLAG_FALLING = 36864;

        public SRFlipFlopWithClrAndPreElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f) {
        }

        public override int GetTypeId() => 422;

        public override string DescriptionText => "SR Flip flop(with Clear and Preset)";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Flip-flop_%28electronics%29";

        private bool FallingEdge => (_flags & FLAG_FALLING) != 0;

        /// <summary>
        /// Pins 0 and 1 are the outputs Q and Q̄, 2 and 3 the inputs S and R, 4 clear and 5
        /// preset.
        /// </summary>
        protected override void CreatePins() {
            createPins(6, 0, 0);
            SRFlipFlopElm.LabelPins(pins);
            pins[4].text = "CLR";
            pins[5].text = "PRE";
        }

        /// <summary>
        /// Clear is checked first, so it beats preset and the data inputs. S and R are active low
        /// here, the reverse of the plain flip-flop, and active high in falling-edge mode.
        /// </summary>
        protected override void execute() {
            var flag = pins[FallingEdge ? 3 : 2].State;
            if (pins[4].State) {
                pins[0].State = (false);
                pins[1].State = (true);
                return;
            }
            if (pins[5].State) {
                pins[0].State = (true);
                pins[1].State = (false);
                return;
            }
            // Inputs here are active low, the reverse of the plain flip-flop.
            // Both inputs active (low) toggle the outputs.
            if (!pins[FallingEdge ? 2 : 3].State && (flag == FallingEdge)) {
                pins[0].State = !pins[0].State;
                pins[1].State = !pins[1].State;
                return;
            }
            if (!pins[FallingEdge ? 2 : 3].State) {
                pins[0].State = (false);
                pins[1].State = (true);
                return;
            }
            if (flag == FallingEdge) {
                pins[0].State = (true);
                pins[1].State = (false);
            }
        }

        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Falling edge", FallingEdge));

        public override void setEditValue(int n, EditInfo ei) {
            if (n != 0)
                return;
            _flags = ei.checkbox.Checked ? (_flags | FLAG_FALLING) : (_flags & ~FLAG_FALLING);
        }
    }
}
