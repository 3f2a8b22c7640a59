using System;
using System.Drawing;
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

		private Rectangle _frameRect;
		private CircuitPoint[] _postPoints;
		private CircuitPoint[] _basePoints;
		private CircuitPoint[] _onPoints;
		private CircuitPoint[] _offPoints;
		private CircuitPoint _plusPoint;
		private CircuitPoint _namePoint;

		bool _drawEnergized;

		#endregion

		#endregion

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
		public bool IsDT => Flags.HasFlag(FLAG_DT);
		public bool IsInverted => Flags.HasFlag(FLAG_INVERT);
		public bool IsFlipped => Flags.HasFlag(FLAG_FLIP);
		#endregion

		/// <summary>
		/// Inverted relays restart energized. The coil current and the first three node voltages
		/// are cleared before Setup runs.
		/// </summary>
		public override void reset()
		{
			bool inverted = IsInverted;
			Volts [0] = Volts [1] = Volts [2] = 0;
			if (inverted)
				_energized = true;
			_coilCurrent = 0;
			Setup();
		}

		/// <summary>
		/// The coil current is read from the inductor on every call. The reported currents change
		/// only while the matrix is being stamped.
		/// </summary>
		public override void calculateCurrent()
		{
			var i = _ind.calculateCurrent();
			_coilCurrent = i;
			if (!ERC.SimulationManager.Instance.StampingMatrix) return;
			if (Flags.HasFlag(FL_FREEWHEEL))
				CurrentL = -i;
			else
				CurrentL = 0;
			// Inverted relays add the rated on-current to the reported current.
			Current = Flags.HasFlag(FLAG_INVERT) ? CurrentL + _onCurrent : CurrentL;
		}

		/// <summary>
		/// A zero or negative inductance stamps the coil as a resistor between nodes 1 and 0.
		/// </summary>
		public override void stamp()
		{
			if (CoilInductance > 0)
				_ind.stamp(NodeIndices[1]);
			else
				CircuitManager.StampResistor(NodeIndices[1], NodeIndices[0], CoilResistance);
			if (Flags.HasFlag(FL_FREEWHEEL))
			{
				double natVoltage = NominalVoltage;
				double dropout = 0.1;
				// NominalVoltage cancels out of this ratio. The zero check only keeps out 0/0
				// (NaN); in that case the default dropout of 0.1 stays.
				if (natVoltage != 0)
					dropout = _ind.Current * natVoltage * OnVoltageP / (CoilResistance * natVoltage * OnVoltageP + _ind.Current * natVoltage * (1- OnVoltageP));
				_ind.stampDiode(NodeIndices[1], NodeIndices[0], dropout, 3, 2, 0, 1, 7, 0.02, 0.05, 0.8);
			}
		}

		public override void startIteration()
		{
			// Base bookkeeping runs before the inductor sees the coil voltage for this iteration.
			base.startIteration();
			_ind.startIteration(Volts[1] - Volts[0]);
		}

		public override void doStep()
		{
			var voltdiff = Volts[0] - Volts[1];
			_ind.doStep(voltdiff);
			var vx = Volts[0] - Volts[1];

			var relState = 0.0;
			// The negated comparison also sends a NaN coil current to state 0. Coil currents up to
			// 1% of the off current count as fully off.
			if ((_offCurrent == 0) || !(_coilCurrent > _offCurrent * 0.01))
				relState = 0;
			else if (_coilCurrent < _offCurrent)
				relState = vx * vx * (_offCurrent - _coilCurrent) / (_offCurrent * 0.99);
			else
				relState = vx * vx;

			if (Flags.HasFlag(FLAG_INVERT))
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

			_energized = f;
		}

		public override void UpdatePoints()
		{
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
				if (Flags.HasFlag(FLAG_DT))
					p -= 12;
				_coilOffset = 0;
				CoilPosition = new[]
				{
					new CircuitPoint(Point1.X + p*dx+0 *dy, Point1.Y + p*dy+0 *(-dx)),
					new CircuitPoint(Point1.X + p*dx+_coilLength*dy, Point1.Y + p*dy+_coilLength*(-dx))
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
					new CircuitPoint(Point1.X + p*dx+_coilOffset*dy, Point1.Y + p*dy-_coilOffset*dx),
					new CircuitPoint(Point1.X + p*dx+(_coilOffset+_coilLength-del)*dy, Point1.Y + p*dy-(_coilOffset+_coilLength-del)*dx)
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
			if (Flags.HasFlag(FLAG_FLIP))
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
				if (Flags.HasFlag(FLAG_FLIP))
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
				if (Flags.HasFlag(FLAG_FLIP))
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

			var al = new CircuitPoint(point1 + dx * _coilOffset + dy * _coilLength);
			PostPosition = new[]
			{
				new CircuitPoint(al + point(dx * 16 + dy * (Flags.HasFlag(FLAG_DT) ? 16 : 32))),
				new CircuitPoint(al + point(dx * 32))
			};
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
				g.DrawThickLine(Color.Black, PostPosition[(NumSwitches - 1) * 2 + 3], _basePoints[0] + point((_switchRowCount -1) * (11+2) / 2, (_switchRowCount + 0) * 26 / 2));

			g.DrawThickLine(Color.Black, _basePoints[0], _basePoints[1]);
			g.DrawThickLine(Color.Black, _basePoints[0], _basePoints[2]);
			_drawEnergized = _energized;
			if (camf)
			{
				for (int k = NumSwitches + (IsInverted ? 1 : -1), i = 0, p = (IsDT ? (IsInverted ? 0 : 1) : (IsInverted ? -1 : 0)); k != 0; p += (IsInverted ? -1 : 1), k += (IsInverted ? -1 : 1), i++)
					g.DrawString(Color.WhiteSmoke, k < 0 ? "" : "+", _plusPoint + PostPosition[IsFlipped ? (NumSwitches - i) : (i + 2)].MidpointFrom(BasePosition[0]) + point(dy * 9 * p / 2 - 4,
						dx * 9 * p / 2 - 4), null, 12.0f);
				// With no node indices the method returns here, so the label, current dots and
				// posts are all skipped.
				if (!NodeIndices.Any())
					return;
				g.DrawString(Color.White, Label, _namePoint);
			}
			updateDotCount();
			drawDots(PostPosition[0], CoilPosition[IsFlipped ? 1 : 0], _pcurcount);
			drawDots(PostPosition[1], CoilPosition[IsFlipped ? 0 : 1], _pcurcount);
			for (int i = 0; i != NumSwitches; i++)
			{
				if (IsInverted)
				{
					int p = (NumSwitches > 1 ? i*11 : 0) + 4;
					drawDots(PostPosition[2+i*2], point(p*(2+1)/2, p*(1-0)/2)+BasePosition[0], _switchCurrents[i]/2);
					continue;
				}
				if (IsDT)
					drawDots(PostPosition[3+i*2], PostPosition[4+i*2], _switchCurrents[i]);
				bool dir = IsDT && (i == 0) ^ Flags.HasFlag(FLAG_FLIP);
				drawDots(dir ? _onPoints[0] : _offPoints[0], PostPosition[2+i*2], _switchCurrents[i]);
				if (IsDT && !dir || !IsDT && (NumSwitches == 1 && Resistance > 10000))
					continue;
				drawDots(@dir ? _onPoints[1] : _offPoints[1], PostPosition[3+i*2], _switchCurrents[i]);
			}
			updateDotCount(_onCurrent, ref _onCurrentCount);
			drawDots(_poles[0].pos, _poles[0].swpos[0], _onCurrentCount);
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
			arr[2] = "coil Vd = " + getVoltageDText(Volts[0] - Volts[1]);
			arr[3] = "coil P = " + getUnitText(getPower(), "W");
			arr[4] = _energized ? "state = on" : "state = off";
			arr[5] = "Vnom = " + getVoltageText(NominalVoltage);
			arr[6] = "Current Rating = " + getCurrentText(_onCurrent);
			arr[7] = "Coil Resistance = " + getUnitText(CoilResistance, CirSim.OhmString);
			arr[8] = "Switch Resistance = "
			         + getUnitText(_switchCurrents[0] > 0 ? Volts[2]/_switchCurrents[0] : switchClosed ? Inf : OffResistance,
			                       CirSim.OhmString);
			// The second contact line reads Volts[3] and the second current, and is used only when
			// at least two contact currents exist.
			arr[9] = _switchCurrents.Length < 2 || _switchCurrents[1] <= 0
			         ? "Switch Resistance 2: " + (IsDT && !switchClosed ? Inf : OffResistance)
			         : "Switch Resistance 2 = " + getUnitText(Volts[3]/_switchCurrents[1], CirSim.OhmString);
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
					if (ei.Value == CoilResistance)
						CoilInductance = ei.Value;
					break;
				case 6:
					Flags = (int)ei.Value;
					break;
				case 7:
					NumSwitches = (Flags & FLAG_DT) == 0 ? 1 : 2;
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
