/*
 * Serves as the shared base for sources whose value follows simulation time: DC, sine, square,
 * triangle, sawtooth, pulse, or a formula. The constructor reads its tokens in the same order that
 * dump writes them. getVoltage turns SimTime into a value, and UpdatePoints, draw and drawWaveform
 * lay out either a circle symbol or, for a dependent source, an arrow. The edit fields follow the
 * order of n in setEditValue, and an edit other than picking Exponent ends with reset.
 */
using CrossGraphics;
using System;
using System.Linq;
using System.Numerics;
using System.Collections.Generic;

namespace Circuit.Elements  {
	public abstract class WaveformElm : CircuitElm {
		/// <summary>
		/// This holds one of the WF_ codes. It also serves as the selected index of the Waveform
		/// choice in EditInfos, so the codes must stay in the same order as that choice.
		/// </summary>
		protected int waveform;
		protected const int WF_DC = 0;
		protected const int WF_AC = 1;
		protected const int WF_SQUARE = 2;
        protected const int WF_TRIANGLE = 3;
        protected const int WF_SAWTOOTH = 4;
        protected const int WF_PULSE = 5;
        protected const int WF_DEPENDENT = 6;
		/// <summary>
		/// freqTimeZero is the time origin that getVoltage measures phase from, and reset sets it
		/// back to 0.
		/// </summary>
		protected double frequency, maxValue, freqTimeZero, bias;
		protected double dutyCycle;
		protected double rms;

        /// <summary>
        /// A dependent source takes its value from another part of the circuit: an exponent or a
        /// formula.
        /// </summary>
        protected const int DEP_NONE = 0;
        protected const int DEP_EXPONENT = 1;
        protected const int DEP_CUSTOM = 2;
        /// <summary>
        /// Apart from the saved value, only setEditValue changes this. The localized Exponent word
        /// sets DEP_EXPONENT, and any other text sets DEP_NONE.
        /// </summary>
        protected int dependentType = DEP_NONE;

        /// <summary>
        /// This is bit 3 of _flags. When it is set, a dependent voltage source hides its plus and
        /// minus marks.
        /// </summary>
        protected const int FLAG_SHOWNONE = 1 << 3;

        /// <summary>
        /// Whether the source shows its phase.
        /// </summary>
        protected bool phase;

        /// <summary>
        /// These are the ends of the inner segment set by UpdatePoints. VoltageElm.DrawDC draws the
        /// waveform centred on _innerPoint1.
        /// </summary>
        protected CircuitPointD _innerPoint1, _innerPoint2;

		/// <summary>
		/// Reads the waveform, frequency, amplitude, bias, phase shift and duty cycle, then the
		/// dependent type and formula where given; a new source is 5 V DC.
		/// </summary>
		protected WaveformElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f) {
			maxValue = 5;
			frequency = 40;
			dutyCycle = .5;
			// The second check lets older text that has no dependent fields still load, with
			// DEP_NONE and no formula.
			if (st != null && st.hasMoreTokens()) {
				waveform = st.nextInt();
				frequency = st.nextDouble();
				maxValue = st.nextDouble();
				bias = st.nextDouble();
				phaseShift = st.nextDouble();
				dutyCycle = st.nextDouble();
				if (st.hasMoreTokens()) {
					dependentType = st.nextInt();
					// The formula is kept as text here, and getVoltage parses it the first time it
					// is needed.
					_customExpressionText = undumpText(st.nextToken());
				}
			}
		}

		/// <summary>
		/// The source's settings, for an importer to write.
		/// </summary>
		public SourceSettings ElementDataProvider => new SourceSettings(this);

		public class SourceSettings
		{
			/// <summary>
			/// The setters write straight into the source's fields. They call no reset and no
			/// re-stamp.
			/// </summary>
			readonly WaveformElm _source;

			public SourceSettings(WaveformElm source)
			{
				_source = source;
			}

			/// <summary>
			/// A current source's current: its peak value.
			/// </summary>
			public double CurrentValue { set => _source.maxValue = value; }
			public double PeakValue { set => _source.maxValue = value; }
			public double Frequency { set => _source.frequency = value; }
			public int WaveForm { set => _source.waveform = value; }
		}

		/// <summary>
		/// The fields are written in the order the constructor reads them, with the dependent type
		/// and formula last.
		/// </summary>
		public override string dump() => base.dump() + " " + waveform + " " + dumpValue(frequency) + " " + dumpValue(maxValue) + " " + dumpValue(bias) + " " + dumpValue(phaseShift) + " " + dumpValue(dutyCycle) + " " + dependentType + " " + dumpText(_customExpressionText);
		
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
                // A DC source sets no bandwidth limit, so it reports double.MaxValue. Every other
                // waveform defers to the base class.
                if (waveform == WF_DC) {
                    return double.MaxValue;
                }
                return base.MinSimBandwidth;
            }
        }

        public override bool IsIndependentSource => true;

        /// <summary>
        /// The source's value now: the bias plus the waveform of amplitude maxValue, or what the
        /// formula of a dependent source gives.
        /// </summary>
        public virtual double getVoltage() {
            // When there is no circuit, the time is taken as 0.
            double t = Circuit?.SimTime ?? 0;
            // w is the phase in radians. For example, 40 Hz at t = 0.0125 s with no shift and
            // freqTimeZero 0 gives 2π × 0.5 = π.
            double w = 2 * Math.PI * (t - freqTimeZero) * frequency + phaseShift;
            switch (waveform) {
            case WF_DC: return maxValue + bias;
            case WF_AC: return Math.Sin(w) * maxValue + bias;
            // The square wave is +maxValue for the first dutyCycle fraction of each period and
            // -maxValue after it. With dutyCycle 0.5 and w = π, π is not greater than π, so it
            // returns bias + maxValue.
            case WF_SQUARE: return bias + ((w % (2 * Math.PI) > 2 * Math.PI * dutyCycle) ? -maxValue : maxValue);
            case WF_TRIANGLE: {
                double x = w % (2 * Math.PI);
                // The triangle factor rises from -1 to 1 over the first half period and falls back
                // over the second half. At x = π/2 the factor is 0, so the result is just bias.
                return bias + (x < Math.PI ? x * (2 / Math.PI) - 1 : 1 - (x - Math.PI) * (2 / Math.PI)) * maxValue;
            }
            // The sawtooth ramps from -maxValue to +maxValue across each period. At x = π it gives
            // bias + 0.
            case WF_SAWTOOTH: return bias + (w % (2 * Math.PI)) * (maxValue / Math.PI) - maxValue;
            // The pulse switches between bias and bias + maxValue, staying high for the first
            // dutyCycle fraction of each period.
            case WF_PULSE: return (w % (2 * Math.PI)) < 2 * Math.PI * dutyCycle ? maxValue + bias : bias;
            case WF_DEPENDENT:
                // The parse result is cached, including a null result, and a null result makes the
                // source return only bias. setEditValue clears the flag so that new text is parsed
                // again.
                if (!_customExpressionParsed) {
                    _customExpression = Expression.Parse(_customExpressionText, System.Globalization.CultureInfo.InvariantCulture, Circuit?.Elements.ToList());
                    _customExpressionParsed = true;
                }
                // The formula's value at t is scaled by maxValue and shifted by bias, like the
                // other waveforms.
                return _customExpression != null ? _customExpression.Eval(t) * maxValue + bias : bias;
            }
            // An unknown waveform code gives 0.
            return 0;
        }

        protected abstract void DrawDC(IGraphics g);
		/// <summary>
		/// This is the radius of the symbol's circle, so drawWaveform draws it 34 pixels across.
		/// </summary>
		protected const int circleSize = 17;
        Polygon _dependentPolygon;

        /// <summary>
        /// This is the arrow size for a dependent source. UpdatePoints passes half of it to
        /// calcArrow, which is 5 here.
        /// </summary>
        protected virtual int DCSize {
            get {
                return 11;
            }
        }
        
        public override void UpdatePoints () {
            base.UpdatePoints();
            // The leads stop at the source's circle.
            calcLeads(circleSize * 2);
            if (waveform == WF_DEPENDENT && dependentType != DEP_NONE) {
                // A dependent source gets an arrow along the whole element, and no inner points or
                // circle bounding box are set.
                _dependentPolygon = calcArrow(point1, point2, DCSize/2, DCSize/2);
            } else {
                // The inner points sit 32 pixels from the leads on a source longer than 150 and 16
                // pixels on a shorter one. _flags picks the side.
                double ds = (dn > 150) ? 32 : 16;
                if (_flags == 0) ds = -ds;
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
            // A dependent source stamps nothing here, and VoltageElm overrides this method with
            // its own.
            if (waveform == WF_DEPENDENT) {
                return;
            }
            if (waveform == WF_DC)
                Simulation.StampVoltageSource(nodes[0], nodes[1], voltSource, getVoltage());
            else
                Simulation.StampVoltageSource(nodes[0], nodes[1], voltSource);
        }
        
		protected override void draw(IGraphics g) {

			// A dependent source draws only its arrow and leads, coloured through setVoltageColor
			// with the current, and skips the circle.
			if (waveform == WF_DEPENDENT && dependentType != DEP_NONE) {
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
            // The source's circle, with a period of its sine inside when it is one.
            g.DrawOval(center.X - circleSize, center.Y - circleSize, 2 * circleSize, 2 * circleSize);
            // Sixteen segments trace one sine period, 20 pixels wide and 6 pixels high about the
            // center.
            if (waveform == WF_AC)
                for (int i = 0; i != 16; i++)
                    g.DrawLine(center.X - 10 + i * 20 / 16.0, center.Y - 6 * Math.Sin(i * Math.PI / 8), center.X - 10 + (i + 1) * 20 / 16.0, center.Y - 6 * Math.Sin((i + 1) * Math.PI / 8));
            // DC hands drawing to the subclass's DrawDC, and every other waveform uses
            // DrawWaveformInterior.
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
        /// The fields are listed in the order 0 to 6 that setEditValue expects. The expression
        /// field shows the localized Exponent word for DEP_EXPONENT, and otherwise the formula text
        /// or an empty string.
        /// </summary>
        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Frequency", frequency) { UnitText = "Hz" },
            new EditInfo("Waveform") { Choice = new Choice("DC", "AC", "Square", "Triangle", "Sawtooth", "Pulse", "Dependent") { SelectedIndex = waveform } },
            new EditInfo("Max value", maxValue) { UnitText = RmsUnits }, new EditInfo("Bias", bias) { UnitText = RmsUnits },
            new EditInfo("Phase shift", phaseShift) { UnitText = "rad" }, new EditInfo("Duty cycle", dutyCycle),
            new EditInfo("Expression", dependentType == DEP_EXPONENT ? Strings.Localizer.Localize("Exponent") : _customExpressionText ?? "", ""));

        public override void setEditValue(int n, EditInfo ei) {
            if (n == 0) frequency = ei.Value;
            if (n == 1) waveform = ei.Choice.SelectedIndex;
            if (n == 2) maxValue = ei.Value;
            if (n == 3) bias = ei.Value;
            if (n == 4) phaseShift = ei.Value;
            if (n == 5) dutyCycle = ei.Value;
            if (n == 6)
            {
                // Choosing the localized Exponent word returns before reset and leaves the formula
                // text untouched.
                if (ei.ValueText == Strings.Localizer.Localize("Exponent")) {
                    dependentType = DEP_EXPONENT;
                    return;
                }
                // Any other text becomes the formula, and clearing the parsed flag makes
                // getVoltage parse it again on its next call.
                dependentType = DEP_NONE;
                _customExpressionText = ei.ValueText;
                _customExpressionParsed = false;
            }

            // reset sets freqTimeZero back to 0, so the waveform restarts its phase after each
            // edit.
            reset();
        }
	}

	/// <summary>
	/// The waveform codes of a source.
	/// </summary>
	public static class ElementTypeConstants
	{
		/// <summary>
		/// These values equal WF_DC and WF_AC, so they can be written through
		/// SourceSettings.WaveForm.
		/// </summary>
		public const int DC = 0;
		public const int AC = 1;
	}
}
