using System;
using System.Collections.Generic;

using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Companion-model capacitor state. voltdiff and current carry over from one time step to the
    /// next.
    /// </summary>
    public class Capacitor
    {
        bool useTrapezoidal;
        double capacitance;
        double curSourceValue;
        double compResistance, current;
        double voltdiff;

        public Capacitor()
        {
        }

        /// <summary>
        /// A capacitor inside another element, which stamps it into its own simulation.
        /// </summary>
        public Capacitor(CircuitElm elm)
        {
            _elm = elm;
        }

        readonly CircuitElm _elm;

        public bool IsTrapezoidal
        {
            set => useTrapezoidal = value;
        }

        public double Capacitance
        {
            get => capacitance;
            private set => capacitance = value;
        }

        public void Reset()
        {
            voltdiff = 0d;
            current = 0d;
        }

        public void Setup(double capacitance, bool useBackEuler)
        {
            Capacitance = capacitance;

            // A new setup clears the stored charge state, so changing the capacitance or the
            // method discharges the capacitor.
            compResistance = voltdiff = 0d;

            current = 0.0;
            useTrapezoidal = !useBackEuler;
        }

        // capacitors are a little tricky because we have to retain state.  the state is the voltage difference
        // across the capacitor (voltdiff), and the capacitor companion model (a current source in parallel with
        // a resistor).  Every time timestep changes, we have to recompute the companion model.  Every iteration,
        // we have to adjust the current source value.
        public void Stamp(SimulationBase sim, int nodes0, int nodes1)
        {
            // capacitor companion model using trapezoidal approximation
            // (Norton equivalent) consists of a current source in
            // parallel with a resistor.  Trapezoidal is more
            // accurate than backward euler but can cause oscillatory behavior
            // if RC is small relative to the timestep.
            if (useTrapezoidal)
                compResistance = sim.SimTimeStep / (2 * Capacitance);
            else
                compResistance = sim.SimTimeStep / Capacitance;

            sim.StampResistor(nodes0, nodes1, compResistance);
            // Both nodes are marked as having a right-hand side that changes, so the current
            // source can be restamped on every iteration.
            sim.StampRightSide(nodes0);
            sim.StampRightSide(nodes1);
        }

        public void StartIteration()
        {
            // Needs compResistance from Stamp, because a zero value here divides by zero.
            if (useTrapezoidal)
                curSourceValue = -voltdiff / compResistance - current;
            else
                curSourceValue = -voltdiff / compResistance;
        }

        public double Current => current;

        /// <summary>
        /// The voltage across the capacitor from the last step.
        /// </summary>
        public double v0 => voltdiff;

        public void DoStep(SimulationBase sim, int nodes0, int nodes1)
        {
            sim.StampCurrentSource(nodes0, nodes1, curSourceValue);
        }

        public void SetNodeVoltages(double volts0, double volts1)
        {
            double voltdiff1 = volts0 - volts1;
            // The new current is the voltage across the companion resistor over its resistance
            // plus the source term. voltdiff is updated afterwards so the next iteration reads
            // this step.
            current = voltdiff1 / compResistance + curSourceValue;
            voltdiff = voltdiff1;
        }
    }


    // Model for a capacitor.
    //
    // Based on the user-supplied parameters (capacitance [F], from sim.Time step) we can compute
    // a companion model (single timepoint equivalent model of a capacitor). The companion
    // model is a conductance [S] in parallel with a current source delivering a linearly-varying charge [C].
    // For Backward Euler, the G = C/Dt and I = -V(t[n-1]).
    // For Trapezoidal,   the G = 2C/Dt and I = -V(t[n-1]) - I(t[n-1]).
    //
    // The current source I and conductance G both depend on values from the previous
    // sim.Time step, so they need to get recomputed every time the sim.Time step changes (normally only
    // at the beginning of a new timestep).  That's what the startIteration() method below does.

    public class CapacitorElm : CircuitElm
    {
        readonly Capacitor cap = new Capacitor();
        double voltdiff;

        public override string DescriptionText => Strings.Localize("CapacitorText");
        public override string WikipediaUrl => Strings.Localize("CapacitorElementDescriptionUrl");

        public double Capacitance { get; private set; }

        const int FLAG_BACK_EULER = 2;
        const int FLAG_HIDE_VALUE = 4;
        const int FLAG_NON_POLARIZED = 8;

        CircuitPoint[] plate1, plate2;
        CircuitPoint[] bplate1, eplate1;

        /// <summary>
        /// Reads the capacitance; the capacitor starts discharged.
        /// </summary>
        public CapacitorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            Capacitance = st != null ? st.nextDouble() : 1e-5;
            cap.Setup(Capacitance, (_flags & FLAG_BACK_EULER) != 0);
        }

        public override int GetTypeId() => 'c';

        public override string dump() => base.dump() + " " + dumpValue(Capacitance);

        struct PlateSize
        {
            public int height;
        }

        /// <summary>
        /// Sizes of the plates when they are not the standard ones.
        /// </summary>
        PlateSize[] PlateInfo;

        public override void setNodeVoltage(int n, double c)
        {
            // Passes the two node voltages, with the new one in place.
            if (cap != null)
                cap.SetNodeVoltages(n == 0 ? c : volts[0], n == 1 ? c : volts[1]);

            base.setNodeVoltage(n, c);
        }

        public override void reset()
        {
            voltdiff = current = 0d;
            cap.Reset();
        }

        public override bool IsPolarityReversible => false;

        CircuitPoint _arcCenter;
        float _arcRadius, _arcStartAngle, _arcEndAngle;

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // The plates stand 8 apart in the middle; the offsets across them below are in units,
            // which interpPoint2 takes as fractions of the gap between the leads.
            calcLeads(8);
            double gap = Math.Max(distance(lead1, lead2), 1);


            if (SizeHeight == 0)
            {
                // horizontal
                plate1 = newPointArray(2);
                plate2 = newPointArray(2);
                bplate1 = newPointArray(2);
                eplate1 = newPointArray(2);
                int yc = point1.Y;

                var halfGap = 4;
                var plateHeight = 12;
                if (volts != null)
                {
                    if (PlateInfo?.Length > 0)
                        plateHeight = PlateInfo[0].height;

                    // The plate gap widens with the voltage across the capacitor and is clamped
                    // between 3 and 10 units.
                    halfGap = Math.Abs(volts[0] - volts[1]).Round();
                    halfGap = halfGap.Constrain(3, 10);
                }
                interpPoint2(lead1, lead2, plate1[0], plate1[1], 0d, plateHeight / gap);
                interpPoint2(lead1, lead2, plate2[0], plate2[1], 1d, plateHeight / gap);

                var arrowOffset = 10;
                interpPoint2(lead1, lead2, bplate1[0], bplate1[1], 0d, halfGap / gap);
                interpPoint2(lead1, lead2, eplate1[0], eplate1[1], 0d, (halfGap * 2 + arrowOffset) / gap);

                // The arc has a quarter of the lead span as its radius and is centred three
                // quarters along.
                _arcRadius = Math.Abs(point2.X - point1.X) / 4f;
                _arcCenter = new CircuitPoint(point1.X + _arcRadius * 3, yc);
                _arcStartAngle = 119;
                _arcEndAngle = 62;
            }
            else
            {
                // vertical
                plate1 = newPointArray(2);
                plate2 = newPointArray(2);
                bplate1 = newPointArray(2);
                eplate1 = newPointArray(2);
                int xc = point1.X;

                var halfGap = 4;
                var plateHeight = 12;
                if (volts != null)
                {
                    if (PlateInfo?.Length > 0)
                        plateHeight = PlateInfo[0].height;

                    halfGap = Math.Abs(volts[0] - volts[1]).Round();
                    halfGap = halfGap.Constrain(3, 10);
                }
                interpPoint2(lead1, lead2, plate1[0], plate1[1], 0d, plateHeight / gap);
                interpPoint2(lead1, lead2, plate2[0], plate2[1], 1d, plateHeight / gap);

                var arrowOffset = 10;
                interpPoint2(lead1, lead2, bplate1[0], bplate1[1], 0d, halfGap / gap);
                interpPoint2(lead1, lead2, eplate1[0], eplate1[1], 0d, (halfGap * 2 + arrowOffset) / gap);

                _arcRadius = Math.Abs(point2.Y - point1.Y) / 4f;
                _arcCenter = new CircuitPoint(xc, point1.Y + _arcRadius * 3);
                _arcStartAngle = 29;
                _arcEndAngle = 332;
            }
            setBbox(plate1[0], plate2[0], 0);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            calc();

            // Dots move only while the simulation runs, so a paused circuit shows static leads.
            if (Circuit.SimIsRunning)
            {
                curcount = updateDotCount(-current, curcount);
                drawDots(g, point1, point2, curcount);
            }

            g.StrokeStyle = ElementPen;

            g.DrawArc(_arcCenter, _arcRadius, _arcStartAngle, _arcEndAngle);

            if (SizeWidth == 0)
            {
                g.DrawLine(eplate1[0], eplate1[1]); // positive
                if ((_flags & FLAG_NON_POLARIZED) == 0)
                    g.DrawLine(bplate1[0], bplate1[1]); // negative plate
            }
            else
            {
                g.DrawLine( eplate1[0].X, eplate1[0].Y, eplate1[1].X, eplate1[1].Y - (10)); // positive plate
                if ((_flags & FLAG_NON_POLARIZED) == 0)
                    g.DrawLine(bplate1[0].X, bplate1[0].Y + (10), bplate1[0].X, bplate1[0].Y); // negative plate
            }

            drawPosts(g);

            if ((_flags & FLAG_HIDE_VALUE) == 0)
            {
                var s = getShortUnitText(Capacitance, (viewFlags & ViewFlags.Voltage) != 0 ? "F" : "");
                if (SizeWidth == 0) // horizontal
                {
                    g.DrawLeftText(s, interpPoint(lead1, lead2, 0.5, 0), -8);
                }
                else
                {
                    g.DrawLeftText(s, topRight);
                }
            }
        }

        void calc()
        {
            voltdiff = volts[0] - volts[1];
            current = cap.Current;
        }

        public override void stamp()
        {
            // capacitor companion model using trapezoidal approximation
            // (Norton equivalent) consists of a current source in
            // parallel with a resistor.  Trapezoidal is more
            // accurate than backward euler but can cause oscillatory behavior
            // if RC is small relative to the timestep.
            cap.Stamp(Simulation, nodes[0], nodes[1]);
        }

        public override void startIteration()
        {
            cap.StartIteration();
        }

        public override void calculateCurrent()
        {
            calc();
        }

        public override void doStep()
        {
            cap.DoStep(Simulation, nodes[0], nodes[1]);
        }

        /// <summary>
        /// Energy is ½CV². For 1 µF at 10 V that is 50 µJ.
        /// </summary>
        public double StoredEnergy => 0.5 * cap.Capacitance * voltdiff * voltdiff;

        public override void getInfo(string[] arr)
        {
            arr[0] = Strings.Localize("capacitor");
            getBasicInfo(arr);
            arr[3] = Strings.Localize("capacitance") + " = " + getUnitText(cap.Capacitance, "F");
            arr[4] = Strings.Localize("energy") + " = " + getUnitText(StoredEnergy, "J");
        }

        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Capacitance", Capacitance) { UnitText = "F" },
            new EditInfo("Backward Euler", (_flags & FLAG_BACK_EULER) != 0), new EditInfo("Hide value", (_flags & FLAG_HIDE_VALUE) != 0),
            new EditInfo("Non-polarized", (_flags & FLAG_NON_POLARIZED) != 0),
            SizeWidth > 1 ? new EditInfo("Width", SizeWidth) : null, SizeHeight > 1 ? new EditInfo("Height", SizeHeight) : null);

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                // Values of zero or below are ignored, which rules out a division by zero in the
                // companion resistance.
                if (ei.Value > 0)
                {
                    // Setup also clears voltdiff, so the capacitor starts discharged at the new
                    // value.
                    cap.Setup(ei.Value, (_flags & FLAG_BACK_EULER) != 0);
                    Capacitance = ei.Value;
                }
            }

            if (n == 1)
            {
                _flags = ei.checkbox.Checked ? _flags | FLAG_BACK_EULER : _flags & ~FLAG_BACK_EULER;
                cap.Setup(cap.Capacitance, (_flags & FLAG_BACK_EULER) != 0);
            }

            if (n == 2)
            {
                if (ei.checkbox.Checked)
                    _flags |= FLAG_HIDE_VALUE;
                else
                    _flags &= ~FLAG_HIDE_VALUE;
            }

            if (n == 3)
            {
                if (ei.checkbox.Checked)
                    _flags |= FLAG_NON_POLARIZED;
                else
                    _flags &= ~FLAG_NON_POLARIZED;
            }
            // A size is editable only when it is already greater than 1.
            if ((SizeWidth > 1) && n == 4)
            {
                SizeWidth = (int)Math.Round(ei.Value);
            }
            if ((SizeHeight > 1) && n == 5)
            {
                SizeHeight = (int)Math.Round(ei.Value);
            }
        }
    }
}
