using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// An operational amplifier: the inverting input is post 0, the non-inverting input post 1
    /// and the output post 2. The output is a voltage source of gain times the input difference,
    /// held within minOut and maxOut.
    /// </summary>
    /// <remarks>
    /// The inputs sit 16 above and 16 below point1, the output at point2.
    /// </remarks>
    public class OpAmpElm : CircuitElm
    {
        protected double maxOut = 15, minOut = -15, gain = 100000;
        double _lastvd;
        CircuitPoint _in1 = new CircuitPoint(), _in2 = new CircuitPoint();

        public OpAmpElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            if (st != null && st.hasMoreTokens())
            {
                maxOut = st.nextDouble();
                minOut = st.nextDouble();
                gain = st.nextDouble();
            }
            UpdatePoints();
        }

        public override int GetTypeId() => 'a';

        public override string dump() => base.dump() + " " + dumpValue(maxOut) + " " + dumpValue(minOut) + " " + dumpValue(gain);

        public override string DescriptionText => "op-amp";

        public override int NPostCount => 3;

        public override CircuitPoint Post(int i) => i == 0 ? _in1 : i == 1 ? _in2 : point2;

        public override int TotalExtVoltageSources => 1;

        public override bool HasGroundConnection(int n) => n == 2;

        public override bool GetConnection(int n1, int n2) => false;

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            _in1 = new CircuitPoint(x, y - 16);
            _in2 = new CircuitPoint(x, y + 16);
        }

        public override void reset()
        {
            base.reset();
            _lastvd = 0;
        }

        public override void stamp()
        {
            int vn = Circuit.UnsafeNodeList.Count + voltSource;
            Simulation.StampNonLinear(vn);
            Simulation.StampMatrix(nodes[2], vn, -1);
        }

        /// <summary>
        /// Within the swing the output row reads Vout = gain(V+ - V-); past it the output is held
        /// at the limit through a small slope, so the solver still sees the inputs.
        /// </summary>
        public override void doStep()
        {
            double vd = volts[1] - volts[0];
            if (Math.Abs(_lastvd - vd) > .1)
                Simulation.converged = false;
            else if (volts[2] > maxOut + .1 || volts[2] < minOut - .1)
                Simulation.converged = false;
            double x = 0, dx;
            int vn = Circuit.UnsafeNodeList.Count + voltSource;
            if (vd >= maxOut / gain)
            {
                dx = 1e-4;
                x = maxOut - dx * maxOut / gain;
            }
            else if (vd <= minOut / gain)
            {
                dx = 1e-4;
                x = minOut - dx * minOut / gain;
            }
            else
                dx = gain;
            Simulation.StampMatrix(vn, nodes[0], dx);
            Simulation.StampMatrix(vn, nodes[1], -dx);
            Simulation.StampMatrix(vn, nodes[2], 1);
            Simulation.StampRightSide(vn, x);
            _lastvd = vd;
        }

        public override double getVoltageDiff() => volts[2] - volts[1];

        /// <summary>
        /// A triangle pointing to the output, the inverting input above and the other below, each
        /// lead in its voltage.
        /// </summary>
        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            SymbolLine(g, 0, -16, 16, -16);
            setVoltageColor(g, volts[1]);
            SymbolLine(g, 0, 16, 16, 16);
            setVoltageColor(g, volts[2]);
            SymbolLine(g, dn - 16, 0, dn, 0);
            g.SetColor(CirSim.whiteColor);
            g.DrawPolygon(SymbolPolygon(16, -28, 16, 28, dn - 16, 0));
            SymbolLine(g, 20, -16, 28, -16);
            SymbolLine(g, 20, 16, 28, 16);
            SymbolLine(g, 24, 12, 24, 20);
            setBbox(InterpolateSpiral(0, -28), InterpolateSpiral(dn, 28), 0);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "op-amp";
            arr[1] = "V+ = " + getVoltageText(volts[1]);
            arr[2] = "V- = " + getVoltageText(volts[0]);
            arr[3] = "Vout = " + getVoltageText(volts[2]);
            arr[4] = "Iout = " + getCurrentText(getCurrent());
            arr[5] = "range = " + getVoltageText(minOut) + " to " + getVoltageText(maxOut);
        }
    }
}
