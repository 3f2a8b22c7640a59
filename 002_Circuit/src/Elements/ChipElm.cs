using System;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements
{
	/// <summary>
	/// A chip: a box with pins. Each output pin is a voltage source from ground, each input pin
	/// reads its voltage against a threshold and loads its node with a high input resistance. In
	/// every step the inputs are read, <see cref="execute"/> works out the outputs, and the
	/// outputs are driven.
	/// </summary>
	/// <remarks>
	/// Pins sit on a 16-unit grid around the box whose top-left corner is (x, y): a west pin at
	/// position p is at (x, y + 16p), an east pin at (x + 16(sizeX + 1), y + 16p), a north pin at
	/// (x + 16(p + 1), y - 16) and a south pin at (x + 16(p + 1), y + 16 sizeY).
	/// </remarks>
	public abstract class ChipElm : CircuitElm
	{
		public const int SIDE_N = 0;
		public const int SIDE_S = 1;
		public const int SIDE_W = 2;
		public const int SIDE_E = 3;

		/// <summary>
		/// Resistance from an input pin to the chip's ground, so that an open input still has a
		/// voltage.
		/// </summary>
		protected const double InputResistance = 1e7;

		protected int sizeX = 2, sizeY = 2;
		protected string label;
		protected bool needsShortcut;

		/// <summary>
		/// Levels of the input pins and the output pins, in pin order, for chips that work on
		/// levels rather than on pins.
		/// </summary>
		protected bool[] inputs = new bool[0], outputs = new bool[0];

		protected ChipElm() : this(null, 0, 0, 0, 0, 0)
		{
		}

		protected ChipElm(CirSim sim, int xa, int ya, int xb, int yb, int f) : base(sim, xa, ya, xb, yb, f)
		{
		}

		/// <summary>
		/// Builds the pins; a chip with nothing of its own has none.
		/// </summary>
		protected override void CreatePins()
		{
			pins = new Pin[0];
		}

		/// <summary>
		/// Creates n pins, the first half on the west side and the rest on the east side, spaced
		/// by the given number of grid steps (one when 0). All are inputs until marked.
		/// </summary>
		protected void createPins(int n, int spacing, double offset)
		{
			int west = (n + 1) / 2;
			int step = spacing <= 0 ? 1 : Math.Max(1, spacing / 16);
			pins = new Pin[n];
			for (int i = 0; i != n; i++)
				pins[i] = i < west ? new Pin(i * step, SIDE_W, "") : new Pin((i - west) * step, SIDE_E, "");
			sizeY = Math.Max(sizeY, west * step);
		}

		protected virtual void execute()
		{
		}

		protected virtual string ChipLabel => label ?? DescriptionText;

		protected virtual double GroundVoltage => 0;

		protected virtual double MinTrueDifferentialVoltage => 2.5;

		protected virtual double DefaultMaxInputVoltage => 5;

		protected virtual bool WarnIfOverMaxInput => false;

		/// <summary>
		/// The voltage a high output drives.
		/// </summary>
		protected virtual double HighVoltage => 5;

		public override int NPostCount => pins?.Length ?? 0;

		public override CircuitPoint Post(int i) => pins[i].pos;

		public override int TotalExtVoltageSources => pins.Count(p => p.Output);

		public override bool HasGroundConnection(int n) => pins[n].Output || !pins[n].Bidirectional;

		public override bool GetConnection(int n1, int n2) => false;

		public override void UpdatePoints()
		{
			base.UpdatePoints();
			foreach (var p in pins)
			{
				switch (p.side)
				{
					case SIDE_W: p.pos.X = x; p.pos.Y = y + p.position * 16; break;
					case SIDE_E: p.pos.X = x + (sizeX + 1) * 16; p.pos.Y = y + p.position * 16; break;
					case SIDE_N: p.pos.X = x + (p.position + 1) * 16; p.pos.Y = y - 16; break;
					case SIDE_S: p.pos.X = x + (p.position + 1) * 16; p.pos.Y = y + sizeY * 16; break;
				}
			}
		}

		/// <summary>
		/// The chip's box, a lead from each pin to it in the pin's voltage with the pin's name
		/// inside, and the chip's label in the middle.
		/// </summary>
		protected override void draw(CrossGraphics.IGraphics g)
		{
			int right = x + (sizeX + 1) * 16, bottom = y + Math.Max(sizeY, 1) * 16;
			for (int i = 0; i != pins.Length; i++)
			{
				var p = pins[i];
				int dx = p.side == SIDE_W ? 8 : p.side == SIDE_E ? -8 : 0, dy = p.side == SIDE_N ? 8 : p.side == SIDE_S ? -8 : 0;
				setVoltageColor(g, volts[i]);
				g.DrawLine(p.pos.X, p.pos.Y, p.pos.X + dx, p.pos.Y + dy);
				if (string.IsNullOrEmpty(p.text))
					continue;
				g.SetColor(CirSim.whiteColor);
				g.setFont(pinNumberFont);
				var size = g.MeasureString(p.text);
				g.DrawString(p.text, p.side == SIDE_E ? p.pos.X - 10 - size.x : p.pos.X + (p.side == SIDE_W ? 10 : -size.x / 2), p.pos.Y + size.y / 2 + dy * 2);
			}
			g.SetColor(CirSim.whiteColor);
			g.DrawRect(x + 8, y - 8, right - x - 16, bottom - y);
			g.setFont(unitsFont);
			drawCenteredText(g, ChipLabel, (x + right) / 2, (y - 8 + bottom - 8) / 2, true, false);
			setBbox(x, y - 16, right, bottom);
		}

		public override void setVoltageSource(int n, int v)
		{
			foreach (var p in pins)
				if (p.Output && n-- == 0)
				{
					p.voltSource = v;
					return;
				}
		}

		public override void setCurrent(int vs, double c)
		{
			foreach (var p in pins)
				if (p.Output && p.voltSource == vs)
					p.current = c;
		}

		public override void stamp()
		{
			for (int i = 0; i != pins.Length; i++)
			{
				if (pins[i].Output)
					Simulation.StampVoltageSource(0, nodes[i], pins[i].voltSource);
				else if (!pins[i].Bidirectional)
					Simulation.StampResistor(0, nodes[i], InputResistance);
			}
		}

		public override void doStep()
		{
			int ni = 0, no = 0;
			if (inputs.Length != pins.Count(p => !p.Output) || outputs.Length != TotalExtVoltageSources)
			{
				inputs = new bool[pins.Count(p => !p.Output)];
				outputs = new bool[TotalExtVoltageSources];
			}
			for (int i = 0; i != pins.Length; i++)
			{
				var p = pins[i];
				if (!p.Output)
					inputs[ni++] = p.State = volts[i] - GroundVoltage > MinTrueDifferentialVoltage;
				else
					outputs[no++] = p.State;
			}
			var before = (bool[])outputs.Clone();
			execute();
			no = 0;
			foreach (var p in pins)
			{
				if (!p.Output)
					continue;
				if (outputs[no] != before[no])
					p.State = outputs[no];
				no++;
				p.Drive();
			}
		}

		public override void reset()
		{
			base.reset();
			foreach (var p in pins)
				p.reset();
		}

		public override double getCurrent() => pins.Length > 0 ? pins[0].current : 0;

		public override void getInfo(string[] arr)
		{
			arr[0] = ChipLabel;
			int a = 1;
			for (int i = 0; i != pins.Length && a < arr.Length; i++)
			{
				var p = pins[i];
				if (string.IsNullOrEmpty(p.text))
					continue;
				arr[a++] = p.text + " = " + (p.Output ? (p.State ? "high" : "low") : getVoltageText(volts[i]));
			}
		}

		/// <summary>
		/// One pin of a chip: where it sits, whether it is an output, and its logic level.
		/// </summary>
		public class Pin
		{
			public CircuitPoint pos = new CircuitPoint();
			public int position;
			public int side;
			public string text;

			public bool Output;
			public bool Bidirectional;
			public bool hiz, send, setValue, inputMode, outputVal;

			/// <summary>
			/// A level the chip latches apart from <see cref="State"/>, which drives an output
			/// when set.
			/// </summary>
			public bool value;
			public int voltSource;
			public double current;

			internal CircuitElm elm;
			internal int index;
			bool _state;

			public Pin(int pos, int side, string text)
			{
				position = pos;
				this.side = side;
				this.text = text;
			}

			/// <summary>
			/// The logic level. Setting an output's level drives it at once.
			/// </summary>
			public bool State
			{
				get => _state;
				set
				{
					_state = value;
					if (Output)
						Drive();
				}
			}

			/// <summary>
			/// The voltage at the pin. Setting it drives an output at that voltage.
			/// </summary>
			public double Voltage
			{
				get => elm?.getPostVoltage(index) ?? 0;
				set
				{
					if (Output && elm?.Simulation != null && elm.SimulationNodes != null)
						elm.Simulation.UpdateVoltageSource(0, elm.SimulationNodes[index], voltSource, value);
				}
			}

			/// <summary>
			/// The pin's node, as a one-entry array.
			/// </summary>
			public int[] nodes => new[] { elm.SimulationNodes[index] };

			public PostData Post => new PostData(elm.SimulationNodes[index], Voltage);

			internal void Drive()
			{
				var chip = elm as ChipElm;
				double low = chip?.GroundVoltage ?? 0;
				Voltage = _state ? low + (chip?.HighVoltage ?? 5) : low;
			}

			/// <summary>
			/// Flips the level; with force set, an input is flipped too.
			/// </summary>
			public void Toggle(bool force)
			{
				if (Output || force)
					State = !_state;
			}

			public void reset()
			{
				_state = false;
				current = 0;
			}
		}

		/// <summary>
		/// The node of a post and its voltage.
		/// </summary>
		public readonly struct PostData
		{
			public readonly int Node;
			public readonly double Volts;

			public PostData(int node, double volts)
			{
				Node = node;
				Volts = volts;
			}
		}

		/// <summary>
		/// An output that drives any voltage, not only the two logic levels. It sits where the
		/// chip places it, not on a side.
		/// </summary>
		public class AnalogOutPin : Pin
		{
			public AnalogOutPin(ChipElm chip) : base(0, -1, "out")
			{
				elm = chip;
				Output = true;
			}
		}
	}

	/// <summary>
	/// The side of a chip a pin sits on.
	/// </summary>
	public enum Side
	{
		North = ChipElm.SIDE_N,
		South = ChipElm.SIDE_S,
		West = ChipElm.SIDE_W,
		East = ChipElm.SIDE_E,
	}

	/// <summary>
	/// A chip pin described by properties, for chips that build their pin table with object
	/// initialisers. Each property is another name for what the pin already holds: Side for side,
	/// Index for position, IsOutput for Output, Name for text.
	/// </summary>
	public class PinInfo : ChipElm.Pin
	{
		/// <summary>
		/// The levels a pin's left and right marks can show.
		/// </summary>
		public static class Level
		{
			public const int NA = -1;
			public const int Low = 0;
			public const int High = 1;
			public const int Open = 2;
		}

		public PinInfo() : base(0, ChipElm.SIDE_W, "")
		{
		}

		public Side Side { get => (Side)side; set => side = (int)value; }
		public int Index { get => position; set => position = value; }
		public bool IsOutput { get => Output; set => Output = value; }
		public string Name { get => text; set => text = value; }

		/// <summary>
		/// A shorter label for a narrow drawing; the name is kept when KeepName is set.
		/// </summary>
		public string Shortname { get; set; }
		public bool KeepName { get; set; }

		/// <summary>
		/// Drawn with an inverting bubble.
		/// </summary>
		public bool Bubble { get; set; }

		/// <summary>
		/// An input held low through a resistance when nothing drives it.
		/// </summary>
		public bool Pulldown { get; set; }

		/// <summary>
		/// The pin is the reference the chip's outputs are measured from.
		/// </summary>
		public bool IsOutputReferenced { get; set; }

		public Color PostColor { get; set; }

		/// <summary>
		/// The level marks drawn left and right of the pin, one of <see cref="Level"/>.
		/// </summary>
		public int LState { get; set; } = Level.NA;
		public int RState { get; set; } = Level.NA;
	}

	public static class PinExtensions
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetPwmVoltage (this IBoardPin pin, double simTime, double newFrequency, double dc)
		{
			pin.SetPwmVoltage (simTime, newFrequency, dc);
		}
    }
    public class CounterElm : ChipElm
{
	public CounterElm() : base()
	{

	}

	public CounterElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : this()
	{
		Place(sim, xa, ya, xb, yb, f);
	}

	public override int GetTypeId() => 414;

	int counter;
    const int FLAG_ENABLE = 2;

    /// <summary>
    /// The count, 0-15.
    /// </summary>
    public int Count => counter;

    public override void reset()
    {
        base.reset();
        counter = 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void CreatePins()
    {

        int i = 0;
        pins = new Pin[2];
        pins[i++] = new Pin(0, SIDE_W, "");
        pins[i] = new Pin(0, SIDE_E, "Q");
        pins[i].Output = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void execute()
    {

        // The count advances only while pin 0 is low and wraps within 0–15, so 15 goes to 0.
        if (!pins[0].State)
            counter = (counter + 1) & 15;
        // Q shows only bit 0 of the count, so it toggles on every advance.
        pins[1].State = (counter & 1) == 1;
    }

    public override string DescriptionText => "counter";

    public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Counter_(digital)";

}

public class CrystalOscillatorElm : CircuitElm
{
    double seriesFrequency;
    double shuntCapacitance;
    double motionCapacitance;
    double qualityFactor;
    const double shuntResistance = 1;
    double motionInductance;
    double motionResistance;
    readonly Inductor ind;
    readonly Capacitor cap;
    readonly Capacitor cap0;
    bool useBackEuler;
    CircuitPoint[] plate1;
    CircuitPoint[] plate2;
    CircuitPoint[] box;
	public CrystalOscillatorElm(): base()
	{
        ind = new Inductor(this);
        cap = new Capacitor(this);
        cap0 = new Capacitor(this);
        useBackEuler = false;
    }

    /// <summary>
    /// Reads the shunt capacitance, series frequency, motion capacitance and quality factor.
    /// </summary>
    public CrystalOscillatorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : this()
    {
        Place(sim, xa, ya, xb, yb, f);
        setEditValue(-1, null);
        if (st != null && st.hasMoreTokens())
        {
            shuntCapacitance = st.nextDouble();
            seriesFrequency = st.nextDouble();
            motionCapacitance = st.nextDouble();
            qualityFactor = st.nextDouble();
        }
    }

    public override int GetTypeId() => 415;

    const int FLAG_SMALL = 1;

    /// <summary>
    /// Node 2 lies between the motion resistance and inductance, node 3 between the inductance
    /// and the motion capacitance.
    /// </summary>
    public override int GetInternalNodeCount() => 2;

    public override string dump() => base.dump() + " " + dumpValue(shuntCapacitance) + " " + dumpValue(seriesFrequency) + " " + dumpValue(motionCapacitance) + " " + dumpValue(qualityFactor);

    const double MinFrequency = 1e-18,
        MinCapacitance = 1e-18,
        MinQualityFactor = 1;

    public override double MinSimBandwidth => seriesFrequency;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void CalculateModelParams()
    {
        // limit capacitance and frequencies to avoid singularities and strange behavior
        if (shuntCapacitance < MinCapacitance) shuntCapacitance = MinCapacitance;
        if (seriesFrequency < MinFrequency) seriesFrequency = MinFrequency;
        if (qualityFactor < MinQualityFactor) qualityFactor = MinQualityFactor;

        double omegaSeries = 2 * Math.PI * seriesFrequency;

        // Series branch from the resonance condition ω²·Lm·Cm = 1. With the defaults (32768 Hz, Cm
        // = 3.1699e-15 F), ω ≈ 205887 rad/s, so Lm ≈ 1 / (4.239e10 · 3.1699e-15) ≈ 7442 H.
        motionInductance = 1 / (Math.Pow(omegaSeries, 2) * motionCapacitance);

        // Rm = sqrt(Lm/Cm)/Q. With the defaults, sqrt(7442 / 3.1699e-15) ≈ 1.53e9 Ω, and dividing
        // by Q = 50 gives about 3.06e7 Ω. That is below the 1e9 cap that follows.
        motionResistance = Math.Sqrt(motionInductance / motionCapacitance) / qualityFactor;

        // check for very high motion resistance: cancel motion branch and leave inductor and resistor in series
        // retaining elements for the sake of retaining element count
        if (motionResistance > 1e9)
        {
            motionResistance = 1e9;
            motionInductance = 1;
            shuntCapacitance = 1;
            ind.Setup(1, 0);
            ind.Setup(1, 0);
            cap.Setup(1, false);
        }
        else
        {
            ind.Setup(motionInductance, 0);
            cap.Setup(motionCapacitance, false);
        }

        // compute transient simulation parameters
        if (!useBackEuler)
        {
            // The capacitors start their steps in startIteration, once stamped.
            cap0.Setup(shuntCapacitance, false);
            return;
        }
        // is timestep change, re-stamp matrix and re-compute
        if (Circuit.SimTime == 0)
            Simulation.converged = false;

        cap0.Setup(shuntCapacitance, false);
    }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void reset() {
		CalculateModelParams();
		ind.reset();
		cap.Reset();
		cap0.Reset();
	}

    /// <summary>
    /// The Butterworth-Van Dyke model: the motion branch (resistance from post 0 to node 2,
    /// inductance on to node 3, capacitance on to post 1) beside the shunt capacitance from
    /// post 0 to post 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void stamp()
    {
        // Parameters are recomputed on every stamp, so edits take effect at the next matrix build.
        CalculateModelParams();
        Simulation.StampResistor(nodes[0], nodes[2], motionResistance);
        ind.Stamp(nodes[2], nodes[3]);
        cap.Stamp(Simulation, nodes[3], nodes[1]);
        cap0.Stamp(Simulation, nodes[0], nodes[1]);
    }

    /// <summary>
    /// The current into post 0: the motion branch's and the shunt capacitance's.
    /// </summary>
    public override void calculateCurrent()
    {
        ind.SetNodeVoltage(volts[2] - volts[3]);
        cap.SetNodeVoltages(volts[3], volts[1]);
        cap0.SetNodeVoltages(volts[0], volts[1]);
        current = ind.Current + cap0.Current;
        // Power is reported as zero only while the shunt capacitance sits exactly at its 1e-18
        // floor.
        if (shuntCapacitance != MinCapacitance)
            power = motionResistance * current * current;
        else
            power = 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void doStep()
    {
        ind.DoStep(volts[2] - volts[3]);
        cap.DoStep(Simulation, nodes[3], nodes[1]);
        cap0.DoStep(Simulation, nodes[0], nodes[1]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void startIteration()
    {
        ind.startIteration(volts[2] - volts[3]);
        cap.StartIteration();
        cap0.StartIteration();
        if (!useBackEuler)
        {
            double voltdiff = volts[1] * motionResistance;
            // If −voltdiff/v0 is very negative, c underflows to 0. That case, or a zero
            // resistance, marks the step as not converged so the solver iterates again.
            double c = Math.Exp(-voltdiff / cap.v0);
            double resistance = (1 - c) * cap.v0 / (current * (voltdiff + cap.v0));

            // fail if timestep too large or capacitor resistance too small
            if (c == 0 || resistance == 0)
                Simulation.converged = false;
        }
    }

    public override void setNodeVoltage(int n, double c)
    {
        volts[n] = c;
        calculateCurrent();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdatePoints()
    {
        base.UpdatePoints();    // call parent class to get x2, y2

        // orientation and side are −1, 0 or +1 and give the sign of the vertical and horizontal
        // extent.
        int orientation = (y2 > y ? 1 : y2 < y ? -1 : 0);
        int side = (x2 > x ? 1 : x2 < x ? -1 : 0);

        // yMax is the element length, and xMax (a third of it) is the sideways reach of the
        // plates.
        int yMax = (int)Math.Sqrt((x2 - x) * (x2 - x) + (y2 - y) * (y2 - y));
        int xMax = yMax / 3;
        int plate1Length, plate2Length, lineOffset;
        if (_flags.HasFlag(FLAG_SMALL))
        {
            // With yMax = 60 the small form gives plates of 24 and 40. The normal form gives 25
            // (integer division of 1020/40) and 30.
            plate1Length = yMax * 2 / 5;
            plate2Length = yMax * 2 / 3;
            lineOffset = 8;
        }
        else
        {
            plate1Length = yMax * 17 / 40;
            plate2Length = yMax * 20 / 40;
            lineOffset = 10;
        }

        // Each plate is centred on the element. For a 25 px plate on a 60 px element, the ends sit
        // at fractions (1 − 25/60)/2 ≈ 0.292 and 0.708.
        plate1 = new[] {
            interpPoint(x ,y , x + (1-orientation) * xMax, y + orientation * xMax, (1.0 - plate1Length/(double)yMax)/2),
            interpPoint(x ,y , x + (1+orientation) * xMax, y + orientation * xMax, (1.0 + plate1Length/(double)yMax)/2)
        };
        plate2 = new[] {
            interpPoint(x ,y , x + (1-orientation) * xMax, y + orientation * xMax, (1.0 - plate2Length/(double)yMax)/2),
            interpPoint(x ,y , x + (1+orientation) * xMax, y + orientation * xMax, (1.0 + plate2Length/(double)yMax)/2)
        };

        box = new[] {
            interpPoint(x, y, x2 - lineOffset*orientation, y2 - lineOffset*orientation, 0.0), // top
            interpPoint(x, y, x2 - lineOffset*orientation, y2 - lineOffset*orientation, 0.5), // bottom
            interpPoint(x, y, x, y + yMax/2*orientation, 0.5),
            interpPoint(x2, y2, x2 + lineOffset*side, y2, 0.5),
            interpPoint(x2, y2, x2 + lineOffset*side, y2, 0.0),
            interpPoint(x2, y2, x2, y2, 0.0),
        };
    }

    public override string DescriptionText => Strings.Localize("crystal");
	
	public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Crystal_oscillator";

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void draw(CrossGraphics.IGraphics g) {
		g.DrawPolyline(Color.Gray, g.LineWidth, plate1[0], plate1[1]);
		g.DrawPolyline(Color.Gray, g.LineWidth, plate2[0], plate2[1]);
		g.DrawPolyline(Color.Gray, g.LineWidth, box[0], box[1], box[2]);
		g.DrawPolyline(Color.Gray, g.LineWidth, box[3], box[4], box[5]);
		
		int startArrow = double.IsNegative(current) ? 5 : 0;
		const int arrowScale = 6;
		// An element along an axis has one of dx, dy zero, which both divisions must skip.
		double arrowDx = (dy == 0 || dx == 0) ? arrowScale : arrowScale * -dy / dx , arrowDy = (dx == 0 || dy == 0) ? arrowScale : arrowScale * dx / dy;
		g.DrawLine(Color.Gray, (int)(box[startArrow + 1].X + arrowDx), (int)(box[startArrow + 1].Y + arrowDy), box[startArrow + 1].X, box[startArrow + 1].Y);
		g.DrawLine(Color.Gray, (int)(box[startArrow + 2].X + arrowDx), (int)(box[startArrow + 2].Y + arrowDy), box[startArrow + 2].X, box[startArrow + 2].Y);
		g.DrawLine(Color.Gray, (int)(box[2 - startArrow].X + arrowDx), (int)(box[2 - startArrow].Y + arrowDy), box[2 - startArrow].X, box[2 - startArrow].Y);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void getInfo(string[] arr)
	{
		// This uses the series combination C0·Cm/(C0+Cm) of the shunt and motion capacitances
		// together with Lm.
		double seriesResonantFrequency = 1 / (2*Math.PI * Math.Sqrt((motionInductance * shuntCapacitance * motionCapacitance) / (shuntCapacitance + motionCapacitance)));
		arr[0] = (Circuit.SimIsRunning || Circuit.HasError) ?
					Strings.Localize("crystal oscillator (dynamic) - ") + shuntCapacitance + Strings.Localize("F shunt cap") : Strings.Localize("crystal oscillator (stasis) - ") + shuntCapacitance + Strings.Localize("F shunt cap");
		arr[1] = VoltageText("Vcc", volts[3]);
		arr[2] = Strings.Localize("Iathrough") + " = " + getCurrentText(current);
		arr[3] = FrequencyText("series resonant Fr", seriesResonantFrequency);
		arr[4] = FrequencyText("series freq", seriesFrequency);
		arr[5] = "Rm = " + getUnitText(motionResistance, Strings.Localize("Ω"));
		arr[6] = "Lm = " + getUnitText(motionInductance, Strings.Localize("H"));
		arr[7] = "Cm = " + getUnitText(motionCapacitance, Strings.Localize("F"));
		arr[8] = "Q = " + qualityFactor;
	}

	public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Shunt capacitance", shuntCapacitance) { UnitText = "F" },
	    new EditInfo("Series frequency", seriesFrequency) { UnitText = "Hz" }, new EditInfo("Motion capacitance", motionCapacitance) { UnitText = "F" },
	    new EditInfo("Quality factor", qualityFactor));

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void setEditValue(int n, EditInfo ei) {
		switch (n) {
			case 0:
				shuntCapacitance = ei.Value;
				break;
			case 1:
				seriesFrequency = ei.Value;
				break;
			case 2:
				motionCapacitance = ei.Value;
				break;
			case 3:
				qualityFactor = ei.Value;
				break;
			// Any index outside 0–3 loads the default set: a 32768 Hz crystal with Q = 50.
			default:
				qualityFactor = 50;
				seriesFrequency = 32768;
				motionCapacitance = 3.1699e-15;
				shuntCapacitance = 3e-12;
				break;
		}
		// Any edit other than the shunt capacitance puts the element on the path where
		// useBackEuler is false.
		if (n != 0)
			useBackEuler = false;
	}
}
public class CurrentElm : WaveformElm
{
    public CurrentElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
    {
        if (st == null)
            maxValue = .01;
    }

    public override int GetTypeId() => 'i';

    public override bool IsIndependentSource => true;

    CrossGraphics.Polygon arrow = null!;
    CircuitPoint ashaft1;
    CircuitPoint ashaft2;
    CircuitPoint center;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdatePoints()
    {
        base.UpdatePoints();
        CalcArrow(point1, point2, out arrow, out ashaft1, out ashaft2, out center);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void DrawDC(CrossGraphics.IGraphics g)
    {
        DrawArrow(g, arrow, ashaft1, ashaft2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void DrawWaveformInterior(CrossGraphics.IGraphics g)
    {
        g.DrawPolygon(Color.Gray, g.LineWidth, false, 0.0f, arrow);
    }

    public override string DescriptionText => Strings.Localize("current");

    public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Current_source";

    public override bool IsPolarityReversible => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void stamp()
    {
        // A DC source is stamped once with its current; any other waveform is stamped in each
        // step.
        if (IsDC)
            Simulation.StampCurrentSource(nodes[0], nodes[1], getVoltage());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void doStep()
    {
        base.doStep();
        // The base step runs first, so the source value refreshed here is the one for this step.
        if (!IsDC)
            Simulation.StampCurrentSource(nodes[0], nodes[1], getVoltage());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void getInfo(string[] arr)
    {
        // A waveform other than DC switches the label to an RMS reading.
        arr[0] = IsDC ? Strings.Localize("I") : Strings.Localize("I(rms)");
        getBasicInfo(arr, 1);
        // The reading is shown with its sign flipped relative to the stored current.
        arr[3] = $"{Strings.Localize("I")} = {getCurrentDText(-current)}";
        // For DC, arr[4] is left as the caller supplied it.
        if (!IsDC)
            arr[4] = $"I(avg) = {getCurrentDText(bias)}";
    }

    public override string RmsUnits => "A";

    public override void calculateCurrent() => current = getVoltage();
}
public class DCMotorElm : CircuitElm
{
    double _nomivalVoltage,
            _freeRunningRPM,
            _freeRunningCurrent,
            _freeRunningVel,
            _stallTorqueOzIn,
            _stallCurrent,
            _inductance,
            _inertia,
            _kphi,
            _resistance,
            _angularFriction;

    Inductor _ind;
    double _torque, _angularVel;

    CircuitPoint _center, _top, _bottom;

	public DCMotorElm(): base()
	{
        _nomivalVoltage = 12;
        _freeRunningRPM = 10000;
        _freeRunningCurrent = 0.2;
        _angularVel = 0;
        _stallTorqueOzIn = 1;
        _stallCurrent = 10;
        _inertia = 1.4e-4;
        _inductance = 1e-3;
        _angularFriction = 0;
        _ind = new Inductor(this);

    }

    /// <summary>
    /// Reads the nominal voltage, free-running speed and current, stall torque and current,
    /// inertia and inductance.
    /// </summary>
    public DCMotorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : this()
    {
        Place(sim, xa, ya, xb, yb, f);
        if (st != null && st.hasMoreTokens())
        {
            _nomivalVoltage = st.nextDouble();
            _freeRunningRPM = st.nextDouble();
            _freeRunningCurrent = st.nextDouble();
            _stallTorqueOzIn = st.nextDouble();
            _stallCurrent = st.nextDouble();
            _inertia = st.nextDouble();
            _inductance = st.nextDouble();
        }
        _ind.Setup(_inductance, 0);
    }

    public override int GetTypeId() => 416;

    /// <summary>
    /// The rotor has two pole pairs, drawn north and south.
    /// </summary>
    const int TOTAL_POLES = 4;
    static readonly Color COLOR_N = Color.Red, COLOR_S = Color.Blue;
    readonly CircuitPoint[] xpoints = { new CircuitPoint(), new CircuitPoint(), new CircuitPoint() };

    public override string dump() => base.dump() + " " + dumpValue(_nomivalVoltage) + " " + dumpValue(_freeRunningRPM) + " " + dumpValue(_freeRunningCurrent) + " " + dumpValue(_stallTorqueOzIn) + " " + dumpValue(_stallCurrent) + " " + dumpValue(_inertia) + " " + dumpValue(_inductance);

    public override string DescriptionText => Strings.Localize("dc motor");

    public override string WikipediaUrl => "https://en.wikipedia.org/wiki/DC_motor";

    #region Model parameters
    void CalculateModelParams()
    {
        static double RpmToRads(double velocity) => velocity * 2 * Math.PI / 60;

        // With the default 10000 rpm this is about 1047.2 rad/s.
        _freeRunningVel = RpmToRads(_freeRunningRPM);
        // With the defaults, 12 · 0.9 / 0.2 = 54 Ω. So at free running, 90% of the nominal voltage
        // drops across the winding resistance.
        _resistance = (_nomivalVoltage * 0.9) / _freeRunningCurrent;
        // The remaining 10% is the back-EMF at free-running speed. With the defaults, |12 −
        // 0.2·54| / 1047.2 rad/s = 1.2 / 1047.2 ≈ 1.146e-3 V·s/rad.
        _kphi = Math.Abs(_nomivalVoltage - _freeRunningCurrent * _resistance) / _freeRunningVel;
        _torque = _stallTorqueOzIn / 141.612;  // taken from ohm3 implementation

        // instant feedback resolver
        _angularFriction = _torque / _stallCurrent;

        // Every recalculation stops the rotor, so any edit restarts the motor from rest.
        _angularVel = 0;
    }
    #endregion

    /// Simulation
    #region Simulation overrides
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void reset()
    {
        base.reset();
        CalculateModelParams();
        _ind.reset();
    }
    public double BackEmf => _kphi * _angularVel;

    void SimulateMechanics()
    {
        _ = _ind ?? throw new ArgumentNullException(nameof(_ind), $"Make sure {nameof(reset)} is called before you call the TimeStep");

        // torque calculation
        double tTorque = _ind.Current * _kphi;
        // net torque calculation now with additional angular friction based resistance.
        double netTorque = tTorque - Math.Abs(_angularVel) * _angularFriction;

        // ang accel (Torque = J*angularAccel)
        double angularAccel = netTorque / _inertia;
        // This is an explicit Euler step, taken once for each time step (see startIteration).
        _angularVel += angularAccel * Circuit.SimTimeStep;
    }

    public override void calculateCurrent() => current = _ind.CalcCurrent(volts[0] - volts[1], Circuit.SimTimeStep, BackEmf);

    public override void stamp()
    {
        // Stamp our inductor (+ back-emf).
        _ind.Stamp(nodes[0], nodes[1]);
    }

    public override void doStep() => _ind.DoStep(volts[0] - volts[1]);

    public override void startIteration()
    {
        // simulate mechanical model
        // The rotor turns once a time step.
        SimulateMechanics();
        // Below 0.001 rad/s the motor counts as stopped.
        if (Math.Abs(_angularVel) < 0.001)
        { // .. and if the motor is not turning,
          // apply our voltage fully, because we don't
          // have back-emf yet.
            _ind.ForceRThen();
        }
        else
        {
            // ..otherwise use estimated motor resistance from free running
            // current, nominal voltage and free running speed..
            _ind.ForceRThen(_resistance);
        }
    }
    #endregion

    #region UI
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdatePoints()
    {
        // The motor has a fixed vertical length of three grid units below its start point,
        // whatever the drag.
        point2 = new CircuitPoint(
            x,
            y + (Circuit?.GridSize ?? 8) * 3);
        calcLeads((Circuit?.GridSize ?? 8) * 2);

        _center = interpPoint(point1, point2, .5);
        _top = interpPoint(point1, point2, .7);
        _bottom = interpPoint(point1, point2, .3);
    }
    long _lastDrawTime;
    double _lastDrawAngle;
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void draw(CrossGraphics.IGraphics g)
    {
        const int cols = 4;
        const double aoff = Math.PI / 8;
        const double gapangle = 1.5 * Math.PI / cols;
        const double colwidth = 2 * Math.PI / cols;
        int radius = (y == y2) ? Math.Abs(x2 - x) / 2 : Math.Abs(y - y2) / 2;
        CircuitPoint top = new((int)(_center.X + radius * Math.Cos(_lastDrawAngle + aoff)), (int)(_center.Y + radius * Math.Sin(_lastDrawAngle + aoff)));

        g.DrawLine(Color.Gray, point1.X, point1.Y, x2, y2);

        g.DrawCircle(Color.Gray, g.LineWidth, _center.X, _center.Y, radius);

        for (int i = 0; i != TOTAL_POLES / 2; i++)
        {
            double a = _lastDrawAngle + aoff + i * colwidth;
            double r1 = a + aoff,
                   r2 = a + colwidth - gapangle - aoff;
            g.DrawArc(COLOR_N, g.LineWidth, _center.X - radius, _center.Y - radius, 2 * radius, 2 * radius, r1, r2);
            g.DrawArc(COLOR_S, g.LineWidth, _center.X - radius, _center.Y - radius, 2 * radius, 2 * radius, r1 + Math.PI, r2);
        }

        g.DrawPolyline(Color.Gray, g.LineWidth, point1, _top);
        g.DrawPolyline(Color.Gray, g.LineWidth, point2, _bottom);

        var now = DateTime.Now;
        // This uses wall-clock time between frames, not simulation time. The first frame after
        // creation advances by zero.
        double timeStep = (_lastDrawTime == 0) ? 0 : (now.Ticks - _lastDrawTime) / (double)TimeSpan.TicksPerSecond;
        // The drawn rotation runs at twice the simulated speed. For example, at 1047 rad/s and a
        // 1/60 s frame, delta ≈ 34.9 rad.
        double delta = _angularVel * timeStep * 2;
        xpoints[0].X = top.X;
        xpoints[0].Y = top.Y;
        xpoints[1].X = (int)(_center.X + radius * Math.Cos((_lastDrawAngle + Math.PI / 2))); ;
        xpoints[1].Y = (int)(_center.Y + radius * Math.Sin((_lastDrawAngle + Math.PI / 2)));
        xpoints[2].X = (int)(_center.X + radius * Math.Cos((_lastDrawAngle + Math.PI / 3.5 + (delta * 3 / 5)))); ;
        xpoints[2].Y = (int)(_center.Y + radius * Math.Sin((_lastDrawAngle + Math.PI / 3.5 + (delta * 3 / 5))));

        g.DrawPolyline(Color.Gray, g.LineWidth, top, xpoints[0], xpoints[1], xpoints[2], top);

        _lastDrawTime = now.Ticks;
        // The angle is kept between frames, so the drawing turns continuously across redraws.
        _lastDrawAngle -= delta;
    }
    #endregion

    #region Data
    public override void getInfo(string[] arr) {
		arr[0] = Strings.Localize("motor");
		arr[1] = VoltageText("v", volts[0]);
		arr[2] = Strings.Localize("Current") + " = " + getCurrentText(Circuit.ConvertCurrentIfNeeded(current));
		// Converts rad/s to rpm; 1047.2 rad/s shows as 10000.
		arr[3] = $"{Strings.Localize("RPM")}: {_angularVel * 60 / (2 * Math.PI):F}";
	}

	public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Nominal voltage", _nomivalVoltage) { UnitText = "V" },
	    new EditInfo("Free-running speed", _freeRunningRPM) { UnitText = "rpm" }, new EditInfo("Inertia", _inertia) { UnitText = "kg·m²" },
	    new EditInfo("Stall torque", _stallTorqueOzIn) { UnitText = "oz·in" }, new EditInfo("Free-running current", _freeRunningCurrent) { UnitText = "A" },
	    new EditInfo("Stall current", _stallCurrent) { UnitText = "A" });

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void setEditValue(int n, EditInfo ei) {
		switch (n) {
			case 0:
				_nomivalVoltage = ei.Value;
				break;
			case 1:
				_freeRunningRPM = ei.Value;
				break;
			case 2:
				_inertia = ei.Value;
				break;
			case 3:
				_stallTorqueOzIn = ei.Value;
				break;
			case 4:
				_freeRunningCurrent = ei.Value;
                break;
            case 5:
                _stallCurrent = ei.Value;
                break;
        }
        // This runs for every index, including unlisted ones, so any edit recomputes the model and
        // zeroes the speed.
        CalculateModelParams();
    }
    #endregion
}
public class DacElm : ChipElm
{
	public DacElm(): base()
	{

    }

	public DacElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : this()
	{
		Place(sim, xa, ya, xb, yb, f);
	}

	public override int GetTypeId() => 417;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void CreatePins()
    {
        int i = 0;
        pins = new Pin[5];
        pins[i] = new AnalogOutPin(this);
        // The analog output sits at the element's second endpoint. The four digital inputs are on
        // the west side.
        pins[i].pos = new CircuitPoint(x2, y2);
        i++;

        pins[i++] = new Pin(0, SIDE_W, "");
        pins[i++] = new Pin(1, SIDE_W, "");
        pins[i++] = new Pin(2, SIDE_W, "");
        pins[i++] = new Pin(3, SIDE_W, "");
    }

    public override void doStep()
    {
        int val = 0;

        // Pin 1 is the least significant bit and pin 4 the most significant, giving values 0–15.
        // The levels are read from the pins' voltages: this step replaces ChipElm's, which
        // would have set them.
        for (int i = 0; i < 4; i++)
            if (volts[i + 1] - GroundVoltage > MinTrueDifferentialVoltage)
                val |= 1 << i;

        // Full scale is 15. For example, pins 1 and 4 high give 9, which is 9/15 = 0.6 of the pin
        // maximum.
        pins[0].Voltage = val * HighVoltage / 15.0;
    }

    public override string DescriptionText => "4-bit dac";

    public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Digital-to-analog_converter";

}
public class GroundElm : CircuitElm
{
	public GroundElm(): base()
	{
        // The index is ignored by the override below. This only seeds a tiny negative current.
        setCurrent(-1, -1e-10);
    }

	public GroundElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : this()
	{
		Place(sim, xa, ya, xb, yb, f);
	}

	public override int GetTypeId() => 'g';

	public override int NPostCount => 1;

	/// <summary>
	/// Whether this ground ties its node to node 0 through a source of its own. A ground wired to
	/// one that does adds none, since two such sources would close a loop.
	/// </summary>
	public bool StampsSource { get; set; } = true;

	public override int TotalExtVoltageSources => StampsSource ? 1 : 0;

	public override bool HasGroundConnection(int n) => StampsSource;

	public override double getVoltageDiff() => 0;

    public override string DescriptionText => Strings.Localize("ground");

    public override string WikipediaUrl => "https://en.wikipedia.org/wiki/Ground_(electricity)";

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void draw(CrossGraphics.IGraphics g)
    {
		const int segments = 3;
		int[] segmentLengths = { (int)(Circuit.GridSize * 0.7), (int)(Circuit.GridSize * 0.5), (int)(Circuit.GridSize * 0.3) };

		for (int i = 0; i < segments; i++) {
			// The three bars sit at offsets −4, 6 and 16 px from the end point, across the lead,
			// each shorter than the one before.
			var a = new CircuitPoint();
			var b = new CircuitPoint();
			interpPoint2(point1, point2, a, b, 1 + (i * 10 - 4) / dn, segmentLengths[i] / dn);
			g.DrawLine(Color.Gray, a, b);
		}

		doDots(g);
        setVoltageColor(g, 0);
        // The lead is shortened by (segments − 1) · 10 = 20 px so it stops at the first bar.
        interpPoint(point1, point2, out var lead, out var end, 1 - ((double)(segments - 1) * 10) / dn);
        drawThickLine(g, lead, end);
		drawPosts(g);
    }

    public override void UpdatePoints()
    {
        base.UpdatePoints();
        calcLeads(42);
        // The bars reach 16 past point2, and as far to each side.
        setBbox(point1, point2, 16);
    }

    /// <summary>
    /// All indexes share the single current value.
    /// </summary>
    public override void setCurrent(int x, double c) => current = c;

    public override void stamp()
    {
        // A ground that stamps a source ties its node to node 0 through 0 V.
        if (StampsSource)
            Simulation.StampVoltageSource(0, nodes[0], voltSource, 0);
    }

    public override void getInfo(string[] arr) =>
        arr[0] = Strings.Localize("ground");
}
}
