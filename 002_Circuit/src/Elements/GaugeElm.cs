using System;
using System.Collections.Generic;
using System.Linq;
using CrossGraphics;

namespace Circuit.Elements {
    /// <summary>
    /// Meter drawn as a gauge; measure picks voltage, current or a custom expression and style
    /// picks how it is shown.
    /// </summary>
    public class GaugeElm : CircuitElm {
        private enum Measure {
            DiffVoltage,
            Current,
            Voltage,
            Expression,
        }

        private Measure measure;
        private string _customExpressionText;
        private Expression _customExpression;
        private bool _customExpressionParsed;

        private int style;
        private bool horizontal;

        private CircuitPoint lead1o;
        private CircuitPoint lead2o;

        private System.Drawing.Rectangle goodBox;

        /// <summary>
        /// Drawn across the element rather than along it.
        /// </summary>
        private const int FLAG_VERTICAL = 2;

        /// <summary>
        /// Ways of showing the measure: its value as text, a bar, or a voltage-coloured lead.
        /// </summary>
        private const int DISP_VALUE = 0;
        private const int DISP_BAR = 1;
        private const int DISP_VOLTAGE = 2;

        /// <summary>
        /// Dump values after the flags: the measure (0 voltage across, 1 current, 2 voltage at
        /// post 0, 3 an expression), the style, and the expression's text. A new gauge measures
        /// the voltage across it.
        /// </summary>
        public GaugeElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f) {
            if (st != null && st.hasMoreTokens()) {
                measure = (Measure)st.nextInt();
                if (st.hasMoreTokens())
                    style = st.nextInt();
                if (st.hasMoreTokens())
                    _customExpressionText = undumpText(st.nextToken());
            }
            horizontal = (_flags & FLAG_VERTICAL) != 0;
        }

        public override int GetTypeId() => 418;

        public override string dump() => base.dump() + " " + (int)measure + " " + style + " " + dumpText(_customExpressionText ?? "");

        /// <summary>
        /// An ammeter is a zero-volt source in series; the other measures draw no current.
        /// </summary>
        public override int TotalExtVoltageSources => measure == Measure.Current ? 1 : 0;

        public override bool GetConnection(int n1, int n2) => measure == Measure.Current;

        public override void calculateCurrent() {
            if (measure != Measure.Current)
                current = 0;
        }

        /// <summary>
        /// The value the gauge shows: the voltage across it, its current, post 0's voltage, or
        /// the expression's value at the present time (0 when it does not parse).
        /// </summary>
        public double Value {
            get {
                switch (measure) {
                    case Measure.Current: return current;
                    case Measure.Voltage: return volts[0];
                    case Measure.Expression: return tryEvaluateCustomExpression();
                    default: return volts[0] - volts[1];
                }
            }
        }

        /// <summary>
        /// Parses the expression on first use, with the circuit's elements for #n.v and the like.
        /// </summary>
        private double tryEvaluateCustomExpression() {
            if (!_customExpressionParsed) {
                _customExpression = Expression.Parse(_customExpressionText, System.Globalization.CultureInfo.InvariantCulture, Circuit?.Elements.ToList() ?? new List<CircuitElm>());
                _customExpressionParsed = true;
            }
            return _customExpression?.Eval(Circuit?.SimTime ?? 0) ?? 0;
        }

        public override string DescriptionText => "Ammeter/Voltmeter/Ohmmeter";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Multimeter";

        public override bool IsPolarityReversible => true;

        /// <summary>
        /// A zero-volt source between point1 and lead1 lets the solver report the current through
        /// the meter.
        /// </summary>
        public override void stamp() {
            if (measure == Measure.Current)
                Simulation.StampVoltageSource(nodes[0], nodes[1], voltSource, 0);
        }

        /// <summary>
        /// The vertical flag bit clear means vertical; set means horizontal.
        /// </summary>
        private bool IsVertical => (_flags & FLAG_VERTICAL) == 0;
        private bool IsHorizontal => (_flags & FLAG_VERTICAL) != 0;

        /// <summary>
        /// A 24-unit face in the middle of the element, its leads running to the posts.
        /// </summary>
        /// <remarks>
        /// The layout and the drawing that stood here called renderer members that take points
        /// for colours and colours for points; the gauge's look is the drawing issue's job.
        /// </remarks>
        public override void UpdatePoints() {
            base.UpdatePoints();
            calcLeads(24);
            lead1o = lead1;
            lead2o = lead2;
            var centre = interpPoint(point1, point2, 0.5);
            goodBox = new System.Drawing.Rectangle(centre.X - 14, centre.Y - 14, 28, 28);
        }

        protected override void draw(IGraphics g) {
            draw2Leads(g);
            g.DrawRect(goodBox.X, goodBox.Y, goodBox.Width, goodBox.Height);
            string text = measure == Measure.Current ? getCurrentText(Math.Abs(current))
                : measure == Measure.Expression ? getUnitText(Value, "")
                : getVoltageText(Math.Abs(Value));
            g.DrawString(text, goodBox.X, goodBox.Bottom + 4);
            drawPosts(g);
        }

        public override void getInfo(string[] arr) {
            arr[0] = "A/V/Ω";
            // One line for the measure; the expression shows its plain value.
            switch (measure) {
                case Measure.Current: arr[1] = "I = " + getCurrentText(current); break;
                case Measure.Voltage: arr[1] = "V = " + getVoltageText(volts[0]); break;
                case Measure.Expression: arr[1] = "Y = " + getUnitText(Value, ""); break;
                default: arr[1] = "ΔV = " + getVoltageDText(volts[0] - volts[1]); break;
            }
        }

        public override void setEditValue(int n, EditInfo ei) {
            if (n == 1) {
                style = (int)ei.Value;
                // Reparse the expression only when it has never been parsed or the global name set
                // has changed since.
                // The expression is parsed again on its next use.
                _customExpressionParsed = false;
                horizontal = ((_flags & FLAG_VERTICAL) != 0);
                ei.NeedsNewDialog = true;
                return;
            }
            if (n == 0) {
                measure = (Measure)ei.Value;
                horizontal = ((_flags & FLAG_VERTICAL) != 0);
                ei.NeedsNewDialog = true;
                // A change between ammeter and voltmeter changes the sources.
                Circuit?.SetNeedsAnalysis();
            }
        }
    }
}
