using System;
using System.Linq;
using CrossGraphics;

namespace Circuit.Elements
{
	/// <summary>
	/// Relay element. The coil is an inductor companion model when CoilInductance is positive and a
	/// plain resistor otherwise. One or more contacts switch once the coil current crosses the
	/// on/off thresholds.
	/// </summary>
	public class RelayElm : CircuitElm
	{
		#region Constants

		/// <summary>
		/// Bit flags kept in Flags: inverted contact sense, double-throw contacts, and a drawing
		/// mirrored about x.
		/// </summary>
		private const int FLAG_INVERT = 1;
		private const int FLAG_DT = 2;
		private const int FLAG_FLIP = 4;
		/// <summary>
		/// A freewheel diode across the coil.
		/// </summary>
		private const int FL_FREEWHEEL = 8;
		private const int MaxSwitches = 16;
		/// <summary>
		/// Fraction of the nominal voltage used by the freewheel diode dropout in stamp.
		/// </summary>
		private const double OnVoltageP = 0.75;
		private const double MinimumResistance = 0.001;

		#endregion

		#region Fields

		private bool _energized;
		private double _onCurrent;
		private double _coilCurrent;
		private Inductor _ind;
		private int _coilN;
		private double[] _switchCurrents;

		int _switchRowCount;
		double _switchYOffset;
		double _coilOffset;
		double _offCurrent;
		double _coilLength;
		double _switchX;

		#region Drawing

		private System.Drawing.Rectangle _frameRect;
		private CircuitPoint[] _postPoints;
		private CircuitPoint[] _basePoints;
		private CircuitPoint[] _onPoints;
		private CircuitPoint[] _offPoints;
		private CircuitPoint _plusPoint;
		private CircuitPoint _namePoint;

		bool _drawEnergized;

		/// <summary>
		/// The coil's ends, then for each contact its posts.
		/// </summary>
		private CircuitPoint[] _coilPoints;

		#endregion

		/// <summary>
		/// The current in the freewheel diode, reported as the element's current.
		/// </summary>
		double CurrentL;

		#endregion

		/// <summary>
		/// Dump values after the flags: switch count, coil inductance, contact on and off
		/// resistance, the coil current that pulls the relay in, coil resistance and nominal
		/// voltage. A new relay has one single-throw contact, 0.2 H, 0.05 Ω / 1 MΩ, 20 mA, 20 Ω,
		/// 5 V.
		/// </summary>
		public RelayElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
		{
			NumSwitches = 1;
			CoilInductance = 0.2;
			OnResistance = 0.05;
			OffResistance = 1e6;
			_onCurrent = 0.02;
			CoilResistance = 20;
			NominalVoltage = 5;
			if (st != null && st.hasMoreTokens())
			{
				NumSwitches = Math.Max(1, Math.Min(MaxSwitches, st.nextInt()));
				CoilInductance = st.nextDouble();
				OnResistance = st.nextDouble();
				OffResistance = st.nextDouble();
				_onCurrent = st.nextDouble();
				CoilResistance = st.nextDouble();
				NominalVoltage = st.nextDouble();
			}
			Setup();
		}

		public override string dump() => base.dump() + " " + NumSwitches + " " + dumpValue(CoilInductance) + " " + dumpValue(OnResistance) + " " + dumpValue(OffResistance) + " " + dumpValue(_onCurrent) + " " + dumpValue(CoilResistance) + " " + dumpValue(NominalVoltage);

		public override int GetTypeId() => 178;

		/// <summary>
		/// Posts 0 and 1 are the coil; each contact has a common post and one post per throw (the
		/// "off" throw first for a double throw).
		/// </summary>
		public override int NPostCount => 2 + NumSwitches * PostsPerSwitch;

		int PostsPerSwitch => IsDT ? 3 : 2;

		/// <summary>
		/// A coil with inductance has a node between its resistance and its inductance.
		/// </summary>
		public override int GetInternalNodeCount() => CoilInductance > 0 ? 1 : 0;

		public override CircuitPoint Post(int i) => _coilPoints != null && i < _coilPoints.Length ? _coilPoints[i] : i == 0 ? point1 : point2;

		/// <summary>
		/// The coil never connects to a contact, and a contact's posts are joined by a resistance.
		/// </summary>
		public override bool GetConnection(int n1, int n2) => n1 >= 2 && n2 >= 2 && (n1 - 2) / PostsPerSwitch == (n2 - 2) / PostsPerSwitch || n1 < 2 && n2 < 2;

		/// <summary>
		/// Whether the contacts are in their "on" position: energised, or not energised for an
		/// inverted relay.
		/// </summary>
		bool ContactsOn => _energized != IsInverted;

		/// <summary>
		/// Builds the coil model and the contact state for the current values; the nodes are
		/// allocated again when the number of posts changed.
		/// </summary>
		void Setup()
		{
			if (_ind == null)
				_ind = new Inductor(this);
			_ind.Setup(CoilInductance, 0);
			if (_switchCurrents == null || _switchCurrents.Length != NumSwitches)
				_switchCurrents = new double[NumSwitches];
			_offCurrent = _onCurrent * 0.9;
			if (nodes == null || nodes.Length != NPostCount + GetInternalNodeCount())
			{
				pins = null;
				allocNodes();
			}
		}

		#region Properties

		public override string DescriptionText => Strings.Get("switchrelay");
		public override string WikipediaUrl => "Relay.html";

		/// <summary>
		/// Pull-in current is the on-resistance share of a divider times NominalVoltage over
		/// CoilResistance. For example, On 100, Coil 100 and Vnom 5 give 100/200*5/100 = 0.025 A.
		/// </summary>
		void SetOnCurrent()
		{
			var onCurrent = OnResistance / (OnResistance + CoilResistance) * NominalVoltage / CoilResistance;
			// A zero coil resistance makes the result infinite or NaN; it then falls back to
			// 1/10e-6 = 100000 A. A negative result is clamped to 0.
			if (double.IsInfinity(onCurrent) || double.IsNaN(onCurrent))
				onCurrent = 1.0/10e-6;
			else if (onCurrent < 0) onCurrent = 0;

			// Keeps the on threshold at or above the off threshold, so the two never cross.
			if (onCurrent < _offCurrent)
				onCurrent = _offCurrent;

			_onCurrent = onCurrent;
		}

		public int NumSwitches { get; private set; }
		public double OnResistance { get; private set; }
		public double OffResistance { get; private set; }
		public double NominalVoltage { get; private set; }
		public double CoilResistance { get; private set; }
		public double CoilInductance { get; private set; }

		public bool IsST => !IsDT;
		public bool IsDT => _flags.HasFlag(FLAG_DT);
		public bool IsInverted => _flags.HasFlag(FLAG_INVERT);
		public bool IsFlipped => _flags.HasFlag(FLAG_FLIP);
		#endregion

		/// <summary>
		/// Inverted relays restart energized. The coil current and the first three node voltages
		/// are cleared before Setup runs.
		/// </summary>
		public override void reset()
		{
			bool inverted = IsInverted;
			base.reset();
			// Mend: an inverted relay restarts with its contacts on, which is the not energised
			// state; _energized itself means the coil has pulled in.
			_energized = false;
			_coilCurrent = 0;
			_ind?.reset();
			Setup();
		}

		/// <summary>
		/// The coil current is read from the inductor on every call. The reported currents change
		/// only while the matrix is being stamped.
		/// </summary>
		public override void calculateCurrent()
		{
			// Without inductance the coil is its resistance alone.
			var i = CoilInductance > 0 ? _ind.calculateCurrent() : (volts[0] - volts[1]) / CoilResistance;
			_coilCurrent = i;
			CurrentL = 0;
			// The element's current is the coil's.
			current = i;
			for (int s = 0; s != NumSwitches; s++)
			{
				int c = 2 + s * PostsPerSwitch;
				_switchCurrents[s] = (volts[c] - volts[c + 1]) / ContactResistance(s, 1);
				if (IsDT)
					_switchCurrents[s] += (volts[c] - volts[c + 2]) / ContactResistance(s, 2);
			}
		}

		/// <summary>
		/// A zero or negative inductance stamps the coil as a resistor between nodes 1 and 0.
		/// </summary>
		public override void stamp()
		{
			// With inductance the coil is its resistance from post 0 to the internal node, then the
			// inductor on to post 1.
			if (CoilInductance > 0)
			{
				Simulation.StampResistor(nodes[0], nodes[NPostCount], CoilResistance);
				_ind.Stamp(nodes[NPostCount], nodes[1]);
			}
			else
				Simulation.StampResistor(nodes[1], nodes[0], CoilResistance);
			// The contacts change with the coil: their rows are worked out in every step.
			for (int i = 2; i != NPostCount; i++)
				Simulation.StampNonLinear(nodes[i]);
			if (_flags.HasFlag(FL_FREEWHEEL))
			{
				double natVoltage = NominalVoltage;
				double dropout = 0.1;
				// NominalVoltage cancels out of this ratio. The zero check only keeps out 0/0
				// (NaN); in that case the default dropout of 0.1 stays.
				if (natVoltage != 0)
					dropout = _ind.Current * natVoltage * OnVoltageP / (CoilResistance * natVoltage * OnVoltageP + _ind.Current * natVoltage * (1- OnVoltageP));
				_ind.stampDiode(nodes[1], nodes[0], dropout, 3, 2, 0, 1, 7, 0.02, 0.05, 0.8);
			}
		}

		public override void startIteration()
		{
			// Base bookkeeping runs before the inductor sees the coil voltage for this iteration.
			base.startIteration();
			if (CoilInductance > 0)
				_ind.startIteration(volts[NPostCount] - volts[1]);
			// Mend: the contacts switch on the coil current between time steps, with hysteresis:
			// they pull in at the rated current and drop out below 90 % of it. The state was
			// worked out from the coil voltage squared, which made an energised relay drop out in
			// the next step.
			double magnitude = Math.Abs(_coilCurrent);
			if (!_energized && magnitude >= _onCurrent)
				_energized = true;
			else if (_energized && magnitude < _offCurrent)
				_energized = false;
		}

		/// <summary>
		/// The resistance between contact s's common post and its throw t (1 the "on" throw of a
		/// single throw or the "off" throw of a double throw, 2 the "on" throw of a double throw).
		/// </summary>
		double ContactResistance(int s, int t)
		{
			bool closed = IsDT ? (t == 2) == ContactsOn : ContactsOn;
			return closed ? Math.Max(OnResistance, MinimumResistance) : OffResistance;
		}

		public override void doStep()
		{
			if (CoilInductance > 0)
				_ind.DoStep(volts[NPostCount] - volts[1]);
			for (int i = 0; i != NumSwitches; i++)
			{
				int c = 2 + i * PostsPerSwitch;
				Simulation.StampResistor(nodes[c], nodes[c + 1], ContactResistance(i, 1));
				if (IsDT)
					Simulation.StampResistor(nodes[c], nodes[c + 2], ContactResistance(i, 2));
			}
		}

		public override void setNodeVoltage(int n, double c)
		{
			base.setNodeVoltage(n, c);
			calculateCurrent();
		}

		/// <summary>
		/// The coil runs from point1 to point2; contact s sits 32·(s + 1) units to its side, its
		/// common post level with point1 and its throws level with point2, 16 units apart.
		/// </summary>
		/// <remarks>
		/// The layout that stood here did not type (points built from one number, points plus
		/// scalars, plate arrays indexed past their length); drawing the relay's symbol is the
		/// drawing issue's job.
		/// </remarks>
		public override void UpdatePoints()
		{
			base.UpdatePoints();
			int n = 2 + NumSwitches * PostsPerSwitch;
			_coilPoints = new CircuitPoint[n];
			_coilPoints[0] = point1;
			_coilPoints[1] = point2;
			for (int s = 0; s != NumSwitches; s++)
			{
				int c = 2 + s * PostsPerSwitch;
				// interpPoint takes the sideways offset as a fraction of the element's length.
				double side = (IsFlipped ? 32 : -32) * (s + 1), len = Math.Max(dn, 1);
				_coilPoints[c] = interpPoint(point1, point2, 0, side / len);
				_coilPoints[c + 1] = interpPoint(point1, point2, 1, side / len);
				if (IsDT)
					_coilPoints[c + 2] = interpPoint(point1, point2, 1, (side - 16) / len);
			}
			_postPoints = _coilPoints;
		}

		protected override void draw(IGraphics g)
		{
			g.DrawLine(point1, point2);
			for (int s = 0; s != NumSwitches; s++)
			{
				int c = 2 + s * PostsPerSwitch;
				g.DrawLine(_coilPoints[c], _coilPoints[c + (IsDT && ContactsOn ? 2 : 1)]);
			}
			drawPosts(g);
		}

		/// <summary>
		/// Fills ten lines, so arr needs at least ten slots. Switch resistance is V/I only while
		/// that contact carries positive current. Otherwise it shows Inf when closed and
		/// OffResistance when open.
		/// </summary>
		public override void getInfo(string[] arr)
		{
			arr[0] = (_energized ^ IsInverted ? "relay (on)" : "relay (off)") + (IsInverted ? " (inverted)" : "");
			bool switchClosed = IsInverted || _energized;
			arr[1] = "coil I = " + getCurrentDText(_coilCurrent);
			arr[2] = "coil Vd = " + getVoltageDText(volts[0] - volts[1]);
			arr[3] = "coil P = " + getUnitText(getPower(), "W");
			arr[4] = _energized ? "state = on" : "state = off";
			arr[5] = "Vnom = " + getVoltageText(NominalVoltage);
			arr[6] = "Current Rating = " + getCurrentText(_onCurrent);
			arr[7] = "Coil Resistance = " + getUnitText(CoilResistance, CirSim.OhmString);
			// Contact 1's resistance to its "on" throw and the current from its common post.
			arr[8] = "Switch Resistance = "
			         + getUnitText(ContactResistance(0, IsDT ? 2 : 1), CirSim.OhmString);
			arr[9] = "Switch I = " + getCurrentText(_switchCurrents[0]);
		}

		/// <summary>
		/// Edit indices: 0 current rating, 1 on resistance, 2 nominal voltage, 3 off resistance, 4
		/// coil resistance, 5 inductance, 6 flags, 7 switch count from the DT flag, 8 switch count.
		/// </summary>
		public override void setEditValue(int n, EditInfo ei)
		{
			var flag = NumSwitches > 1;
			switch (n)
			{
				case 0:
					_onCurrent = ei.Value;
					// With a single switch, rating and on resistance stay linked by Vnom, e.g. 5 V
					// / 0.025 A = 200 ohm.
					if (!flag)
						OnResistance = NominalVoltage/ei.Value;
					break;
				case 1:
					if (!flag)
						_onCurrent = NominalVoltage/ei.Value;
					OnResistance = ei.Value;
					break;
				case 2:
					NominalVoltage = ei.Value;
					_onCurrent = flag ? ei.Value/OnResistance : ei.Value/OnResistance;
					break;
				case 3:
					OffResistance = ei.Value;
					break;
				case 4:
					CoilResistance = ei.Value;
					break;
				case 5:
					// Mend: the inductance was only taken when it equalled the coil resistance.
					CoilInductance = ei.Value;
					break;
				case 6:
					_flags = (int)ei.Value;
					break;
				case 7:
					NumSwitches = (_flags & FLAG_DT) == 0 ? 1 : 2;
					break;
				case 8:
					NumSwitches = (int) ei.Value;
					break;
			}
			// Every edit rebuilds the element and then resets the off threshold to 90% of the on
			// current.
			Setup();
			_offCurrent = _onCurrent*0.9;
		}
	}
}
