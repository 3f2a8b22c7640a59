using System;
using System.Linq;
using System.Collections.Generic;
using CrossGraphics;
using ErcPoint = Circuit.CircuitPoint;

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
		private CircuitPoint[] BasePosition;
		private CircuitPoint[] OnPosition;
		private CircuitPoint[] OffPosition;
		private CircuitPoint _plusPoint;
		private CircuitPoint _namePoint;

		bool _drawEnergized;

		/// <summary>
		/// The coil's ends as drawn, and the dots' position of the first contact's current.
		/// </summary>
		private CircuitPoint[] CoilPosition;
		double _onCurrentCount;

		/// <summary>
		/// What the switch resistance shows for a closed contact that carries no current.
		/// </summary>
		const double Inf = double.PositiveInfinity;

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

		public override CircuitPoint Post(int i) => i < PostPosition.Length ? PostPosition[i] : i == 0 ? point1 : point2;

		/// <summary>
		/// The coil never connects to a contact, and a contact's posts are joined by a resistance.
		/// </summary>
		public override bool GetConnection(int n1, int n2) => n1 >= 2 && n2 >= 2 && (n1 - 2) / PostsPerSwitch == (n2 - 2) / PostsPerSwitch || n1 < 2 && n2 < 2;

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
			volts [0] = volts [1] = volts [2] = 0;
			if (inverted)
				_energized = true;
			_coilCurrent = 0;
			_ind.reset();
			Setup();
		}

		/// <summary>
		/// The coil current is read from the inductor on every call. The reported currents change
		/// only while the simulation runs.
		/// </summary>
		public override void calculateCurrent()
		{
			// Without inductance the coil is its resistance alone.
			var i = CoilInductance > 0 ? _ind.calculateCurrent() : (volts[0] - volts[1]) / CoilResistance;
			_coilCurrent = i;
			for (int s = 0; s != NumSwitches; s++)
			{
				int c = 2 + s * PostsPerSwitch;
				_switchCurrents[s] = (volts[c] - volts[c + 1]) / ContactResistance(s, 1);
				if (IsDT)
					_switchCurrents[s] += (volts[c] - volts[c + 2]) / ContactResistance(s, 2);
			}
			if (Circuit?.SimIsRunning != true) return;
			if (_flags.HasFlag(FL_FREEWHEEL))
				CurrentL = -i;
			else
				CurrentL = 0;
			// Inverted relays add the rated on-current to the reported current.
			current = _flags.HasFlag(FLAG_INVERT) ? CurrentL + _onCurrent : CurrentL;
		}

		/// <summary>
		/// A zero or negative inductance stamps the coil as a resistor between nodes 1 and 0.
		/// </summary>
		public override void stamp()
		{
			// With inductance the coil is its resistance from post 0 to the internal node, then
			// the inductor on to post 1.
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
		}

		/// <summary>
		/// The resistance between contact s's common post and its throw t (1 the "on" throw of a
		/// single throw or the "off" throw of a double throw, 2 the "on" throw of a double throw).
		/// </summary>
		double ContactResistance(int s, int t)
		{
			bool closed = IsDT ? (t == 2) == _energized : _energized;
			return closed ? Math.Max(OnResistance, MinimumResistance) : OffResistance;
		}

		public override void doStep()
		{
			// The inductor sees its own voltage, from the internal node to post 1.
			var voltdiff = volts[NPostCount] - volts[1];
			if (CoilInductance > 0)
				_ind.DoStep(voltdiff);
			var vx = volts[0] - volts[1];

			var relState = 0.0;
			// The negated comparison also sends a NaN coil current to state 0. Coil currents up to
			// 1% of the off current count as fully off.
			if ((_offCurrent == 0) || !(_coilCurrent > _offCurrent * 0.01))
				relState = 0;
			else if (_coilCurrent < _offCurrent)
				relState = vx * vx * (_offCurrent - _coilCurrent) / (_offCurrent * 0.99);
			else
				relState = vx * vx;

			if (_flags.HasFlag(FLAG_INVERT))
				relState = 1 - relState;

			var f = false;
			if (_energized)
			{
				// The switching margin is 1 when _onCurrent is zero and 0.1 otherwise.
				if (relState < (_onCurrent == 0 ? 1 : 0.1))
					f = true;
			} else
			{
				if (relState > 1 - (_onCurrent == 0 ? 1 : 0.1))
					f = true;
			}

			// f tells the contacts to change over.
			if (f)
				_energized = !_energized;

			// The contacts as the state stands.
			for (int i = 0; i != NumSwitches; i++)
			{
				int c = 2 + i * PostsPerSwitch;
				Simulation.StampResistor(nodes[c], nodes[c + 1], ContactResistance(i, 1));
				if (IsDT)
					Simulation.StampResistor(nodes[c], nodes[c + 2], ContactResistance(i, 2));
			}
		}

		static CircuitPoint point(double x, double y) => new CircuitPoint(x, y);

		/// <summary>
		/// A point from one number, both its coordinates.
		/// </summary>
		static CircuitPoint point(double v) => new CircuitPoint(v, v);

		/// <summary>
		/// A contact plate as laid out: a line from X to Y; a point stands for a line of no length.
		/// </summary>
		struct PlateLine
		{
			public CircuitPoint X, Y;

			public static implicit operator PlateLine(CircuitPoint p) => new PlateLine { X = p, Y = p };
		}

		/// <summary>
		/// The plates of the layout, as many as it numbers; one not laid out yet is at the origin.
		/// </summary>
		class PlateLines
		{
			PlateLine[] _lines = new PlateLine[0];

			public ref PlateLine this[int i]
			{
				get
				{
					for (int n = _lines.Length; n <= i; n++)
					{
						Array.Resize(ref _lines, n + 1);
						_lines[n] = new CircuitPoint();
					}
					return ref _lines[i];
				}
			}

			public static implicit operator PlateLines(CircuitPoint[] points)
			{
				var lines = new PlateLines();
				for (int i = 0; i != points.Length; i++)
					lines[i] = points[i];
				return lines;
			}
		}

		PlateLines Plate1 = new PlateLines(), Plate2 = new PlateLines();

		public override void UpdatePoints()
		{
			base.UpdatePoints();
			// The layout below takes dx and dy as the element's direction, a unit vector.
			double dx = dn == 0 ? 0 : this.dx / dn, dy = dn == 0 ? 1 : this.dy / dn;
			double switchY = 0;

			// The coil is 52 units long, or 48 for an even switch count: 2 switches give 48, 3
			// give 52.
			_coilLength = 52;
			if (Math.Floor(NumSwitches / 2.0)*2 == NumSwitches)
				_coilLength-=4;
			if (IsInverted)
			{
				var outSize = 26+6;
				double p = 8+outSize-_coilLength-8;
				if (_flags.HasFlag(FLAG_DT))
					p -= 12;
				_coilOffset = 0;
				CoilPosition = new[]
				{
					new CircuitPoint(point1.X + p*dx+0 *dy, point1.Y + p*dy+0 *(-dx)),
					new CircuitPoint(point1.X + p*dx+_coilLength*dy, point1.Y + p*dy+_coilLength*(-dx))
				};
			} else
			{
				const int frameSize = 26;
				const int outSize = frameSize + 6;
				// With the non-inverted layout the offset is 26 - 52*0.5 = 0, or 2 for a 48 coil.
				// A single double-throw contact adds 6 and shortens the coil end by 1 instead of
				// 2.
				_coilOffset = frameSize-_coilLength*.5;
				const int p = 8+outSize - 8;
				byte del = 2;
				if (NumSwitches == 1 && IsDT)
				{
					_coilOffset += 6;
					del = 1;
				}

				CoilPosition = new[]
				{
					new CircuitPoint(point1.X + p*dx+_coilOffset*dy, point1.Y + p*dy-_coilOffset*dx),
					new CircuitPoint(point1.X + p*dx+(_coilOffset+_coilLength-del)*dy, point1.Y + p*dy-(_coilOffset+_coilLength-del)*dx)
				};
			}

			var d = IsInverted ? -1 : +1;
			OffPosition = new[]
			{
				new CircuitPoint(CoilPosition[0].X + dx*-32 + d*dy*-_coilLength/2.0, CoilPosition[0].Y + dy*-32 - d*dx*-_coilLength/2),
				new CircuitPoint(CoilPosition[1].X + dx*-32 + d*dy*-_coilLength/2.0, CoilPosition[1].Y + dy*-32 - d*dx*-_coilLength/2),
				new CircuitPoint(CoilPosition[1].X + dx*-26 + d*dy* _coilLength/2.0, CoilPosition[1].Y + dy*-26 - d*dx* _coilLength/2),
				new CircuitPoint(CoilPosition[0].X + dx*-32 + d*dy* _coilLength/2.0, CoilPosition[0].Y + dy*-32 - d*dx* _coilLength/2),
			};
			OnPosition = new[]
			{
				new CircuitPoint(CoilPosition[0].X + dx*-32 - d*dy*-_coilLength/2.0, CoilPosition[0].Y + dy*-32 + d*dx*-_coilLength/2),
				new CircuitPoint(CoilPosition[1].X + dx*-32 - d*dy*-_coilLength/2.0, CoilPosition[1].Y + dy*-32 + d*dx*-_coilLength/2),
				new CircuitPoint(CoilPosition[1].X + dx*-26 - d*dy* _coilLength/2.0, CoilPosition[1].Y + dy*-26 + d*dx* _coilLength/2),
				new CircuitPoint(CoilPosition[0].X + dx*-32 - d*dy* _coilLength/2.0, CoilPosition[0].Y + dy*-32 + d*dx* _coilLength/2),
			};
			// Mirrors only the X coordinates about x (X' = 2x - X; x 100 and X 130 give 70). Y
			// values stay as they are.
			if (_flags.HasFlag(FLAG_FLIP))
			{
				CoilPosition[0].X = 2*x - CoilPosition[0].X;
				CoilPosition[1].X = 2*x - CoilPosition[1].X;
				OffPosition[0].X = 2*x - OffPosition[0].X;
				OffPosition[1].X = 2*x - OffPosition[1].X;
				OffPosition[2].X = 2*x - OffPosition[2].X;
				OffPosition[3].X = 2*x - OffPosition[3].X;
				OnPosition[0].X = 2*x - OnPosition[0].X;
				OnPosition[1].X = 2*x - OnPosition[1].X;
				OnPosition[2].X = 2*x - OnPosition[2].X;
				OnPosition[3].X = 2*x - OnPosition[3].X;
			}

			// One row fewer than the switch count. A single double-throw contact gets an extra row
			// and a 4-unit downward shift.
			_switchRowCount = NumSwitches - 1;
			_switchYOffset = 0;
			if (IsDT && NumSwitches == 1)
			{
				_switchRowCount++;
				_switchYOffset = 4;
			}

			if (IsInverted)
			{
				ErcPoint l;
				if (IsFlipped)
					l = new CircuitPoint(CoilPosition[1].X + dx*-20 + d*dy*(24) + dy*4, CoilPosition[1].Y + dy*-20 - d*dx*(24) + dx*4);
				else
					l = new CircuitPoint(CoilPosition[0].X + dx*-20 + d*dy*(24) - dy*4, CoilPosition[0].Y + dy*-20 - d*dx*(24) - dx*4);
				if (NumSwitches > 1)
					l = new CircuitPoint(l.X, l.Y + d*dy*(_switchRowCount*(11+2)-(11+2)/2));
				_switchX = 8;
				switchY = 13 + _switchYOffset;
				int pi = (NumSwitches > 1) ? 4 : 3;

				Plate1 = new[]
				{
					l,
					l+point(0, -7)
				};
				for (var i = 0; i != NumSwitches; i++)
				{
					Plate2[pi].X = i + 1 != NumSwitches
						? new CircuitPoint(l + point(_switchX - (NumSwitches > 1 ? 0 : 4), IsDT ? 0 : -4))
						: new CircuitPoint(l + point(11, 
						                             _coilLength - _coilOffset + (IsFlipped ? 4 : -4)));
					Plate1[pi].Y = new CircuitPoint(l+point(0, switchY));
					Plate1[pi+1].X = new CircuitPoint(l + point(0, 9));
					Plate1[pi+1].Y = new CircuitPoint(l + point(_switchX, switchY));
					Plate2[pi+1].Y = new CircuitPoint(l + point(_switchX, 36 + _switchYOffset));
					pi += 2;
					switchY += 11;
					_switchX += 11 + 2;
				}
				l = new CircuitPoint(l + point(0, -7));
				Plate2[1].X = Plate2[0].X = Plate2[3].X = Plate1[(NumSwitches + 1)/2*2+1].X;
				Plate1[(NumSwitches + 1)/2*2+1] = l;
				Plate2[0].Y = Plate2[3].Y = new CircuitPoint(l + point(0, 4));
				Plate2[1].Y = Plate1[0].X;
				_plusPoint = new CircuitPoint(Plate1[0].X + point(18, 3 - NumSwitches*3));
				_namePoint = new CircuitPoint(Plate1[(NumSwitches - 1)*2].Y + point(_switchX + 4, -8));
			} else
			{
				ErcPoint l;
				if (_flags.HasFlag(FLAG_FLIP))
					l = new CircuitPoint(CoilPosition[1].X + dx*-20 + d*dy*24 + dy*4, CoilPosition[1].Y + dy*-20 - d*dx*24 + dx*4);
				else
					l = new CircuitPoint(CoilPosition[0].X + dx*-20 + d*dy*24 - dy*4, CoilPosition[0].Y + dy*-20 - d*dx*24 - dx*4);
				_switchX = 8;
				switchY = 13 + _switchYOffset;
				int pi = _switchRowCount*2+2;
				int j = NumSwitches > 1 ? 4 : 2;
				ErcPoint ll;
				var e = 16;
				var q = NumSwitches > 1 ? 0 : 1;
				if (_flags.HasFlag(FLAG_FLIP))
				{
					ll = new CircuitPoint(l + dx*-15 + dy*(_coilOffset - 17));
					Plate1[0] = new CircuitPoint(l+point(q, 0));
					Plate2[0].X = Plate2[1].Y = ll + point(0, q);
					Plate2[0].Y = Plate2[1].X = new CircuitPoint(ll + point(-4, -4));
					e = 17;
				} else
				{
					ll = new CircuitPoint(l + dx*-15 - dy*(_coilOffset + 1));
					Plate1[0] = new CircuitPoint(l+point( 0,  0));
					Plate2[0].X = Plate2[1].Y = ll + point( 0,  0);
					Plate2[0].Y = Plate2[1].X = new CircuitPoint(ll + point(-4, -3));
				}
				for (int i = 0; i != NumSwitches; i++)
				{
					if (i + 1 != NumSwitches)
					{
						Plate2[j].X = new CircuitPoint(l+point(_switchX-11, switchY+(11-e)/2));
						Plate2[j].Y = Plate2[j].X + point(11, 0);
					}
					else
					{
						Plate2[j].X = new CircuitPoint(l + point(_switchX, switchY + 4));
						const int r = 18;
						if (IsFlipped)
							Plate2[j].Y = Plate2[j].X + point(r - 4, _coilLength - _coilOffset - 4);
						else
							Plate2[j].Y = Plate2[j].X + point(r-4, -_coilOffset-6);
					}
					Plate1[j].X = new CircuitPoint(l + point(_switchX - 11, switchY + (11 - e)/2));
					Plate1[j].Y = l + point(_switchX, switchY);
					Plate1[pi].X = Plate2[j].Y;
					Plate1[pi].Y = Plate1[j].Y;
					if (NumSwitches > 1)
						Plate1[j+1].Y = Plate1[j].Y = new CircuitPoint(Plate1[j].Y + point(4, 0));
					pi += 2;
					switchY += 11;
					_switchX += 11+2;
					j += 2;
				}
				_plusPoint = new CircuitPoint(Plate1[NumSwitches > 1 ? 1 : 0].X + point(18, 3-NumSwitches*3));
				_namePoint = new CircuitPoint(Plate1[(NumSwitches-1)*2].Y + point(_switchX+4, -8));
			}
			// Off threshold is 90% of the on current, e.g. 0.025 A on gives 0.0225 A off. It is
			// recomputed on every layout and every edit.
			_offCurrent = _onCurrent * 0.9;

			// The posts: the coil's at point1 and point2; contact s 32·(s + 1) units to the side,
			// its common post level with point1 and its throws level with point2, 16 units apart.
			var posts = new CircuitPoint[NPostCount];
			posts[0] = point1;
			posts[1] = point2;
			for (int s = 0; s != NumSwitches; s++)
			{
				int c = 2 + s * PostsPerSwitch;
				// interpPoint takes the sideways offset as a fraction of the element's length.
				double side = (IsFlipped ? 32 : -32) * (s + 1), len = Math.Max(dn, 1);
				posts[c] = interpPoint(point1, point2, 0, side / len);
				posts[c + 1] = interpPoint(point1, point2, 1, side / len);
				if (IsDT)
					posts[c + 2] = interpPoint(point1, point2, 1, (side - 16) / len);
			}
			PostPosition = posts;

			var al = new CircuitPoint(point1 + dx * _coilOffset + dy * _coilLength);
			ErcPoint l2 = al + point(dx * 19 + dy * (switchY - 16));
			ErcPoint l4 = al + point(dx * 32 + dy * (switchY - 16));

			BasePosition = new[] { al, l2, l4 };
		}

		protected override void draw(IGraphics g)
		{
			g.DrawThickLine(Color.Black, PostPosition[0], CoilPosition[IsFlipped ? 1 : 0]);
			g.DrawThickLine(Color.Black, PostPosition[1], CoilPosition[IsFlipped ? 0 : 1]);
			if (IsInverted)
				g.DrawThickLine(Color.Black, PostPosition[2], CoilPosition[0]);
			_drawEnergized = false;
			for (var i = 0; i != NumSwitches; i++)
			{
				int p = (NumSwitches > 1 ? i*11 : 0) + 4;
				g.DrawThickLine(Color.Black, PostPosition[i*2+2], BasePosition[0]+point(p*(2+1)/2, p*(1-0)/2));
			}

			if (NumSwitches > 1)
				g.DrawThickLine(Color.Black, PostPosition[(NumSwitches - 1) * 2 + 3], BasePosition[0] + point((_switchRowCount -1) * (11+2) / 2, (_switchRowCount + 0) * 26 / 2));

			g.DrawThickLine(Color.Black, BasePosition[0], BasePosition[1]);
			g.DrawThickLine(Color.Black, BasePosition[0], BasePosition[2]);
			_drawEnergized = _energized;
			updateDotCount();
			drawDots(g, PostPosition[0], CoilPosition[IsFlipped ? 1 : 0], curcount);
			drawDots(g, PostPosition[1], CoilPosition[IsFlipped ? 0 : 1], curcount);
			for (int i = 0; i != NumSwitches; i++)
			{
				if (IsInverted)
				{
					int p = (NumSwitches > 1 ? i*11 : 0) + 4;
					drawDots(g, PostPosition[2+i*2], point(p*(2+1)/2, p*(1-0)/2)+BasePosition[0], _switchCurrents[i]/2);
					continue;
				}
				if (IsDT)
					drawDots(g, PostPosition[3+i*2], PostPosition[4+i*2], _switchCurrents[i]);
				bool dir = IsDT && (i == 0) ^ _flags.HasFlag(FLAG_FLIP);
				drawDots(g, dir ? OnPosition[0] : OffPosition[0], PostPosition[2+i*2], _switchCurrents[i]);
				if (IsDT && !dir || !IsDT && (NumSwitches == 1 && ContactResistance(i, 1) > 10000))
					continue;
				drawDots(g, @dir ? OnPosition[1] : OffPosition[1], PostPosition[3+i*2], _switchCurrents[i]);
			}
			_onCurrentCount = updateDotCount(_onCurrent, _onCurrentCount);
			// The first contact, from its common post to its throw.
			drawDots(g, PostPosition[2], PostPosition[3], _onCurrentCount);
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
			arr[8] = "Switch Resistance = "
			         + getUnitText(_switchCurrents[0] > 0 ? volts[2]/_switchCurrents[0] : switchClosed ? Inf : OffResistance,
			                       CirSim.OhmString);
			// The second contact line reads volts[3] and the second current, and is used only when
			// at least two contact currents exist.
			arr[9] = _switchCurrents.Length < 2 || _switchCurrents[1] <= 0
			         ? "Switch Resistance 2: " + (IsDT && !switchClosed ? Inf : OffResistance)
			         : "Switch Resistance 2 = " + getUnitText(volts[3]/_switchCurrents[1], CirSim.OhmString);
		}

		public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("On current", _onCurrent) { UnitText = "A" },
			new EditInfo("On resistance", OnResistance) { UnitText = CirSim.OhmString }, new EditInfo("Nominal voltage", NominalVoltage) { UnitText = "V" },
			new EditInfo("Off resistance", OffResistance) { UnitText = CirSim.OhmString }, new EditInfo("Coil resistance", CoilResistance) { UnitText = CirSim.OhmString },
			new EditInfo("Coil inductance", CoilInductance) { UnitText = "H" }, new EditInfo("Flags", _flags), null, new EditInfo("Switches", NumSwitches));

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
