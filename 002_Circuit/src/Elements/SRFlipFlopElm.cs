using System;
using System.Collections.Generic;

namespace Circuit.Elements {
    /// <summary>
    /// Set/reset flip-flop; pins 0 and 1 are the complementary outputs.
    /// </summary>
    public class SRFlipFlopElm : ChipElm {
        public const int FLAG_RESET = 2;
        /// <summary>
        /// Falling-edge mode swaps the roles of the set and reset pins, 2 and 3.
        /// </summary>
        private const int FLAG_FALLING = 36864;

        public SRFlipFlopElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f) {
        }

        public override int GetTypeId() => 421;

        public override string DescriptionText => "SR Flip Flop";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Flip-flop_%28electronics%29";

        public bool HasReset => (_flags & FLAG_RESET) != 0;
        private bool FallingEdge => (_flags & FLAG_FALLING) != 0;

        /// <summary>
        /// Pin count comes from the reset flag, so toggling it needs pins recreated. Pins 0 and 1
        /// are the outputs Q and Q̄, 2 and 3 the inputs S and R, 4 the reset when there is one.
        /// </summary>
        protected override void CreatePins() {
            createPins(HasReset ? 5 : 4, 0, 0);
            LabelPins(pins);
            if (HasReset)
                pins[4].text = "reset";
        }

        /// <summary>
        /// Names the outputs Q and Q̄ (pins 0 and 1) and the inputs S and R (2 and 3).
        /// </summary>
        internal static void LabelPins(Pin[] pins) {
            pins[0].text = "Q";
            pins[0].Output = true;
            pins[1].text = "Q\u0305";
            pins[1].Output = true;
            pins[2].text = "S";
            pins[3].text = "R";
        }

        protected override void execute() {
            // Reset wins over every other input and forces Q low.
            if (HasReset && pins[4].State) {
                pins[0].State = (false);
                pins[1].State = (true);
                return;
            }
            var flag = pins[FallingEdge ? 3 : 2].State;
            // Both inputs active toggles the outputs.
            if (pins[FallingEdge ? 2 : 3].State && (flag ^ FallingEdge)) {
                pins[0].State = !pins[0].State;
                pins[1].State = !pins[1].State;
                return;
            }
            if (pins[FallingEdge ? 2 : 3].State) {
                pins[0].State = (false);
                pins[1].State = (true);
                return;
            }
            // Set is active high like reset (the flip-flop with clear and preset is the one with
            // active-low inputs).
            if (flag != FallingEdge) {
                pins[0].State = (true);
                pins[1].State = (false);
            }
        }

        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Reset pin", HasReset), null, new EditInfo("Falling edge", FallingEdge));

        public override void setEditValue(int n, EditInfo ei) {
            // Edit index 1 is ignored; index 2 sets the edge mode.
            if (n == 0)
                _flags = ei.checkbox.Checked ? (_flags | FLAG_RESET) : (_flags & ~FLAG_RESET);
            if (n != 2)
                return;
            _flags = ei.checkbox.Checked ? (_flags | FLAG_FALLING) : (_flags & ~FLAG_FALLING);
        }
    }
}
