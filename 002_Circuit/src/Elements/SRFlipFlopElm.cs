using System;

namespace Circuit.Elements {
    /// <summary>
    /// Set/reset flip-flop; pins 0 and 1 are the complementary outputs.
    /// </summary>
    public class SRFlipFlopElm : ChipElm {
        public const int FLAG_RESET = 2;
        /// <summary>
        /// Falling-edge mode swaps the roles of pins 1 and 2.
        /// </summary>
        private const int FLAG_FALLING = 36864;

        public override string DescriptionText => "SR Flip Flop";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Flip-flop_%28electronics%29";

        public bool HasReset => (Flags & FLAG_RESET) != 0;
        private bool FallingEdge => (Flags & FLAG_FALLING) != 0;

        /// <summary>
        /// Pin count comes from the reset flag, so toggling it needs pins recreated.
        /// </summary>
        protected override void CreatePins() => createPins(HasReset ? 4 : 3, 0, 0);

        protected override void execute() {
            // Reset wins over every other input and forces Q low.
            if (HasReset && pins[3].State) {
                pins[0].State = (false);
                pins[1].State = (true);
                return;
            }
            var flag = pins[FallingEdge ? 1 : 2].State;
            // Both inputs active toggles the outputs.
            if (pins[FallingEdge ? 2 : 1].State && (flag ^ FallingEdge)) {
                pins[0].State = !pins[0].State;
                pins[1].State = !pins[1].State;
                return;
            }
            if (pins[FallingEdge ? 2 : 1].State) {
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
            // Edit index 1 is ignored; index 2 sets the edge mode.
            if (n == 0)
                Flags = ei.CheckBoxValue ? (Flags | FLAG_RESET) : (Flags & ~FLAG_RESET);
            if (n != 2)
                return;
            Flags = ei.CheckBoxValue ? (Flags | FLAG_FALLING) : (Flags & ~FLAG_FALLING);
        }
    }
}
