/*
 * Draws a meter face between two posts and shows one of four things: the voltage across the posts,
 * the current through them, the post voltages as coloured leads, or the value of a user
 * expression. Only the current measure affects the circuit, through one zero-volt source whose
 * solved current becomes current; the other measures connect nothing and report zero current.
 * UpdatePoints works out the leads, the outer lead points and the face box. draw then picks a
 * rendering from the measure and style. The expression is parsed when first drawn, and parsed
 * again from the edit dialog when the circuit's named-element version changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrossGraphics;

namespace Circuit.Elements {
    public class GaugeElm : CircuitElm {
        private enum Measure {
            DiffVoltage,
            Current,
            Voltage,
            Expression,
        }

        /// <summary>
        /// Saved as its integer value, so the enum order fixes the meaning of saved files.
        /// </summary>
        private Measure measure;
        private string _customExpressionText;
        private Expression _customExpression;
        /// <summary>
        /// Set once parsing has been tried, even if the result was null, so a failed parse is not
        /// retried on every frame.
        /// </summary>
        private bool _customExpressionParsed;
        /// <summary>
        /// NamedElementsVersion at the last parse done from the edit dialog. A mismatch makes
        /// setEditValue parse again.
        /// </summary>
        private int _customExpressionParseNamesVersion;

        /// <summary>
        /// One of the DISP_ values. Only the current and expression measures read it.
        /// </summary>
        private int style;
        /// <summary>
        /// Set from FLAG_VERTICAL in the constructor and after each edit.
        /// </summary>
        private bool horizontal;

        /// <summary>
        /// Leads pushed out past the face by 16/12 of the inner lead offset. Bars and coloured
        /// leads are drawn between these points.
        /// </summary>
        private CircuitPoint lead1o;
        private CircuitPoint lead2o;

        /// <summary>
        /// The face rectangle, 28 units square around the shifted centre. It is drawn as the
        /// outline and also places the labels.
        /// </summary>
        private System.Drawing.Rectangle goodBox;
        /// <summary>
        /// Fonts cached per power-brightness level. Every entry is the same 12-point font.
        /// </summary>
        private Dictionary<int, Font> boldFonts = new Dictionary<int, Font>();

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
            // The values after the flags are optional from the end: a line with only the measure
            // keeps style 0 and has no expression.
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

        /// <summary>
        /// A null expression is written as an empty string, so the number of tokens stays fixed.
        /// </summary>
        public override string dump() => base.dump() + " " + (int)measure + " " + style + " " + dumpText(_customExpressionText ?? "");

        /// <summary>
        /// An ammeter is a zero-volt source in series; the other measures draw no current.
        /// </summary>
        public override int TotalExtVoltageSources => measure == Measure.Current ? 1 : 0;

        /// <summary>
        /// Only the ammeter reports its two posts as connected.
        /// </summary>
        public override bool GetConnection(int n1, int n2) => measure == Measure.Current;

        /// <summary>
        /// For an ammeter, current is left as it was set. All other measures force it to 0.
        /// </summary>
        public override void calculateCurrent() {
            if (measure != Measure.Current)
                current = 0;
        }

        /// <summary>
        /// Parses the expression on first use, with the circuit's elements for #n.v and the like.
        /// </summary>
        private double tryEvaluateCustomExpression() {
            if (!_customExpressionParsed) {
                // Parse receives the circuit's elements copied into a list at this moment, or an
                // empty list when there is no circuit.
                _customExpression = Expression.Parse(_customExpressionText, System.Globalization.CultureInfo.InvariantCulture, Circuit?.Elements.ToList() ?? new List<CircuitElm>());
                _customExpressionParsed = true;
            }
            // Evaluated at the circuit's simulated time, or at time 0 without a circuit. Returns 0
            // when there is no parsed expression.
            return _customExpression?.Eval(Circuit?.SimTime ?? 0) ?? 0;
        }


        /// <summary>
        /// Where the value is written: right of the face when vertical, above it when horizontal.
        /// </summary>
        double labelX => IsVertical ? goodBox.Right + 2 : goodBox.X + goodBox.Width / 2.0;
        double labelY => IsVertical ? goodBox.Y + goodBox.Height / 2.0 : goodBox.Y;

        /// <summary>
        /// The value a bar or a coloured lead shows at full strength.
        /// </summary>
        double fullScale = 1;

        static readonly Color lightGray = new Color(192, 192, 192);

        /// <summary>
        /// Whether post n is the right one of a horizontal gauge or the bottom one of a vertical one.
        /// </summary>
        bool isRightOrBottomPost(int n)
        {
            // Either axis is enough. Example: post 0 at (10, 0) and post 1 at (0, 0) gives true
            // for post 0. A post further left but lower also counts.
            var p = n == 0 ? point1 : point2;
            var q = n == 0 ? point2 : point1;
            return p.X > q.X || p.Y > q.Y;
        }

        /// <summary>
        /// The half of a lead from a toward b: in c up to 45 %, then in the transition's colour.
        /// </summary>
        void drawHalf(IGraphics g, CircuitPoint a, CircuitPoint b, Color c, CircuitRenderer.Transition v)
        {
            // m is 45% of the way along, and the second piece stops at the midpoint. Calling this
            // from each end therefore covers the whole lead.
            var m = a + (b - a) * 0.45;
            g.SetColor(c);
            g.DrawLine(a, m);
            g.SetColor(v.color);
            g.DrawLine(m, a + (b - a) * 0.5);
        }

        /// <summary>
        /// The bar: lead1o to forward to lead2o in the forward colour, back by reverse in blue, each
        /// leg as bright as the level makes it.
        /// </summary>
        void drawBar(IGraphics g, CircuitPoint forward, CircuitPoint reverse, Color blue, float level)
        {
            // Each leg is split into two lines blended between light gray and the leg's colour,
            // with opposite weights 1−f and f (or 1−r and r).
            var f = CircuitRenderer.TransitionForwardBrightness(level);
            var r = CircuitRenderer.TransitionReverseBrightness(level);
            g.SetColor(CircuitRenderer.TransitionAlphaColor(lightGray, CircuitRenderer.ForwardColor, 1f - f));
            g.DrawLine(lead1o, forward);
            g.SetColor(CircuitRenderer.TransitionAlphaColor(lightGray, CircuitRenderer.ForwardColor, f));
            g.DrawLine(forward, lead2o);
            g.SetColor(CircuitRenderer.TransitionAlphaColor(lightGray, blue, 1f - r));
            g.DrawLine(lead2o, reverse);
            g.SetColor(CircuitRenderer.TransitionAlphaColor(lightGray, blue, r));
            g.DrawLine(reverse, lead1o);
        }

        public override string DescriptionText => "Ammeter/Voltmeter/Ohmmeter";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Multimeter";

        public override bool IsPolarityReversible => true;

        /// <summary>
        /// A zero-volt source between the posts lets the solver report the current through the
        /// meter; a voltmeter has none, as it would short what it measures.
        /// </summary>
        public override void stamp() {
            if (measure == Measure.Current)
                Simulation.StampVoltageSource(nodes[0], nodes[1], voltSource, 0);
        }

        /// <summary>
        /// True when FLAG_VERTICAL is clear. IsHorizontal is its exact negation.
        /// </summary>
        private bool IsVertical => (_flags & FLAG_VERTICAL) == 0;
        private bool IsHorizontal => (_flags & FLAG_VERTICAL) != 0;

        /// <summary>
        /// A full grid step when FLAG_VERTICAL is clear, half a step when it is set.
        /// </summary>
        private int LeadLen => (IsVertical ? Circuit.GridSize : Circuit.GridSize / 2);

        public override void UpdatePoints() {
            base.UpdatePoints();
            // Centre: the midpoint of the posts, rounded up to the grid on each axis. Example: x
            // at 0 and 40 with grid 16 gives ceil(1.25)·16 = 32.
            var p12 = new CircuitPoint((int)(Circuit.GridSize * Math.Ceiling((point1.X + point2.X) / 2.0 / Circuit.GridSize)), (int)(Circuit.GridSize * Math.Ceiling((point1.Y + point2.Y) / 2.0 / Circuit.GridSize)));
            // The posts are snapped after the centre is taken, so the centre comes from the
            // unsnapped posts.
            point1 = Circuit.snapGrid(point1);
            point2 = Circuit.snapGrid(point2);
            // flag is true when the horizontal flag and "posts on one row" disagree. When it is
            // false, num is 0 and both leads collapse onto the centre.
            var flag = IsHorizontal ^ point1.Y == point2.Y;
            var num = (flag ? LeadLen : 0);
            var num2 = (flag ? 0 : LeadLen);

            // Direction from the centre toward each post, with length num. A post lying on the
            // centre gives a zero length here and divides by zero.
            var n = (point1 - p12) * ((double)num / (point1 - p12).length());
            var n2 = (point2 - p12) * ((double)num / (point2 - p12).length());
            const int faceHalfSize = 12;
            // The outer points stretch n and n2 by 16/12 so they reach past the face.
            var n3 = n * ((faceHalfSize + 4.0) / faceHalfSize);
            var n4 = n2 * ((faceHalfSize + 4.0) / faceHalfSize);

            lead1 = p12 + n;
            lead2 = p12 + n2;

            lead1o = p12 + n3;
            lead2o = p12 + n4;
            // Computed from p12 before the Translate that follows, so it uses the unshifted
            // centre.
            var n5 = new CircuitPoint((p12 - new CircuitPoint(num2, num)) * ((faceHalfSize + 4.0) / faceHalfSize));

            // The face centre moves by (num2, num), off the line between the posts whenever num2
            // is nonzero.
            p12 = p12.Translate(new CircuitPoint(num2, num));
            updateDotCount();
            // The box covers the outer leads and the points p12 ± n5, then grows by 2 on every
            // side.
            setBbox(lead1o, lead2o, 0);
            adjustBbox(p12 - n5, p12 - n5);
            adjustBbox(p12 + n5, p12 + n5);
            adjustBbox(-2, -2, 2, 2);
            // Face box: 2·12 + 4 = 28 units on each side, centred on the shifted centre.
            goodBox = new System.Drawing.Rectangle((int)(p12.X - faceHalfSize - 2.0), (int)(p12.Y - faceHalfSize - 2.0), 2 * faceHalfSize + 4, 2 * faceHalfSize + 4);
        }

        protected override void draw(IGraphics g) {
            // power colours by the voltage across the posts. num is an alpha level that several
            // branches reuse and one branch reassigns.
            var power = CircuitRenderer.selectColor(g, volts[0] - volts[1], -320.0, 320.0, Color.Magenta, 0.0);
            var num = CircuitRenderer.convertLevelToColorValue(-20.0, 20.0);
            var lightMagenta = CircuitRenderer.HighVoltageColor.alpha((int)num);

            // Dot speed is current times currentMult. It is 0 for every measure except current,
            // because calculateCurrent zeroes the others.
            var f = (float)(current * CircuitRenderer.currentMult);
            drawThickLine(g, lead1o, lead2o);
            drawThickLine(g, lead1, lead2);
            g.StrokeColor = power;
            g.LineWidth = 2.0;
            drawDots(g, lead1, lead2, f);

            // This stroke colour is replaced by power two statements later, so the face outline
            // takes the voltage colour.
            g.StrokeColor = (SelectColor(lightMagenta));
            var rectangle = goodBox;
            g.StrokeColor = (power);
            g.DrawRect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
            setPowerColor(g, false);
            if (!boldFonts.TryGetValue(Circuit.powerBrightness, out var boldFont))
                boldFonts[Circuit.powerBrightness] = boldFont = new Font("System", 12);

            g.SetFont(boldFont);

            double reading;
            switch (measure) {
                case Measure.DiffVoltage:
                    // The voltage across the posts, unsigned, shown only while values are
                    // displayed.
                    if (Circuit.ShowValues) {
                        var voltageText = getUnitText(Math.Abs(volts[0] - volts[1]), "V");
                        g.DrawCenterText(voltageText, labelX, labelY);
                    }
                    break;
                case Measure.Current:
                    // The bar level is twice the current's magnitude, so 0.25 A gives level 0.5.
                    reading = Math.Abs(current);
                    if (style == DISP_BAR) {
                        // Chooses which outer lead the forward leg starts from, based on the
                        // orientation and the posts' vertical order.
                        var flag = IsVertical ^ point1.Y < point2.Y;
                        g.LineWidth = (1.0);
                        var barAlpha = CircuitRenderer.convertLevelToColorValue(-20.0, 40.0);
                        var lightBlue = CircuitRenderer.WrongWayColor.alpha((int)barAlpha);
                        // The offsets at the bar ends are built from num.
                        var n = new CircuitPoint(-num, num);
                        var n2 = IsVertical ? new CircuitPoint(-num * 0.5, num * 0.5) : new CircuitPoint(num * 0.5, num * 0.5);
                        CircuitPoint forward, reverse;
                        if (flag) {
                            forward = lead1o + n2;
                            reverse = lead2o + n;
                        } else {
                            forward = lead2o + n;
                            reverse = lead1o + n2;
                        }

                        drawBar(g, forward, reverse, lightBlue, (float)reading * 2f);
                    } else {
                        g.SetColor(power);
                        if (Circuit.ShowValues) {
                            var voltageText = getCurrentText(Math.Abs(current));
                            if (IsVertical)
                                g.DrawLeftText(voltageText, labelX, labelY);
                            else
                                g.DrawCenterText(voltageText, labelX, labelY - 8.0);
                        }
                    }
                    break;
                case Measure.Voltage: {
                    // When either post is negative, each outer lead is drawn from its end to the
                    // middle: one half in the negative colour and the other in the positive
                    // colour. Each half's alpha depends on whether its post is negative. The text
                    // then gets a minus sign if both posts are negative.
                    if (volts[0] < 0.0 || volts[1] < 0.0) {
                        CircuitPoint p3;
                        CircuitPoint p4;
                        var post0RightOrBottom = isRightOrBottomPost(0);
                        // p3 starts the negative half. It is lead1o when the horizontal flag and
                        // post 0's right-or-bottom position disagree, and lead2o otherwise.
                        if (IsHorizontal ^ post0RightOrBottom) {
                            p3 = lead1o;
                            p4 = lead2o;
                        } else {
                            p3 = lead2o;
                            p4 = lead1o;
                        }

                        var voltageDifference = Math.Abs(volts[0] - volts[1]);
                        var negativeAlpha = (volts[0] >= 0.0) ? CircuitRenderer.convertLevelToColorValue(-20.0, 16.0) : num;
                        var v = CircuitRenderer.TransitionColor(new Color(255, 255, 255, (int)num), new Color());
                        drawHalf(g, p3, p4,  CircuitRenderer.NegativeColor.alpha((int)negativeAlpha), v);

                        var positiveAlpha = (volts[1] >= 0.0) ? CircuitRenderer.convertLevelToColorValue(-20.0, 16.0) : num;
                        v = CircuitRenderer.TransitionColor(new Color(), new Color(255, 255, 255, (int)num));

                        drawHalf(g, p4, p3, CircuitRenderer.PositiveColor.alpha((int)positiveAlpha), v);

                        // This text is written whether or not ShowValues is on.
                        if (volts[0] < 0.0 && volts[1] < 0.0) {
                            var text = "-" + getVoltageText(voltageDifference);
                            if (IsVertical) {
                                g.DrawLeftText(text, labelX, labelY);
                                break;
                            }
                            g.DrawCenterText(text, labelX, labelY - 8.0);
                            break;
                        } else {
                            var voltageText = getVoltageText(voltageDifference);
                            if (IsVertical) {
                                g.DrawLeftText(voltageText, labelX, labelY);
                                break;
                            }
                            g.DrawCenterText(voltageText, labelX, labelY - 8.0);
                            break;
                        }
                    }

                    // Drawn from the higher post toward the lower one in three pieces: from p5 to
                    // 55%, back from 55% to 45%, then on to p6.
                    var p5 = (volts[0] > volts[1]) ? lead1o : lead2o;
                    var p6 = (volts[0] > volts[1]) ? lead2o : lead1o;
                    var p7 = p5 + (p6 - p5) * 0.55;
                    var p8 = p5 + (p6 - p5) * 0.45;
                    var num9 = CircuitRenderer.convertLevelToColorValue(-20.0, 40.0);
                    var v2 = CircuitRenderer.TransitionColor(CircuitRenderer.PositiveColor.alpha((int)num), CircuitRenderer.PositiveColor.alpha((int)num9));
                    g.SetColor(v2.color);
                    g.DrawLine(p5, p7);
                    // When neither post is above zero, the middle and last pieces use an empty
                    // colour instead of the positive colour.
                    var bothNonPositive = volts[0] <= 0.0 && volts[1] <= 0.0;
                    v2 = CircuitRenderer.TransitionColor(CircuitRenderer.PositiveColor.alpha((int)num9), bothNonPositive ? new Color() : CircuitRenderer.PositiveColor.alpha((int)num));
                    g.SetColor(v2.color);
                    g.DrawLine(p7, p8);
                    v2 = CircuitRenderer.TransitionColor(bothNonPositive ? new Color() : CircuitRenderer.PositiveColor.alpha((int)num), CircuitRenderer.PositiveColor.alpha((int)num));
                    g.SetColor(v2.color);
                    g.DrawLine(p8, p6);
                    g.SetColor(power);
                    if (Circuit.ShowValues) {
                        var voltageText = getVoltageText(Math.Abs(volts[0] - volts[1]));
                        if (IsVertical) {
                            g.DrawLeftText(voltageText, labelX, labelY);
                            break;
                        }

                        g.DrawCenterText(voltageText, labelX, labelY - 8.0);
                        break;
                    }
                    break;
                }
                case Measure.Expression:
                    switch (style) {
                        // The expression's value is written without a unit, even when ShowValues
                        // is off.
                        case DISP_VALUE: {
                            var value = tryEvaluateCustomExpression();
                            var valueText = getUnitText(value, "");
                            if (IsVertical)
                                g.DrawLeftText(valueText, labelX, labelY);
                            else
                                g.DrawCenterText(valueText, labelX, labelY - 8.0);
                            break;
                        }
                        case DISP_BAR: {
                            reading = tryEvaluateCustomExpression();
                            // Values under 1e-8 count as zero, so tiny noise cannot flip the bar's
                            // direction. A positive value reverses the starting lead.
                            reading = (Math.Abs(reading) < 1E-8) ? 0.0 : reading;
                            var fromLead2 = IsVertical ^ point1.Y < point2.Y;
                            if (reading > 0.0)
                                fromLead2 = !fromLead2;
                            g.LineWidth = 1.0;
                            var barAlpha = reading > 0.0 ? CircuitRenderer.convertLevelToColorValue(-20.0, 40.0) : CircuitRenderer.convertLevelToColorValue(-20.0, 20.0);
                            var lightBlue = CircuitRenderer.WrongWayColor.alpha((int)barAlpha);
                            var n = new CircuitPoint(-num, num);
                            var n2 = IsVertical ? new CircuitPoint(num * 0.3, -num * 0.3) : new CircuitPoint(-num * 0.3, -num * 0.3);
                            CircuitPoint forward2, reverse2;
                            if (fromLead2) {
                                forward2 = lead2o + n;
                                reverse2 = lead1o + n2;
                            } else {
                                forward2 = lead1o + n2;
                                reverse2 = lead2o + n;
                            }

                            // The level is |reading| / fullScale. fullScale is 1 and is not
                            // changed in this class, so 0.5 gives half strength.
                            drawBar(g, forward2, reverse2, lightBlue, (float)Math.Abs(reading / fullScale));
                            break;
                        }
                        case DISP_VOLTAGE: {
                            var expressionValue = tryEvaluateCustomExpression();
                            // Tests IsHorizontal where the bar case tests IsVertical, so the same
                            // value can start from the other lead here.
                            var fromLead2 = IsHorizontal ^ point1.Y < point2.Y;
                            if (expressionValue > 0.0)
                                fromLead2 = !fromLead2;
                            // Below 1e-4 counts as zero, and anything above fullScale is clamped.
                            // With fullScale 1, 3.2 becomes 1.
                            var magnitude = Math.Abs(expressionValue);
                            magnitude = (magnitude < 1E-4) ? 0.0 : magnitude;
                            magnitude = (magnitude < fullScale) ? magnitude : fullScale;
                            var p9 = fromLead2 ? lead2o : lead1o;
                            var p10 = fromLead2 ? lead1o : lead2o;
                            var p11 = p9 + (p10 - p9) * 0.55;
                            var p12 = p9 + (p10 - p9) * 0.45;
                            var v3 = CircuitRenderer.TransitionColor(new Color(255, 255, 255, (int)num), new Color());
                            g.SetColor(v3.color);
                            g.DrawLine(p9, p11);
                            // Below full scale the alpha level is 55·(m/fullScale − 0.5) + 5, so m
                            // 0.5 gives 5 and m 0 gives −22.5. At full scale num is kept as it
                            // was. A negative value then switches to level 40.
                            num = ((magnitude >= fullScale) ? num : CircuitRenderer.convertLevelToColorValue(-20.0, 55.0 * (magnitude / fullScale - 0.5) + 5.0));
                            num = ((expressionValue >= 0.0) ? num : CircuitRenderer.convertLevelToColorValue(-20.0, 40.0));
                            v3 = CircuitRenderer.TransitionColor(expressionValue > 0.0 ? CircuitRenderer.PositiveColor.alpha((int)num) : CircuitRenderer.NegativeColor.alpha((int)num), new Color(255, 255, 255, 32));
                            g.SetColor(v3.color);
                            g.DrawLine(p11, p12);
                            // Recomputed without the clamp and without the negative-value
                            // override. A value over fullScale keeps the previous alpha for the
                            // last piece.
                            magnitude = (Math.Abs(expressionValue) < 1E-4) ? 0.0 : Math.Abs(expressionValue);
                            num = ((magnitude >= fullScale) ? num : CircuitRenderer.convertLevelToColorValue(-20.0, 55.0 * (magnitude / fullScale - 0.5) + 5.0));
                            v3 = CircuitRenderer.TransitionColor((expressionValue > 0.0) ? CircuitRenderer.PositiveColor.alpha((int)num) : CircuitRenderer.NegativeColor.alpha((int)num), new Color(255, 255, 255, 32));
                            g.SetColor(v3.color);
                            g.DrawLine(p12, p10);
                            break;
                        }
                    }
                    break;
            }
        }

        public override void getInfo(string[] arr) {
            arr[0] = "A/V/Ω";
            // arr[0] starts as a fixed symbol line. The type id is 418 unless a subclass overrides
            // it, so normally only arr[1], the current, is added.
            if (GetTypeId() == 0) {
                arr[0] = "I = " + getBasicInfo(arr);
                arr[1] = "ΔV = " + getVoltageDText(Math.Abs(volts[0] - volts[1]));
                return;
            }
            arr[1] = "Y = " + getCurrentText(current);
        }

        /// <summary>
        /// Both are edited as plain numbers: the enum's order for the measure and the DISP_ values
        /// for the style.
        /// </summary>
        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Measure", (int)measure), new EditInfo("Style", style));

        public override void setEditValue(int n, EditInfo ei) {
            // Changing the style parses again if there was no parse yet or the named-element
            // version has moved. This uses the Parse overload that takes no element list. A
            // missing circuit counts as version 0.
            if (n == 1) {
                style = (int)ei.Value;
                if (!_customExpressionParsed
                    || _customExpressionParseNamesVersion != (Circuit?.NamedElementsVersion ?? 0)) {
                    _customExpression = null;
                    var expression = null as Expression;
                    Expression.Parse(_customExpressionText, ref expression);
                    _customExpression = expression;
                    _customExpressionParsed = true;
                    _customExpressionParseNamesVersion = Circuit?.NamedElementsVersion ?? 0;
                }
                horizontal = ((_flags & FLAG_VERTICAL) != 0);
                ei.NeedsNewDialog = true;
                return;
            }
            // Changing the measure keeps the old expression and style. Both edits ask for a new
            // dialog.
            if (n == 0) {
                measure = (Measure)ei.Value;
                horizontal = ((_flags & FLAG_VERTICAL) != 0);
                ei.NeedsNewDialog = true;
            }
        }
    }
}
