/*
 * Models an independent voltage source between nodes[0] and nodes[1], taking its waveform, its
 * value over time and its parsing from WaveformElm. stamp reserves one source row through
 * voltSource, and doStep writes getVoltage() into that row on each step unless the value can't
 * change. A dependent source gets its own layout in UpdatePoints and its own plus and minus marks
 * in DrawDependentInterior. getInfo chooses its lines by waveform.
 */
using CrossGraphics;

namespace Circuit.Elements  {
    public class VoltageElm : WaveformElm {
        public VoltageElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st) {
        }

        /// <summary>
        /// The type id is the character code of 'v', which is 118.
        /// </summary>
        public override int GetTypeId() => 'v';

        /// <summary>
        /// This one extra source row is the row that stamp and doStep address as voltSource.
        /// </summary>
        public override int TotalExtVoltageSources => 1;

        public override bool IsIndependentSource => true;

        private const int FLAG_COS = 2;
        /// <summary>
        /// These are the positions of the plus and minus marks of a dependent source. UpdatePoints
        /// sets them and DrawDependentInterior draws at them.
        /// </summary>
        private CircuitPoint _dependentPlusPoint;
        private CircuitPoint _dependentMinusPoint;
        public override string DescriptionText {
            get {
                return Strings.Localizer.Localize("Voltage Source");
            }
        }
        public override string WikipediaUrl {
            get {
                return "Voltage_source.html";
            }
        }
        public override string RmsUnits {
            get {
                return "V";
            }
        }

        public override void reset() {
            base.reset();
        }
        /// <summary>
        /// DC stamps a fixed source of its DC voltage. Other waveforms, dependent ones too, stamp
        /// a source with no value, which doStep fills in each step.
        /// </summary>
        public override void stamp() {
            if (waveform == WF_DC)
                Simulation.StampVoltageSource(nodes[0], nodes[1], voltSource, getVoltage());
            else
                Simulation.StampVoltageSource(nodes[0], nodes[1], voltSource);
        }
        public override void doStep() {
            // A plain DC value was already stamped as a constant. A DC source whose dependentType
            // is not DEP_NONE still goes on to refresh each step.
            if (waveform == WF_DC && dependentType == DEP_NONE)
                return;
            if (Circuit.SimTime == 0 || waveform == WF_AC) {
                Simulation.UpdateVoltageSource(nodes[0], nodes[1], voltSource, getVoltage());
            } else
                Simulation.UpdateVoltageSource(nodes[0], nodes[1], voltSource, getVoltage());
        }
        protected override int DCSize {
            get {
                // This is the arrow size of the dependent symbol, 33 here against 11 in
                // WaveformElm. The base UpdatePoints halves it with integer division, so it passes
                // 16 to calcArrow.
                return 27 + 6;
            }
        }
        
        public override void UpdatePoints() {
            if (dependentType != DEP_NONE) {
                if (waveform == WF_DEPENDENT) {
                    // The inner points sit 30 pixels on either side of the middle, and the sign
                    // flips when _flags is 0. For example, with dn 120 and no flags the fractions
                    // are 0.25 and 0.75.
                    double ds = -30;
                    if (_flags == 0)
                        ds = -ds;
                    interpPoint(ref point1, ref point2, out _innerPoint1, 0.5 - ds / dn);
                    interpPoint(ref point1, ref point2, out _innerPoint2, 0.5 + ds / dn);
                    // The plus mark goes 32 pixels back from point2 and the minus mark 20 pixels
                    // back, and both are shifted by 8 * dsign.
                    _dependentPlusPoint = interpolate(ref point1, ref point2, 1 - 32 / dn, 8 * dsign);
                    _dependentMinusPoint = interpolate(ref point1, ref point2, 1 - 20 / dn, 8 * dsign);
                } else
                    base.UpdatePoints();
            } else
                base.UpdatePoints();
        }
        
        /// <summary>
        /// This draws a plus, made of a horizontal stroke and a vertical stroke each 2 * dsign
        /// long, and a minus below it. Setting FLAG_SHOWNONE hides both.
        /// </summary>
        protected override void DrawDependentInterior(IGraphics g) {
            if ((_flags & FLAG_SHOWNONE) == 0) {
                g.DrawLine(_dependentPlusPoint.X, _dependentPlusPoint.Y, _dependentPlusPoint.X + 2 * dsign, _dependentPlusPoint.Y);
                g.DrawLine(_dependentPlusPoint.X + dsign, _dependentPlusPoint.Y - dsign, _dependentPlusPoint.X + dsign, _dependentPlusPoint.Y + dsign);
                g.DrawLine(_dependentMinusPoint.X, _dependentMinusPoint.Y, _dependentMinusPoint.X + 2 * dsign, _dependentMinusPoint.Y);
            }
        }
        protected override void DrawDC(IGraphics g) {
            // A plain DC source adds nothing beyond what drawWaveform already drew.
            if (waveform == WF_DC && dependentType == DEP_NONE)
                return;
            draw2Leads(g);
            if (waveform != WF_DEPENDENT)
                drawWaveform(g, ref _innerPoint1);
        }

        public override void getInfo(string[] arr) {
            // A dependent source uses the info lines of the base class only.
            if (waveform == WF_DEPENDENT && dependentType != DEP_NONE) {
                base.getInfo(arr);
                return;
            }
            if (waveform == WF_DC || waveform == WF_AC) {
                getBasicInfo(arr);
                if (waveform == WF_AC) {
                    // An AC source adds its frequency and its present value to arr[3] and arr[4],
                    // after the basic lines.
                    arr[3] = Strings.Localizer.Localize("frequency") + " = " + getUnitText(Frequency, Strings.Localizer.Localize("Hz"));
                    arr[4] = Strings.Localizer.Localize("voltage") + " = " + getVoltageText(getVoltage());
				} else
					// The source's own voltage; volts[0] is the voltage of its first post.
					arr[3] = Strings.Localizer.Localize("DC voltage") + " = " + getVoltageText(getVoltage());
			} else {
                base.getInfo(arr);
				// Square, triangle, sawtooth and pulse sources keep the base lines and add the
				// amplitude in arr[5].
				arr[5] = Strings.Localizer.Localize("Max voltage") + " = " + CircuitElm.getUnitText(maxValue, Strings.Localizer.Localize("V"));
			}
        }
    }
}
