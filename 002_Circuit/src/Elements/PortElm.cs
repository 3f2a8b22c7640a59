using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A numbered port: where a circuit used as a subcircuit meets the pin of its chip. Start is
    /// the pin number. On its own it carries nothing; it only names the node it sits on.
    /// </summary>
    public class PortElm : CircuitElm
    {
        public int Start;
        string _image;

        public PortElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            if (st != null && st.hasMoreTokens())
            {
                Start = st.nextInt();
                Name = undumpText(st.nextToken());
                _image = st.hasMoreTokens() ? undumpText(st.nextToken()) : null;
            }
        }

        public override int GetTypeId() => 'p';

        public override string dump() => base.dump() + " " + Start + " " + dumpText(Name) + " " + dumpText(_image);

        public override string DescriptionText => "port";

        /// <summary>
        /// A lead from the post to a box with the port's name.
        /// </summary>
        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            SymbolLine(g, 0, 0, dn, 0);
            g.SetColor(CirSim.whiteColor);
            var label = Name ?? Start.ToString();
            var size = g.MeasureString(label);
            g.DrawRect(point2.X - size.x / 2 - 4, point2.Y - size.y / 2 - 2, size.x + 8, size.y + 4);
            drawCenteredText(g, label, point2.X, point2.Y, true);
            setBbox(point1, point2, 16);
        }

        public override int NPostCount => 1;

        public override double getVoltageDiff() => volts[0];

        /// <summary>
        /// The picture shown on the chip's pin for this port, or its name when it has none.
        /// </summary>
        public string GetChipImage() => string.IsNullOrEmpty(_image) ? Name : _image;

        public override void getInfo(string[] arr)
        {
            arr[0] = "port " + Start + (Name != null ? " (" + Name + ")" : "");
            arr[1] = "V = " + getVoltageText(volts[0]);
        }
    }

    /// <summary>
    /// Stops the simulation when the voltage at its post rises past its threshold, and reports
    /// why. Its alerts go to whoever listens to <see cref="Alert"/>.
    /// </summary>
    public class StopElm : CircuitElm
    {
        double _threshold = 2.5;
        bool _triggered;

        public StopElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            if (st != null && st.hasMoreTokens())
                _threshold = st.nextDouble();
        }

        public override int GetTypeId() => 408;

        public override string dump() => base.dump() + " " + dumpValue(_threshold);

        /// <summary>
        /// A lead to an octagon, red once it has stopped the simulation.
        /// </summary>
        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            SymbolLine(g, 0, 0, dn, 0);
            g.SetColor(_triggered ? Circuit.redColor : CirSim.whiteColor);
            var sign = new Polygon();
            for (int i = 0; i != 8; i++)
                sign.addPoint((int)Math.Round(point2.X + 10 * Math.Cos((i + .5) * Math.PI / 4)), (int)Math.Round(point2.Y + 10 * Math.Sin((i + .5) * Math.PI / 4)));
            g.DrawPolygon(sign);
            setBbox(point1, point2, 12);
        }

        public override string DescriptionText => "stop trigger";

        public override int NPostCount => 1;

        public override double getVoltageDiff() => volts[0];

        /// <summary>
        /// Raised with the message and the place of each alert.
        /// </summary>
        public static event Action<string, double, double> Alert;

        public static void PopAlert(string message, double x, double y)
        {
            Alert?.Invoke(message, x, y);
        }

        public override void reset()
        {
            base.reset();
            _triggered = false;
        }

        public override void startIteration()
        {
            if (!_triggered && volts[0] > _threshold)
            {
                _triggered = true;
                Circuit?.Stop("stopped: " + getVoltageText(volts[0]) + " > " + getVoltageText(_threshold), this);
            }
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "stop trigger";
            arr[1] = "V = " + getVoltageText(volts[0]);
            arr[2] = "threshold = " + getVoltageText(_threshold);
            arr[3] = _triggered ? "stopped" : "waiting";
        }
    }

    /// <summary>
    /// A spark gap: it blocks (offResistance) until the voltage across it passes the breakdown
    /// voltage, then conducts (onResistance) until its current falls below the holding current.
    /// </summary>
    public class SparkGapElm : CircuitElm
    {
        double _onResistance = 1e3, _offResistance = 1e9, _breakdown = 1e3, _holdCurrent = .001;
        bool _state;

        public SparkGapElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            if (st != null && st.hasMoreTokens())
            {
                _onResistance = st.nextDouble();
                _offResistance = st.nextDouble();
                _breakdown = st.nextDouble();
                _holdCurrent = st.nextDouble();
            }
        }

        public override int GetTypeId() => 187 + 200;

        public override string dump() => base.dump() + " " + dumpValue(_onResistance) + " " + dumpValue(_offResistance) + " " + dumpValue(_breakdown) + " " + dumpValue(_holdCurrent);

        public override string DescriptionText => "spark gap";

        /// <summary>
        /// Two leads whose arrow tips face each other across the gap.
        /// </summary>
        protected override void draw(IGraphics g)
        {
            double mid = dn / 2;
            setVoltageColor(g, volts[0]);
            SymbolLine(g, 0, 0, mid - 3, 0);
            g.FillPolygon(SymbolPolygon(mid - 3, 0, mid - 9, -4, mid - 9, 4));
            setVoltageColor(g, volts[1]);
            SymbolLine(g, mid + 3, 0, dn, 0);
            g.FillPolygon(SymbolPolygon(mid + 3, 0, mid + 9, -4, mid + 9, 4));
            doDots(g);
            drawPosts(g);
        }

        double Resistance => _state ? _onResistance : _offResistance;

        public override void reset()
        {
            base.reset();
            _state = false;
        }

        public override void calculateCurrent()
        {
            current = (volts[0] - volts[1]) / Resistance;
        }

        public override void startIteration()
        {
            if (Math.Abs(current) < _holdCurrent)
                _state = false;
            if (Math.Abs(volts[0] - volts[1]) > _breakdown)
                _state = true;
        }

        public override void stamp()
        {
            Simulation.StampNonLinear(nodes[0]);
            Simulation.StampNonLinear(nodes[1]);
        }

        public override void doStep()
        {
            Simulation.StampResistor(nodes[0], nodes[1], Resistance);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "spark gap";
            getBasicInfo(arr);
            arr[3] = _state ? "on" : "off";
            arr[4] = "Vbreakdown = " + getVoltageText(_breakdown);
        }
    }

    /// <summary>
    /// Holds a subcircuit's definition, its name and dump, inside a circuit. It has no posts and
    /// is not simulated.
    /// </summary>
    public class SubcircuitHolder : CircuitElm
    {
        public string SubcircuitName;
        public string SubcircuitDump;

        public SubcircuitHolder(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            if (st != null && st.hasMoreTokens())
            {
                SubcircuitName = undumpText(st.nextToken());
                SubcircuitDump = undumpText(st.nextToken());
            }
        }

        public override int GetTypeId() => 410;

        public override string dump() => base.dump() + " " + dumpText(SubcircuitName) + " " + dumpText(SubcircuitDump);

        public override int NPostCount => 0;

        public override void getInfo(string[] arr)
        {
            arr[0] = "subcircuit " + SubcircuitName;
        }
    }
}
