/*
 * Models a wire as a 0 V voltage source between its two nodes. Both ends then share one voltage,
 * and the current through the wire is solved as an unknown. Drawing uses the colour from SetColor,
 * a thickness that selects fast or quality rendering, two arrow tips oriented by the sign of
 * current times voltage difference, and optional current and voltage labels. Public fields and
 * setters let other code record how the editor routed the wire and what it shows.
 */
using System;
using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements  {
	public class WireElm : CircuitElm {
        /// <summary>
        /// These are bits of _flags. ShowsCurrent and ShowsVoltage set and clear them, and draw
        /// reads them.
        /// </summary>
        const int FLAG_SHOWCURRENT = 1;
        const int FLAG_SHOWVOLTAGE = 2;
        /// <summary>
        /// renderColor is rebuilt from colorR, colorG and colorB only when SetColor runs.
        /// </summary>
        Color renderColor;
        double colorR, colorG, colorB;
		const float minThickness = 0f;
        const float maxThickness = 10f;
        const float wireThickness = 1.5f;
        float thickness;
        bool autoRouted;

        public double ColorR { get { return colorR; } }
        public double ColorG { get { return colorG; } }
        public double ColorB { get { return colorB; } }

        public float Thickness {
            set { thickness = value; }
        }

        public bool IsAutoRouted {
            set { autoRouted = value; }
        }

        /// <summary>
        /// st is not read, so nothing beyond the base fields is loaded here.
        /// </summary>
        public WireElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
        }

        public WireElm(CirSim sim, int xa, int ya, int xb, int yb, int f) : this(sim, xa, ya, xb, yb, f, null)
        {
        }

        public override int GetTypeId() => 'w';

        /// <summary>
        /// This is the one source row that stamp fills with 0 V.
        /// </summary>
        public override int TotalExtVoltageSources => 1;

        /// <summary>
        /// The route this wire belongs to when the editor laid it, and which of its ends the
        /// route placed.
        /// </summary>
        public AutoRoute AutoRouteData;
        public bool AutoRouted0, AutoRouted1;

        /// <summary>
        /// Whether the wire follows a selection that moves, as a wire the editor laid does.
        /// </summary>
        public bool IsSelectionRelocatable => AutoRouted0 || AutoRouted1;

        /// <summary>
        /// The lengths of the wire from each end to its middle.
        /// </summary>
        public double Lead1 => dn / 2;
        /// <summary>
        /// Lead2 is dn minus Lead1, so the two always add up to dn.
        /// </summary>
        public double Lead2 => dn - dn / 2;

        public override bool CanFlip { get { return false; } }
        public override bool CanRotate { get { return false; } }

        public void SetColor(double r, double g, double b)
        {
            colorR = r; colorG = g; colorB = b;
            UpdateColor();
        }

        void UpdateColor()
        {
            // The channels are narrowed to float for Color.
            renderColor = new Color((float) colorR, (float) colorG, (float) colorB);
        }

        CircuitPoint _innerPoint1, _innerPoint2;
        CircuitPoint _arrowPoint1, _arrowPoint2;
        CircuitPoint _posArrowPoint1, _posArrowPoint2;
        CircuitPoint _negArrowPoint1, _negArrowPoint2;
        Polygon _posTip, _negTip;
        public override void UpdatePoints() {
            base.UpdatePoints();
            // The fraction (dn - 4) / dn puts the inner points 4 pixels before point2, for example
            // 0.96 when dn is 100. A zero-length wire uses 0 so that it never divides by zero.
            interpPoint2(ref point1, ref point2, out _innerPoint1, out _innerPoint2, dn == 0 ? 0 : (dn - 4) / dn, 0);
            CreateArrow();
            setBboxNoVoltExt(ref point1, ref point2, -1);
        }

        void CreateArrow() {
            // forward is true when current and voltage difference share a sign or either is 0.
            // Otherwise the two tips swap their points. The direction is fixed when UpdatePoints
            // runs, not on each draw.
            bool forward = current * getVoltageDiff() >= 0;
            if (forward) {
                _posTip = calcArrow(_posArrowPoint1, _posArrowPoint2);
                _negTip = calcArrow(_negArrowPoint1, _negArrowPoint2);
            } else {
                _posTip = calcArrow(_negArrowPoint1, _negArrowPoint2);
                _negTip = calcArrow(_posArrowPoint1, _posArrowPoint2);
            }
        }

        public override bool IsPolarityReversible {
            get {
                // This reports autoRouted, which IsAutoRouted and the edit checkbox set.
                return autoRouted;
            }
        }

        protected override void draw(IGraphics g) {
            // A thickness at or below minThickness, which is 0, draws with fast rendering and
            // square caps. Anything thicker uses quality rendering with round caps.
            if (thickness <= minThickness)
            {
                g.Rendering = RenderingQuality.Fast;
                g.LineDash = LineCap.Square;
            } else
            {
                g.Rendering = RenderingQuality.Quality;
                g.LineDash = LineCap.Round;
            }
            g.StrokeWidth(thickness);
            g.SetColor(renderColor);
            g.DrawLine(point1.X, point1.Y, point2.X, point2.Y);
            // The overlay between the inner points is coloured by the voltage of the first end.
            setVoltageColor(g, volts[0]);
            interpPoint2Line(g, ref point1, ref point2, ref _innerPoint1, ref _innerPoint2);
            g.Fill(_posTip);
            g.DrawPolygon(_posTip.Points);
            g.Fill(_negTip);
            g.DrawPolygon(_negTip.Points);
			// The current label is placed at fraction 1 with offset 20, and an internal wire never
			// shows it.
			if ((_flags & FLAG_SHOWCURRENT) != 0 && !isInternal ()) {
				String s = getShortUnitText(current, "A");
                CircuitPointD cc;
                interpPoint(ref point1, ref point2, out cc, 1, 20);
				drawCenteredText(g, s, cc.X, cc.Y, true);
			}
			if ((_flags & FLAG_SHOWVOLTAGE) != 0) {
				String s = getVoltageShortUnitText(volts[0], false);
                CircuitPointD cc;
                // The voltage label uses fraction 0, the point1 end, and shows volts[0].
                interpPoint(ref point1, ref point2, out cc, 0, 20);
				drawCenteredText(g, s, cc.X, cc.Y, true);
			}
		}

		public override void stamp() {
			// The 0 V value forces both nodes to one voltage and makes the wire's current a solved
			// unknown.
			Simulation.StampVoltageSource(nodes[0], nodes[1], voltSource, 0);
		}

        public bool ShowsCurrent {
            set {
                if (value) _flags |= FLAG_SHOWCURRENT;
                else _flags &= ~FLAG_SHOWCURRENT;
            }
        }

        public bool ShowsVoltage {
            set {
                if (value) _flags |= FLAG_SHOWVOLTAGE;
                else _flags &= ~FLAG_SHOWVOLTAGE;
            }
        }

        public override void getInfo(string[] arr) {
            arr[0] = Strings.Localizer.Localize("wire");
            getBasicInfo(arr);

            // The current and the voltage of the first end go into arr[3] and arr[4], after what
            // getBasicInfo wrote.
            arr[3] = Strings.Localizer.LocalizeAndFormatUnit("I = @1 A", getCurrentText(getCurrent()));
            arr[4] = Strings.Localizer.LocalizeAndFormatUnit("V = @1 V", getVoltageText(volts[0])); 
        }

        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Show current", autoRouted));

        public override void setEditValue(int n, EditInfo ei) {
            if (n == 0)
                autoRouted = ei.checkbox.Checked;
        }
	}
}
