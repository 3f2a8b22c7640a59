using CrossGraphics;
using System.Numerics;

namespace Circuit.Elements  {
	/// <summary>
	/// Base for sources driven by a waveform code. WF_DEPENDENT elements stamp nothing of their
	/// own.
	/// </summary>
	public abstract class WaveformElm : CircuitElm {
		protected int waveform;
		protected const int WF_DC = 0;
		protected const int WF_AC = 1;
		protected const int WF_SQUARE = 2;
        protected const int WF_TRIANGLE = 3;
        protected const int WF_SAWTOOTH = 4;
        protected const int WF_PULSE = 5;
        protected const int WF_DEPENDENT = 6;
		protected double frequency, maxValue, freqTimeZero, bias;
		protected double phaseShift;
		protected double dutyCycle;
		
        /// <summary>
        /// A dependent waveform counts as DC only when a dependent type is set.
        /// </summary>
        public bool IsDC { get { return waveform == WF_DC || (waveform == WF_DEPENDENT && dependentType != DEP_NONE); } }

        public double Frequency {
            get {
                return frequency;
            }
        }

        public override void reset() {
            freqTimeZero = 0;
            base.reset();
        }

        protected string _customExpressionText;
        bool _customExpressionParsed = false;
        Expression _customExpression;

        public override double MinSimBandwidth {
            get {
                // A DC source sets no bandwidth limit, so this returns the largest double.
                if (waveform == WF_DC) {
                    return double.MaxValue;
                }
                return base.MinSimBandwidth;
            }
        }

        protected abstract void DrawDC(IGraphics g);
		protected const int circleSize = 17;
        Polygon _dependentPolygon;

        protected virtual int DCSize {
            get {
                return 11;
            }
        }
        
        public override void UpdatePoints () {
            base.UpdatePoints();
            if (waveform == WF_DEPENDENT && dependentType != DEP_NONE) {
                _dependentPolygon = calcArrow(point1, point2, DCSize/2, DCSize/2);
            } else {
                // Inner points sit 32 units off the leads for spans over 150, else 16. Their side
                // flips when flags is zero.
                double ds = (dn > 150) ? 32 : 16;
                if (flags == 0) ds = -ds;
                interpPoint(ref lead1, ref lead2, out _innerPoint1, 0, ds);
                interpPoint(ref lead1, ref lead2, out _innerPoint2, 1, ds);
                setBbox (ref point1, ref point2, circleSize);
            }
        }
        
        protected virtual void DrawWaveformInterior(IGraphics g) {
            draw2Leads(g);
        }
        protected virtual void DrawDependentInterior(IGraphics g) {
            g.Fill(_dependentPolygon);
            g.DrawPolygon(_dependentPolygon.Points);
            draw2Leads(g);
        }

        public override void stamp() {
            if (waveform == WF_DEPENDENT) {
                return;
            }
            if (waveform == WF_DC)
                sim.stampVoltageSource(nodes[0], nodes[1], voltSource, volts[0]-volts[1]);
            else
                sim.stampVoltageSource(nodes[0], nodes[1], voltSource);
        }
        
		protected override void draw(IGraphics g) {

			// Any dependent type draws only the dependent interior and skips the circle and the
			// waveform.
			if (dependentType != DEP_NONE) {
                setVoltageColor(g, current);
                DrawDependentInterior(g);
                return;
            }
            CircuitPointD center;
            this.draw2Leads(g);
            setPowerColor(g, false);
			CircleCenterF(out center, circleSize);
            drawWaveform(g, ref center);
            if (phase) {
                if (maxValue < 0) {
                    draw2Leads(g);
                } else
                    draw2Leads(g, center);
            }
		}
        
		protected void drawWaveform(IGraphics g, ref CircuitPointD center) {
            if (waveform == WF_DC)
                DrawDC(g);
            else
                DrawWaveformInterior(g);
		}

        float[] _acLine;
		public double Rms {
            set {
                rms = value;
            }
        }

        public abstract string RmsUnits { get; }

        /// <summary>
        /// Edit slots are 0 frequency, 1 waveform, 2 max value, 3 bias, 4 phase shift, 5 duty cycle
        /// and 6 dependent expression. Each edit ends in reset(), which zeroes freqTimeZero.
        /// </summary>
        public override void setEditValue(int n, EditInfo ei) {
            if (n == 0) frequency = ei.Value;
            if (n == 1) waveform = ei.Choice;
            if (n == 2) maxValue = ei.Value;
            if (n == 3) bias = ei.Value;
            if (n == 4) phaseShift = ei.Value;
            if (n == 5) dutyCycle = ei.Value;
            if (n == 6)
            {
                // The localized word "Exponent" selects the exponent type and returns before
                // reset(). Any other text is stored as a custom expression and marked for
                // reparsing.
                if (ei.OriginalText == Strings.Localizer.Localize("Exponent")) {
                    dependentType = DEP_EXPONENT;
                    return;
                }
                dependentType = DEP_NONE;
                _customExpressionText = ei.OriginalText;
                _customExpressionParsed = false;
            }

            reset();
        }
	}
}
