using System;
using System.Linq;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A logic gate: inputs on the left, one output at point2 driven as a voltage source from
    /// ground. The plain gate is an AND; an inverted one (flag 1) is a NAND.
    /// </summary>
    /// <remarks>
    /// Input i of n sits at (x, y + 8(2i - n + 1)): two inputs at y - 8 and y + 8, three at y - 16,
    /// y and y + 16.
    /// </remarks>
    public abstract class GateElm : CircuitElm
    {
        protected const int FLAG_INVERT = 1;
        protected const double HighVoltage = 5;

        protected int inputCount = 2;
        protected int hsize = 16, lsize = 8;
        protected int bubbleDiameter = 8;
        protected CircuitPoint[] _inputEndPoints = new CircuitPoint[0];
        protected CircuitPoint outputPoint = new CircuitPoint();
        CircuitPoint[] _inPosts = new CircuitPoint[0];
        bool _lastOutput;

        protected GateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            if (st != null && st.hasMoreTokens())
                inputCount = Math.Max(1, st.nextInt());
            pins = null;
            allocNodes();
            UpdatePoints();
        }

        public override string dump() => base.dump() + " " + inputCount;

        /// <summary>
        /// Whether the output is inverted, as in a NAND or NOR.
        /// </summary>
        protected bool not => (_flags & FLAG_INVERT) != 0;

        public override int NPostCount => inputCount + 1;

        public override CircuitPoint Post(int i) => i < inputCount && i < _inPosts.Length ? _inPosts[i] : point2;

        public override int TotalExtVoltageSources => 1;

        public override bool HasGroundConnection(int n) => n == inputCount;

        public override bool GetConnection(int n1, int n2) => false;

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            if (_inPosts.Length != inputCount)
            {
                _inPosts = new CircuitPoint[inputCount];
                _inputEndPoints = new CircuitPoint[inputCount];
            }
            for (int i = 0; i != inputCount; i++)
            {
                _inPosts[i] = new CircuitPoint(x, y + 8 * (2 * i - inputCount + 1));
                _inputEndPoints[i] = new CircuitPoint(_inPosts[i]);
            }
            calcLeads(hsize * 2);
        }

        /// <summary>
        /// Gives the input bubbles' layout: whether there are input and output bubbles, the first
        /// input with a bubble, the bubble spacing, the gate's half size and half its width.
        /// </summary>
        protected void hasBubbles(out bool inBubbles, out bool outBubble, out int inBubblesStart, out int hsbub, out int gsize, out int gwidth2)
        {
            inBubbles = false;
            outBubble = not;
            inBubblesStart = inputCount;
            hsbub = bubbleDiameter;
            gsize = hsize;
            gwidth2 = hsize / 2;
        }

        /// <summary>
        /// A point g along and h across the element from the middle of the gate's body, the body
        /// running from -lo to hi along the leads.
        /// </summary>
        protected void interpPoint(int lo, int hi, out CircuitPoint c, double f, double g, double h)
        {
            double len = dn == 0 ? 1 : dn;
            double ux = (point2.X - point1.X) / len, uy = (point2.Y - point1.Y) / len;
            double mx = (lead1.X + lead2.X) / 2.0 + ux * (f * (hi + lo) - lo), my = (lead1.Y + lead2.Y) / 2.0 + uy * (f * (hi + lo) - lo);
            c = new CircuitPoint((int)Math.Round(mx + ux * h - uy * g), (int)Math.Round(my + uy * h + ux * g));
        }

        /// <summary>
        /// The gate's function of its inputs.
        /// </summary>
        protected virtual bool calcFunction(bool[] inputs) => inputs.All(b => b);

        public override void stamp()
        {
            Simulation.StampVoltageSource(0, nodes[inputCount], voltSource);
        }

        public override void doStep()
        {
            var inputs = new bool[inputCount];
            for (int i = 0; i != inputCount; i++)
                inputs[i] = volts[i] > HighVoltage / 2;
            _lastOutput = calcFunction(inputs) ^ not;
            Simulation.UpdateVoltageSource(0, nodes[inputCount], voltSource, _lastOutput ? HighVoltage : 0);
        }

        public override double getVoltageDiff() => volts[inputCount];

        public override void getInfo(string[] arr)
        {
            arr[0] = DescriptionText;
            arr[1] = "Vout = " + getVoltageText(volts[inputCount]);
            arr[2] = "Iout = " + getCurrentText(getCurrent());
        }

        public override string DescriptionText => not ? "NAND gate" : "AND gate";

        /// <summary>
        /// The outline of the gate's body, as points along the element and across it.
        /// </summary>
        protected virtual double[] BodyOutline(double lo, double hi)
        {
            // A box whose right half is rounded off.
            var arc = ArcPoints((lo + hi) / 2, 0, hsize, -90, 90, 8);
            var pts = new double[arc.Length + 4];
            pts[0] = lo;
            pts[1] = hsize;
            pts[2] = lo;
            pts[3] = -hsize;
            arc.CopyTo(pts, 4);
            return pts;
        }

        /// <summary>
        /// The inputs from their posts to the body, the body, the output's bubble when inverted
        /// and the output lead, each lead in its voltage.
        /// </summary>
        protected override void draw(IGraphics g)
        {
            double lo = distance(point1, lead1), hi = distance(point1, lead2);
            for (int i = 0; i != inputCount; i++)
            {
                setVoltageColor(g, volts[i]);
                g.DrawLine(_inPosts[i], InterpolateSpiral(lo, _inPosts[i].Y - y + _inPosts[i].X - x));
            }
            setVoltageColor(g, volts[inputCount]);
            SymbolLine(g, hi + (not ? bubbleDiameter : 0), 0, dn, 0);
            g.SetColor(CirSim.whiteColor);
            g.DrawPolygon(SymbolPolygon(BodyOutline(lo, hi)));
            if (not)
            {
                var c = InterpolateSpiral(hi + bubbleDiameter / 2.0);
                g.DrawCircle(c, bubbleDiameter / 2.0);
            }
            setBbox(InterpolateSpiral(0, -hsize - 8 * inputCount), InterpolateSpiral(dn, hsize + 8 * inputCount), 0);
        }
    }

    /// <summary>
    /// An OR gate; inverted (flag 1) it is a NOR.
    /// </summary>
    public class OrGateElm : GateElm
    {
        public OrGateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override int GetTypeId() => 152;

        protected override bool calcFunction(bool[] inputs) => inputs.Any(b => b);

        public override string DescriptionText => not ? "NOR gate" : "OR gate";

        /// <summary>
        /// A hollow back and two curves that meet at the output.
        /// </summary>
        protected override double[] BodyOutline(double lo, double hi)
        {
            var top = ArcPoints(lo, hsize * 1.5, hsize * 2.5, -90, -36.87, 6);
            var bottom = ArcPoints(lo, -hsize * 1.5, hsize * 2.5, 36.87, 90, 6);
            var back = ArcPoints(lo - hsize * 1.5, 0, hsize * 1.8, 33.69, -33.69, 6);
            var pts = new double[top.Length + bottom.Length + back.Length];
            top.CopyTo(pts, 0);
            bottom.CopyTo(pts, top.Length);
            back.CopyTo(pts, top.Length + bottom.Length);
            return pts;
        }
    }
}
