/*
 * A rail source drawn as an antenna. It stamps one voltage source on its single node, and each
 * step sets that source to getVoltage() so it follows the simulated waveform. Edit fields hold FM
 * and AM parameters. Changing a frequency calls UpdateDefaultMaxTimeStep with the angular change,
 * and MinSimBandwidth keeps the step short enough for the carrier. reset clears the FM phase with
 * the voltages.
 */
using System;
using System.Collections.Generic;

using CrossGraphics;

namespace Circuit.Elements
{
    public class AntennaElm : RailElm
    {
        int modeIndex;
        double signalFrequency;
        double carrierFrequency;
        double carrierAmplitude;
        double frequencyDeviation;
        double fmphase;
        const int AM = 0, FM = 1;

        public override string DescriptionText =>
            Strings.Localize("AntennaText");

        public override string WikipediaUrl =>
            Strings.Localize("AntennaElementDescriptionUrl");

        public override IEnumerable<string> Links
        {
            get
            {
                yield return Strings.Localize("amRadioLink");
                yield return Strings.Localize("fmRadioLink");
            }
        }

        /// <summary>
        /// The antenna's wire: numPoints points from its post to its tip.
        /// </summary>
        int numPoints = 2;
        /// <summary>
        /// Starts as the two end points. In UpdatePoints, interior points are snapped to the grid
        /// and the last segment only sets tipPoint.
        /// </summary>
        CircuitPoint[] pointList;

        public AntennaElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st, WaveForm.AC)
        {
            pointList = new[] { point1, point2 };
        }

        public override int GetTypeId() => 'A';

        protected CircuitPoint tipPoint;
        public override void stamp()
        {
            // One voltage source, number voltSource, on node 0 of the element. Its value is set in
            // doStep.
            Simulation.StampVoltageSource(0, nodes[0], voltSource);
        }

        public override void doStep()
        {
            // Refreshed every step, so the source tracks the waveform over time.
            Simulation.UpdateVoltageSource(0, nodes[0], voltSource, getVoltage());
        }

        public override void reset()
        {
            // Clears the voltages, the dot count and the FM phase, so a restarted run begins from
            // zero.
            volts[0] = volts[1] = curcount = 0;
            fmphase = 0;
        }

        public override double MinSimBandwidth
        {
            // make sure the frequency isn't too big to represent in the step size
            get => Math.Max(2 * carrierFrequency, base.MinSimBandwidth);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = Strings.Localize("fmRadio");
            arr[1] = Strings.Localize("voltage") + " = " + getVoltageText(volts[0]);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();

            int i;
            // With numPoints = 2 only i = 1 runs, which is the last index, so only tipPoint =
            // interpPoint(point1, point2, 1) is computed.
            for (i = 1; i < numPoints; i++)
                if (i == numPoints - 1)
                    tipPoint = interpPoint(pointList[i - 1], pointList[i], (double)i / (numPoints - 1));
                else
                    pointList[i] = Circuit.snapGrid(interpPoint(pointList[i - 1], pointList[i], (double)i / (numPoints - 1)));
        }

        protected override void draw(IGraphics g)
        {
            setBbox(point1, point2, 0);
            int i;
            for (i = 1; i < numPoints; i++)
                if (i == numPoints - 1)
                {
                    CircuitPoint d = pointList[i];
                    // The box is padded by 15 around the wire's end and the tip.
                    setBbox(d, tipPoint, 15);
                }
            draw2Leads(g);
            var v = getVoltageText(volts[0]);
            drawValues(g, v, 8);
            drawPosts(g);
            // Dots are drawn only while current flows. The modulo wraps the last segment back to
            // the first point, so two points give 0→1 and 1→0.
            curcount = updateDotCount(-current, curcount);
            if (current != 0)
                for (i = 0; i < numPoints; i++)
                    drawDots(g, pointList[i], pointList[(i + 1) % numPoints], curcount);
        }

        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("DC", waveform == WaveForm.DC),
            new EditInfo("Max voltage", maxVoltage) { UnitText = "V" }, new EditInfo("Frequency deviation", frequencyDeviation) { UnitText = "Hz" },
            new EditInfo("Carrier frequency", carrierFrequency) { UnitText = "Hz" }, new EditInfo("Signal frequency", signalFrequency) { UnitText = "Hz" },
            new EditInfo("Carrier amplitude", carrierAmplitude));

        public override void setEditValue(int n, EditInfo ei)
        {
            // 2π, which turns a frequency in Hz into an angular rate in rad/s.
            const double f = 2 * Math.PI;
            switch (n)
            {
                case 0:
                    waveform = WaveForm.DC;
                    break;
                case 1:
                    maxVoltage = ei.Value;
                    break;
                case 2:
                    {
                        // The old value is still stored here, so the difference is old minus new.
                        // For example, 100 Hz to 150 Hz gives 2π·50 ≈ 314 rad/s.
                        double absAngularDrift = Math.Abs(2 * Math.PI * (frequencyDeviation - ei.Value));
                        Circuit.UpdateDefaultMaxTimeStep(absAngularDrift, absAngularDrift);
                    }
                    frequencyDeviation = ei.Value;
                    break;
                case 3:
                    {
                        // Same rule for the carrier: 1 kHz to 2 kHz gives 2π·1000 ≈ 6283 rad/s.
                        double absAngularDrift = f * Math.Abs(carrierFrequency - ei.Value);
                        Circuit.UpdateDefaultMaxTimeStep(absAngularDrift, absAngularDrift);
                    }
                    carrierFrequency = ei.Value;
                    break;
                case 4:
                    {
                        // The change is scaled by the larger of deviation and amplitude plus 1.
                        // For example, signal 1 kHz to 2 kHz with deviation 50 gives 2π·1000·51 ≈
                        // 320,442 rad/s.
                        double maxAngularDrift = 2 * Math.PI * Math.Abs(signalFrequency - ei.Value) *
                                                 (Math.Max(frequencyDeviation, carrierAmplitude) + 1);
                        Circuit.UpdateDefaultMaxTimeStep(maxAngularDrift, maxAngularDrift);
                    }
                    signalFrequency = ei.Value;
                    break;
                case 5:
                    carrierAmplitude = ei.Value;
                    break;
            }
        }
    }
}
