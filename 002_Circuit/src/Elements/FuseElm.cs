/*
 * Models a fuse as a resistor between its two posts that switches to a large off resistance once
 * the current passes the rating. On each step it checks the current the solver produced. Past the
 * rating, it sets FLAG_BROKEN. On a later step with nonzero current, it sets fused and asks for a
 * new analysis, after which stamp uses r_off. reset clears both fused and the flag. The four
 * values are saved after the base fields, in the order the constructor reads them.
 */
using System;
using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements {
    public class FuseElm : CircuitElm {
        protected const int FLAG_INVERT = 1;

        protected double currentRating;
        protected double resistance;
        protected double internalResistance;
        /// <summary>
        /// Resistance stamped once the fuse has blown. The default of 1e9 is close to an open
        /// circuit.
        /// </summary>
        protected double r_off;
        /// <summary>
        /// Becomes true when the fuse blows; only reset clears it.
        /// </summary>
        protected bool fused;

        /// <summary>
        /// Set when the current first exceeds the rating. The fuse blows on a following step that
        /// still has current flowing.
        /// </summary>
        const int FLAG_BROKEN = 2;

        /// <summary>
        /// Reads the current rating (the power past which the fuse trips), its resistance, the
        /// internal resistance (in hundredths) and the resistance once blown.
        /// </summary>
        public FuseElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f) {
            // Defaults for a new fuse: 1 A rating, 0.01 Ω, internal resistance 0.01, and 1e9 Ω
            // once blown.
            currentRating = 1;
            resistance = .01;
            internalResistance = .01;
            r_off = 1e9;
            // All four values are read as soon as any token remains, so a saved line carries
            // either all of them or none.
            if (st != null && st.hasMoreTokens()) {
                currentRating = st.nextDouble();
                resistance = st.nextDouble();
                internalResistance = st.nextDouble();
                r_off = st.nextDouble();
            }
        }

        public override int GetTypeId() => 0x5a;

        /// <summary>
        /// Same order as the constructor reads: rating, resistance, internal resistance, off
        /// resistance.
        /// </summary>
        public override string dump() => base.dump() + " " + dumpValue(currentRating) + " " + dumpValue(resistance) + " " + dumpValue(internalResistance) + " " + dumpValue(r_off);

        /// <summary>
        /// Whether the internal resistance is drawn as a zigzag.
        /// </summary>
        bool IsInternalResistanceVisible => internalResistance > 0;

        /// <summary>
        /// A blown fuse is an open circuit.
        /// </summary>
        bool isOpen() => fused;

        public override string DescriptionText => "Fuse";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Fuse_%28electrical%29";

        public override bool IsPolarityReversible => true;

        public override void UpdatePoints() {
            base.UpdatePoints();
            updateDotCount();
        }

        protected override void draw(IGraphics g) {
            double num;
            // A blown fuse is drawn in a translucent high-voltage colour. An intact one is
            // coloured by the voltage across it.
            if (fused) {
                drawThickLine(g, point1, point2);
                double f = CircuitRenderer.convertLevelToColorValue(-20.0, 20.0);
                var lightMagenta = CircuitRenderer.HighVoltageColor.alpha((int)f);
                g.SetColor(SelectColor(lightMagenta));
                num = r_off;
            } else {
                var power = CircuitRenderer.selectColor(g, volts[0] - volts[1], -320.0, 320.0, Color.Magenta, 0.0);
                drawThickLine(g, power, point1, point2);
                num = resistance;
            }
            if (IsInternalResistanceVisible)
                DrawFuse(g, CircuitElm.hs + 4, lead1, lead2, volts[0], volts[1]);
            drawPosts(g);
            draw_current(g);
        }

        protected void DrawFuse(IGraphics g, int hs, CircuitPoint p1, CircuitPoint p2, double v1, double v2) {
            var l = distance(p1, p2);
            // Leads less than one unit apart draw nothing.
            if (l < 1)
                return;
            var midPoint = Interpolate(0.5);
            if (Circuit.IsEuroResistor) {
                // draw resistor
                adjustLeadVoltage(0);
                // Never fewer than four sections, however short the lead.
                var n = (int)(l / hs);
                if (n < 4)
                    n = 4;
                var dpar = p2.Clone().rotate0(-90).multiply((double)hs / l);
                if (CircuitRenderer.DrawAsPoints)
                    g.DrawLine(p1, p2);
                g.SetColor(Color.White);
                g.FillPolygon(
                    p1.interpolate(midPoint, dpar.X), 
                    p1.interpolate(midPoint, -dpar.X),
                    p2.interpolate(midPoint, -dpar.X), 
                    p2.interpolate(midPoint, dpar.X));
                g.DrawLine(p1, p2);
                g.LineWidth = 1;
                g.FillPolygon(p1.Clone(), p2, dpar);
                return;
            }
            // draw zigzag
            adjustLeadVoltage(0);
            // Sets the zigzag's swing. Because of 0.5 − i%2, the points alternate between +0.8·hs
            // and −0.8·hs off the lead.
            const double FUSE_ARC_RATIO = 1.6;
            var zigzagStart = midPoint - 4.0 * hs / l;
            var zigzagEnd = midPoint + 4.0 * hs / l;
            var dpar2 = p2.Clone().rotate90().divide(l);
            if (CircuitRenderer.DrawAsPoints)
                g.DrawLine(p1, p2);
            g.DrawLine(p1, p1.interpolate(zigzagStart, 1));
            for (var i = 1; i <= 16; i++) {
                var midPoint2 = Interpolate(midPoint + (zigzagStart - midPoint) * (FUSE_ARC_RATIO * 8 - i) / (FUSE_ARC_RATIO * 8 - 1));
                p2 = p1.interpolate(zigzagStart, 1).add(dpar2.multiply(hs * FUSE_ARC_RATIO * (0.5 - (i % 2))));
                g.DrawLine(p1.interpolate(zigzagStart, 1), midPoint2);
                p1 = midPoint2;
            }
            g.DrawLine(p2, p1.interpolate(zigzagEnd, 1));
            g.DrawLine(p1.interpolate(zigzagEnd, 1), p2);
        }

        public override void calculateCurrent() {
            // For an intact fuse this is Ohm's law on the post voltages: 0.1 V across 0.01 Ω gives
            // 10 A. A blown fuse reports 0 A even though r_off is stamped.
            current = (fused) ? 0.0 : ((volts[0] - volts[1]) / resistance);
        }

        /// <summary>
        /// Clears both the blown state and the pending break, so the next stamp uses the normal
        /// resistance again.
        /// </summary>
        public override void reset() {
            curcount = 0.0;
            fused = false;
            _flags &= ~FLAG_BROKEN;
        }

        /// <summary>
        /// The choice between the two resistances is made only here, which is why blowing has to
        /// request a new analysis.
        /// </summary>
        public override void stamp() {
            if (fused)
                Simulation.StampResistor(nodes[0], nodes[1], r_off);
            else
                Simulation.StampResistor(nodes[0], nodes[1], resistance);
        }

        public override void doStep() {
            // Once blown, the fuse does nothing more on a step.
            if (isOpen())
                return;
            // Heat in the internal resistance, I²·R. It is added into power only when the rating
            // is exceeded.
            var num = (current * current * internalResistance);
            if (((_flags & FLAG_BROKEN) == FLAG_BROKEN ? 1 : 0) != 0 && current != 0.0) {
                fused = (true);
                // The open fuse is stamped at the next analysis.
                Circuit?.SetNeedsAnalysis();
            }
            else if (fused)
                current = 0.0;
            // The rating is a current.
            else if (Math.Abs(current) > currentRating) {
                // Example: 2 A with 0.5 V across and internal resistance 0.01 gives 1 + 0.04 =
                // 1.04.
                power = current * (volts[0] - volts[1]) + num;
                _flags |= FLAG_BROKEN;
                // Only current flowing from post 0 to post 1 counts toward the 10 A test here,
                // because current is not made absolute. The console message does not blow the fuse
                // any sooner.
                if (current > 10.0 || power > 10.0)
                    Console.WriteLine("fuse power surge!");
            }
        }

        public override void getInfo(string[] arr) {
            // When the type id is 0x5a, arr[0] is overwritten with the resistance. The id is
            // always 0x5a unless a subclass overrides GetTypeId.
            arr[0] = isOpen() ? "open" : "fuse";
            if (GetTypeId() == 0x5a) {
                arr[0] = "R'=" + getUnitText(resistance, CirSim.OhmString);
                arr[1] = "Rs=" + getUnitText(internalResistance, CirSim.OhmString);
                // The power shown uses resistance, not the internal resistance. Example: 2 A
                // through 0.01 Ω gives 0.04 W.
                arr[2] = "I2R=" + getPowerText(current * current * resistance);
                arr[3] = "I=" + getUnitText(current, "A");
                arr[4] = "Vd=" + getVoltageText(Math.Abs(volts[0] - volts[1]));
            }
        }

        /// <summary>
        /// The internal resistance is edited as a percentage, so 0.01 shows as 1.
        /// </summary>
        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Current rating", currentRating) { UnitText = "A" },
            new EditInfo("Resistance", resistance) { UnitText = CirSim.OhmString }, new EditInfo("Internal resistance", internalResistance * 100) { IsPercentage = true });

        /// <summary>
        /// Indexes follow EditInfos: 0 is the rating, 1 the resistance and 2 the internal
        /// resistance. r_off has no editor.
        /// </summary>
        public override void setEditValue(int n, EditInfo ei) {
            if (n == 0)
                currentRating = getUnitValue(ei.ValueText);
            if (n == 1)
                resistance = getUnitValue(ei.ValueText);
            if (n == 2)
                internalResistance = Math.Abs(ei.ValueText.Trim().ToDouble() / 100.0);
        }
    }
}
