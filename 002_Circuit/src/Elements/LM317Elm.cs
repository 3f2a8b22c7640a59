using CrossGraphics;

namespace Circuit.Elements {
    /// <summary>
    /// Adjustable regulator built from resistors and voltage sources in the solver.
    /// </summary>
    public class LM317Elm : ChipElm {
        public override string DescriptionText => "Voltage Regulator (LM317)";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/LM317";

        protected override void CreatePins() {
            createPins(4, 16, 0.0);
            pins[0].Output = true;
            pins[1].Bidirectional = true; // before, this would stamp input resistance - not realistic in this case
            pins[2].Output = true;
            pins[3].Bidirectional = true;
        }

        public override void stamp() {
            // Vref branch stamps 0.05 ohm between pin 0 and internal node 1.
            sim.stampResistor(pins[0].nodes[0], lastnodes[1], 1.25 - 1.2);  // Vref
            sim.stampResistor(lastnodes[1], pins[1].nodes[0], 240.0);       // R1
            sim.stampResistor(pins[0].nodes[0], pins[1].nodes[0], 760.0);   // R2
            sim.stampVoltageSource(lastnodes[0], pins[2].nodes[0], pins[2].voltSource);
            sim.stampResistor(pins[1].nodes[0], lastnodes[2], 1e-8);        // Iadj
        }

        public override void doStep() {
            // With pin 3 high the output source is 0 V; otherwise it is the pin 1 to pin 0 drop
            // minus 3 V.
            sim.updateVoltageSource(lastnodes[0], lastnodes[3], pins[2].voltSource, pins[3].State ? 0.0 : volts[1] - volts[0] - 3.0);
            sim.updateVoltageSource(lastnodes[2], 0, pins[1].voltSource, 1e-8);
            sim.updateVoltageSource(lastnodes[1], 0, pins[0].voltSource, 1.2); // Vref
        }

        protected override void draw(IGraphics g) {
            drawChip2(g);
            draw_pins(g);
        }

        public override void setEditValue(int n, EditInfo ei) {
            if (n == 0)
                needsShortcut = ei.CheckBoxValue;
        }
    }
}
