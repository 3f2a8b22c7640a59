/*
 * Describes one chip model for DigitalICElm: its pin count, which pins are outputs, its logic and
 * its voltage levels. The element calls SetupPins whenever SetIC runs, Execute on each step and
 * Reset when the element resets. Name has the "IC " form that SetIC looks up.
 */
namespace Circuit.Elements {
    public abstract class DigitalIC {
        /// <summary>
        /// A model sets this to make DigitalICElm ask the circuit for a new analysis on its next
        /// step.
        /// </summary>
        public bool NeedsAnalysis;

        public abstract string Description { get; }
        // "IC " and the part number of the class (IC4011 gives "IC 4011"), the form SetIC reads.
        public string Name => "IC " + GetType().Name.Substring(2);
        public virtual string DataSheet { get; }

        public abstract int NumPins { get; }

        public virtual void Reset() {
        }

        public abstract void SetupPins(ChipElm.Pin[] pins);

        public abstract void Execute(ChipElm.Pin[] pins);

        public abstract double HighOutputDifferentialVoltage { get; }

        public abstract double MinPowerDifferentialVoltage { get; }

        public abstract double MinTrueDifferentialVoltage { get; }

        public double GroundVoltage {
            get => _groundVoltage;
            private set => _groundVoltage = value;
        }

        public abstract double DefaultMaxInputVoltage { get; }

        public abstract bool WarnIfOverMaxInput { get; }

        protected double powerDifferentialVoltage;
        private double _groundVoltage;

        /// <summary>
        /// Writes the low four bits of val to pins a, b, c and d, least significant bit first.
        /// Example: val 6 (0110) sets a low, b high, c high and d low. For a negative val, % gives
        /// -1, so those bits come out false.
        /// </summary>
        protected static void Write4BitBinary(int val, int a, int b, int c, int d, ChipElm.Pin[] pins) {
            pins[a].State = (val % 2 == 1);
            val >>= 1;
            pins[b].State = (val % 2 == 1);
            val >>= 1;
            pins[c].State = (val % 2 == 1);
            val >>= 1;
            pins[d].State = (val % 2 == 1);
        }

        /// <summary>
        /// Same as Write4BitBinary but for three bits. Example: val 5 sets a high, b low and c
        /// high.
        /// </summary>
        protected static void Write3BitBinary(int val, int a, int b, int c, ChipElm.Pin[] pins) {
            pins[a].State = (val % 2 == 1);
            val >>= 1;
            pins[b].State = (val % 2 == 1);
            val >>= 1;
            pins[c].State = (val % 2 == 1);
        }
    }
}
