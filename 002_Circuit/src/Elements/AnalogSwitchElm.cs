/*
 * A three-post switch whose resistance between posts 0 and 1 changes with the voltage on control
 * post 2. Each doStep compares the control voltage with 2.5 V and decides the open state; the
 * "Normally closed" flag inverts that rule. It then restamps a resistor of r_on or r_off, and
 * calculateCurrent later reads that resistance. Before the state is updated, doStep may raise
 * OutputChanged through the nested notifier, with output index 0 or 1, and it does so from the
 * previous step's state.
 */
using System;
using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements
{
    public class AnalogSwitchElm : CircuitElm
    {
        /// <summary>
        /// Set from the "Normally closed" checkbox. With this bit set, a high control opens the
        /// switch instead of closing it.
        /// </summary>
        protected const int FLAG_INVERT = 1;

        public override string DescriptionText =>
            Strings.Localize("AnalogSwitchElmText");

        public override bool IsPolarityReversible => false;

        /// <summary>
        /// The resistance stamped in the last doStep: r_on when closed, r_off when open.
        /// calculateCurrent divides by it.
        /// </summary>
        protected double resistance;
        protected double r_on, r_off;
        /// <summary>
        /// Recomputed in every doStep from the control voltage. Until then it holds the previous
        /// step's state, which the callbacks in doStep read.
        /// </summary>
        protected bool open;
        private CircuitPoint ps;
        private CircuitPoint _controlPoint;
        private CircuitPoint _controlPointInner;

        protected const int ContactRadius = 8;

        /// <summary>
        /// Reads the on and off resistances; posts 0 and 1 are the switch, post 2 the control,
        /// 16 across from the middle.
        /// </summary>
        public AnalogSwitchElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            // Defaults used when there are no dump values: 20 Ω closed and 1e10 Ω open, which is
            // effectively a break.
            r_on = 20;
            r_off = 1e10;
            if (st != null && st.hasMoreTokens())
            {
                // The two tokens are read in the same order that dump() writes them: on resistance
                // first, then off resistance.
                r_on = st.nextDouble();
                r_off = st.nextDouble();
            }
            pins = null;
            allocNodes();
        }

        public override int GetTypeId() => 159;

        public override string dump() => base.dump() + " " + dumpValue(r_on) + " " + dumpValue(r_off);

        public override int NPostCount => 3;

        /// <summary>
        /// Posts 0 and 1 come from the base class. The divisor is floored at 1, so a zero value
        /// cannot cause a division by zero.
        /// </summary>
        public override CircuitPoint Post(int i) => i == 2 ? interpPoint(point1, point2, .5, -16 / Math.Max(dn, 1)) : base.Post(i);

        /// <summary>
        /// Tells the host that an output of an element changed.
        /// </summary>
        public class OutputNotifier
        {
            public event Action<CircuitElm, int> OutputChanged;

            /// <summary>
            /// With no subscribers, the null-conditional invoke does nothing.
            /// </summary>
            public void OutputChangeCallback(CircuitElm elm, int output) => OutputChanged?.Invoke(elm, output);
        }

        /// <summary>
        /// Listeners attach to OutputChanged here. doStep raises it with output 0 or output 1.
        /// </summary>
        public readonly OutputNotifier _manager = new OutputNotifier();

        public override void UpdatePoints()
        {
            base.UpdatePoints();

            CircuitPointD cTop;
            interpPoint(lead1, lead2, out ps, 0.5, 16);
            int hs = 8;
            // The swap flag mirrors the control point across the element: the offset at point2's
            // end is -8 instead of +8.
            if ((_flags & FLAG_SWAP) != 0)
                interpPoint(point1, point2, out cTop, 1, -hs);
            else
                interpPoint(point1, point2, out cTop, 1, hs);

            // Rounded to whole coordinates. Both control points come from the same cTop.
            _controlPoint = new CircuitPoint((int) Math.Round(cTop.X), (int) Math.Round(cTop.Y));
            _controlPointInner = new CircuitPoint((int) Math.Round(cTop.X), (int) Math.Round(cTop.Y));
        }

        protected override void draw(IGraphics g)
        {
            double cur = 0;

            setBbox(point1, point2, 0);
            draw2Leads(g);
            adjustBbox(_controlPoint, _controlPointInner);
            // The open contact is drawn 8 units off the line and the closed contact lies on it; p3
            // takes this offset at lead2's end.
            int opoff = open ? 8 : 0; // Relative offset coordinate of the opening contact
            CircuitPoint p3;
            interpPoint(lead1, lead2, out p3, 1, -opoff);
            g.DrawLine(_controlPoint, _controlPointInner);
            // draw circle
            interpPoint(p3, _controlPoint, out var p4, .5);
            g.DrawCircleStandard(CirSim.selectColor, p4, 2);
            drawPosts(g);

            // draw switch always in on position for DC analysis
            g.DrawLine(lead1, lead2);
            updateDotCount(-cur, curcount);
            drawDots(g, lead1, lead2, curcount);
            drawDots(g, _controlPoint, _controlPointInner, curcount);
        }

        public override void calculateCurrent()
        {
            // Ohm's law on the two switch nodes, using the resistance chosen in the last doStep.
            current = (volts[0] - volts[1]) / resistance;
        }

        public override void stamp()
        {
            // Both switch nodes are marked nonlinear because their resistance can change from step
            // to step, so doStep may restamp them.
            Simulation.StampNonLinear(nodes[0]);
            Simulation.StampNonLinear(nodes[1]);
        }

        public override void doStep()
        {
            // The control counts as high above 2.5 V. For example, 3 V is high and exactly 2.5 V
            // is low.
            bool control = pins[2].Voltage > 2.5;
            // Not inverted: output 0 fires when the switch was open last step and post 0 is above
            // 2.5 V. Inverted: it fires when the control is high and post 0 is above 2.5 V.
            if (((_flags & FLAG_INVERT) != 0 ? open : control) && volts[0] > 2.5)
                _manager.OutputChangeCallback(this, 0);
            // Not inverted, output 1 fires when last step's state was open; inverted, it fires
            // when the control is high.
            if (((_flags & FLAG_INVERT) != 0 ? control : open))
                _manager.OutputChangeCallback(this, 1);
            // A high control closes the switch, or opens it when inverted.
            open = (_flags & FLAG_INVERT) != 0 ? control : !control;

            // For example, not inverted with a 5 V control: open = false, so 20 Ω is stamped by
            // default.
            resistance = open ? r_off : r_on;

            // The resistor is stamped again in every step, and both nodes' right-hand sides are
            // marked as changing.
            Simulation.StampResistor(nodes[0], nodes[1], resistance);
            Simulation.StampRightSide(nodes[1]);
            Simulation.StampRightSide(nodes[0]);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = open ? Strings.Localize("switchOpen") : Strings.Localize("switchClosed");
            arr[1] = Strings.Localize("vd") + " = " + getVoltageDText(getVoltageDiff());
        }

        /// <summary>
        /// The order of the fields gives the indexes that setEditValue switches on: 0 on
        /// resistance, 1 off resistance, 2 the inversion checkbox.
        /// </summary>
        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("On resistance", r_on) { UnitText = CirSim.OhmString },
            new EditInfo("Off resistance", r_off) { UnitText = CirSim.OhmString }, new EditInfo("Normally closed", (_flags & FLAG_INVERT) != 0));

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    r_on = ei.Value;
                    break;
                case 1:
                    r_off = ei.Value;
                    break;
                case 2:
                    // This replaces all _flags rather than toggling one bit, so the swap flag is
                    // cleared here too.
                    _flags = ei.checkbox.Checked ? FLAG_INVERT : 0;
                    // After the flag change the pins are dropped and the nodes are reallocated,
                    // then the width is set to 2.
                    pins = null;
                    allocNodes();
                    SizeWidth = 2;
                    break;
            }
        }
    }
}
