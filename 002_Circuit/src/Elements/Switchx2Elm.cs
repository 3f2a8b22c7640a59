/*
 * Gives a second switch type id its own copy of the two-pole switch. The fields are redeclared
 * privately here, so the layout, drawing, currents, sources and stamping of this class use its own
 * values and not those held by Switch2x2Elm. The posts and the source count come from the base.
 * The first info line omits the "2x2" wording.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements {
    public class Switchx2Elm : Switch2x2Elm {
        /// <summary>
        /// These private fields are separate from the base class's fields of the same names.
        /// </summary>
        private CircuitPoint[] swpoints;        // switch end points
        private CircuitPoint[] swleads;         // switch lead ends
        private CircuitPoint[] swposts;         // arrow point ends
        private CircuitPoint[] swpoles;         // switch pole points
        private CircuitPoint[] cpoints;         // common points

        /// <summary>
        /// Source indexes and pole currents used by this class's overrides.
        /// </summary>
        private int vs0, vs1;
        private double current0, current1;
        private double curcount0, curcount1;

        public Switchx2Elm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st) {
        }

        public override int GetTypeId() => 427;

        /// <summary>
        /// The first info line: the switch and where it stands.
        /// </summary>
        static string FuncionText(int position, bool closed) => "Switch position = " + (position + 1) + " - " + (closed ? "on" : "off");

        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Switch#Switch_contact_terminology_and_circuit";
        public override bool IsPolarityReversible => true;

        public override void UpdatePoints() {
            // Other position counts leave the arrays as they were, null until a four-position
            // layout exists.
            if (posCount != 4)
                return;
            // Example: grid 16 and lead1 48 units right of lead2 gives 3 steps, doubled, so cpos
            // is 96 units right of lead2.
            cpos = lead1.subtract(lead2).divide(Circuit.GridSize).round().multiply(Circuit.GridSize * 2).add(lead2);

            point1 = Circuit.snapGrid(point1);
            point2 = Circuit.snapGrid(lead1.subtract(cpos).divide(2).round().multiply(2).add(cpos));

            double n4 = point1.subtract(cpos).length(),
                n3 = point2 != point1 ? point2.subtract(cpos).length() : n4;
            // With an even grid size this is always even already. An odd grid makes it odd, and a
            // second step is taken off.
            double dn = 2 * Math.Floor(Math.Min(n3, n4) / 2) - Circuit.GridSize;
            if (dn % 2 != 0)
                dn -= Circuit.GridSize;
            var dp = point1.subtract(cpos).subtract(point2.subtract(cpos)).divide(Circuit.GridSize).round().multiply(Circuit.GridSize);
            dp = dp.add(dp);
            var dsp = point1.subtract(cpos).rotate90().setLength(Circuit.GridSize);
            if (dp.dot(cpos.subtract(point2).rotate0(180)) > 0)
                dsp = dsp.negate();
            // Position 1 gives v = −2/3, which puts the pole centres 2.33·dn and 3.67·dn from
            // cpos.
            var v = -(1.0 - 1 / 3.0) * Math.Clamp(position, .1, 1.0);

            var dispPole = cpos.subtract(point1).setLength(dn * (3.0 + v)).add(cpos);
            var dispPole2 = cpos.subtract(point2).setLength(dn * (3.0 - v)).add(cpos);

            // swposts and swleads both hold the points dn from each end toward cpos.
            swposts = new[] 
                {cpos.subtract(point1).setLength(dn).add(point1),
                cpos.subtract(point2).setLength(dn).add(point2)};

            swpoles = new[] {
                circleIntersection(dispPole, dn, point1, dn).add(dsp),
                circleIntersection(dispPole2, dn, point2, dn).add(dsp) };

            swpoints = new[] {
                new CircuitPoint(circleIntersection(dispPole, dn, cpos, dn)).add(dsp.divide(3)),
                new CircuitPoint(circleIntersection(dispPole2, dn, cpos, dn)).add(dsp.divide(3)) };

            swleads = new[] {
                new CircuitPoint(cpos.subtract(point1).setLength(dn)).add(point1),
                new CircuitPoint(cpos.subtract(point2).setLength(dn)).add(point2) };

            SetPoints();
        }

        protected override void draw(IGraphics g) {
            // The layout is made for four positions only; otherwise the two closed contacts are
            // drawn as lines between their posts.
            if (swleads == null) {
                g.DrawLine(Post(2), Post(4));
                g.DrawLine(Post(3), Post(5));
                drawPosts(g);
                return;
            }
            // 0 for both poles while openhs is set, because the voltage term subtracts a post from
            // itself.
            double v0 = (volts[openhs ? 2 : 0] - volts[2]) * current0,
                v1 = (volts[openhs ? 3 : 1] - volts[3]) * current1;
            drawThickLine(g, point1, posCount <= 3 ? lead1 : swleads[0]);
            drawThickLine(g, posCount <= 3 ? lead2 : swleads[1], point2);
            drawThickLine(g, swleads[0], swpoles[0]);
            drawThickLine(g, swleads[1], swpoles[1]);
            var power = CircuitRenderer.selectColor(g, v0, -6.4E-07, 6.4E-07, Color.Magenta);
            var power2 = CircuitRenderer.selectColor(g, v1, -6.4E-07, 6.4E-07, Color.White);

            g.LineWidth = 1;
            g.StrokeColor = (power);

            drawDots(g, point1, posCount <= 3 ? lead1 : swleads[0], curcount0);
            drawDots(g, posCount <= 3 ? lead2 : swleads[1], point2, curcount0);

            g.StrokeColor = (power2);
            drawDots(g, swpoles[0], swleads[0], curcount1);
            drawDots(g, swpoles[1], swleads[1], curcount1);

            setBbox(point1, point2, 0);
            if (swpoints.Length > 0)
                expandBbox(swpoints);

            drawThickLine(g, swposts[0], swleads[0]);
            drawThickLine(g, swposts[1], swleads[1]);
            // Example: multiThrow off and position 1. The first test is true, so power is set; the
            // second test is false, so both contacts keep power's colour.
            if (position == 1 != multiThrow)
                g.StrokeColor = (power);
            drawThickLine(g, swpoints[0], swposts[0]);
            if (position == 1 == multiThrow)
                g.StrokeColor = (power2);
            drawThickLine(g, swpoints[1], swposts[1]);

            if (!closed) {
                var swp = position == 1 != multiThrow ? swpoints[0] : swpoints[1];
                drawThickLine(g, swpoles[position == 1 != multiThrow ? 0 : 1], swp);
            }

            drawPost(g, point1);
            drawPost(g, posCount <= 3 ? lead1 : swleads[0]);
            drawPost(g, point2);
            drawPost(g, posCount <= 3 ? lead2 : swleads[1]);
        }

        /// <summary>
        /// Example: open, multiThrow on, position 0. current0 is 0 and current1 is (V1 −
        /// V3)/resistance.
        /// </summary>
        public override void calculateCurrent() {
            // Pole 0 conducts when closed or when position 1 matches multiThrow; pole 1 when
            // position 0 does. Open poles carry nothing.
            if (!closed && !multiThrow) {
                current0 = current1 = 0;
                return;
            }
            current0 = closed || position == 1 == multiThrow
                ? (volts[openhs ? 2 : 0] - volts[2]) / resistance
                : 0;
            current1 = closed || position == 0 == multiThrow
                ? (volts[openhs ? 3 : 1] - volts[3]) / resistance
                : 0;
        }

        public override void setVoltageSource(int n, int v) {
            // n 0 is stored in vs0, and any other n in vs1.
            if (n == 0)
                vs0 = v;
            else
                vs1 = v;
        }

        public override void setCurrent(int v, double c) {
            // Matched against vs0 only; any other index goes to current1.
            if (vs0 == v)
                current0 = c;
            else
                current1 = c;
        }

        public override void stamp() {
            // Momentary switches are non-linear instead of a fixed source.
            // The poles are closed sources only at position 0 and 1 GΩ otherwise.
            if (IsMomentary)
                Simulation.StampNonLinear(nodes[2]);
            else if (closed)
                Simulation.StampVoltageSource(nodes[2], nodes[4], vs0);
            else
                Simulation.StampResistor(nodes[2], nodes[4], 1e9);
            // Same test as for the first pole, so both poles change state together.
            if (IsMomentary)
                Simulation.StampNonLinear(nodes[3]);
            else if (closed)
                Simulation.StampVoltageSource(nodes[3], nodes[5], vs1);
            else
                Simulation.StampResistor(nodes[3], nodes[5], 1e9);
        }

        public override void getInfo(string[] arr) {
            // Momentary switches show their default state. Otherwise position 0 closed reads
            // "Switch position = 1 - on".
            if (IsMomentary)
                arr[0] = "SPST Momentary Switch (default " + (defaultClosed ? "closed)" : "open)");
            else
                arr[0] = FuncionText(position, closed);
            arr[1] = "I1 = " + getCurrentDText(current0);
            arr[2] = "I2 = " + getCurrentDText(current1);
            arr[3] = "V1 = " + getVoltageText(volts[0]);
            arr[4] = "V2 = " + getVoltageText(volts[1]);
            if (getDebugInfo)
                return;
            arr[5] = "range = " + getUnitText(resistance, CirSim.OhmString);
        }
    }
}
