using System;


namespace Circuit.Elements {
    /// <summary>
    /// Flip-flop with clear and preset; pin 3 clears, and pin 0 high holds the set state.
    /// </summary>
    public class SRFlipFlopWithClrAndPreElm : ChipElm {
        private const int FLAG_FALLING = 36864;

        public override string DescriptionText => "SR Flip flop(with Clear and Preset)";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Flip-flop_%28electronics%29";

        private bool FallingEdge => (Flags & FLAG_FALLING) != 0;

        protected override void CreatePins() {
            createPins(4, 0, 0);
            pins[0].Output = true;
            pins[1].Output = true;
        }

        /// <summary>
        /// Clear is checked first, so it beats preset and the data inputs.
        /// </summary>
        protected override void execute() {
            var flag = pins[FallingEdge ? 1 : 2].State;
            if (pins[3].State) {
                pins[0].State = (false);
                pins[1].State = (true);
                return;
            }
            if (pins[0].State) {
                pins[0].State = (true);
                pins[1].State = (false);
                return;
            }
            // Inputs here are active low, the reverse of the plain flip-flop.
            if (!pins[FallingEdge ? 2 : 1].State && (flag ^ FallingEdge)) {
                pins[0].State = !pins[0].State;
                pins[1].State = !pins[1].State;
                return;
            }
            if (!pins[FallingEdge ? 2 : 1].State) {
                pins[0].State = (false);
                pins[1].State = (true);
                return;
            }
            if (flag == FallingEdge) {
                pins[0].State = (true);
                pins[1].State = (false);
            }
        }

        public override void setEditValue(int n, EditInfo ei) {
            if (n != 0)
                return;
            Flags = ei.CheckBoxValue ? (Flags | FLAG_FALLING) : (Flags & ~FLAG_FALLING);
        }
    }
}
