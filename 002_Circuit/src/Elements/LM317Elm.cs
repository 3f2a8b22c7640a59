using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements {
    /// <summary>
    /// Adjustable regulator built from resistors and voltage sources in the solver.
    /// </summary>
    public class LM317Elm : ChipElm {
        public LM317Elm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f) {
        }

        public override int GetTypeId() => 420;

        public override string DescriptionText => "Voltage Regulator (LM317)";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/LM317";

        /// <summary>
        /// Regulation gain: the pass current, in amperes per volt of error, that the regulator
        /// sends from input to output to hold the output 1.25 V above the adjust pin.
        /// </summary>
        const double PassGain = 100;

        /// <summary>
        /// The reference the output holds above the adjust pin.
        /// </summary>
        const double Vref = 1.25;

        /// <summary>
        /// Three pins: input, adjust and output. None of them is a logic pin, so none is stamped
        /// as an input resistance or an output source.
        /// </summary>
        protected override void CreatePins() {
            createPins(3, 16, 0.0);
            pins[0].text = "in";
            pins[1].text = "adj";
            pins[2].text = "out";
            foreach (var p in pins)
                p.Bidirectional = true;
        }

        /// <summary>
        /// The pass element is a voltage-controlled current from input to output,
        /// PassGain·(V(adj) + 1.25 − V(out)): with any load the output settles 1.25 V above the
        /// adjust pin, and the current it delivers is taken from the input; there is no dropout.
        /// </summary>
        public override void stamp() {
            Simulation.StampVCCurrentSource(nodes[0], nodes[2], nodes[1], nodes[2], PassGain);
            Simulation.StampCurrentSource(nodes[0], nodes[2], PassGain * Vref);
        }

        public override void doStep() {
        }

        /// <summary>
        /// The current through the regulator, from input to output.
        /// </summary>
        public override double getCurrent() => PassGain * (volts[1] + Vref - volts[2]);

        protected override void draw(IGraphics g) {
            // The chip and its pins, as every chip draws them.
            base.draw(g);
        }

        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Shortcut", needsShortcut));

        public override void setEditValue(int n, EditInfo ei) {
            if (n == 0)
                needsShortcut = ei.checkbox.Checked;
        }
    }
}
