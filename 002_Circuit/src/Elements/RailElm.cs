using System;
using CrossGraphics;

namespace Circuit.Elements
{
	/// <summary>
	/// A one-post source: a voltage source from ground to its post, following a waveform.
	/// </summary>
	public class RailElm : CircuitElm
	{
		public enum WaveForm
		{
			DC,
			AC,
			Square,
			Triangle,
			Sawtooth,
			Pulse
		}

		public WaveForm waveform;
		protected double frequency, maxVoltage, bias, phaseShift, dutyCycle = .5;

		public RailElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : this(sim, xa, ya, xb, yb, f, st, WaveForm.DC)
		{
		}

		/// <summary>
		/// Reads the dump's waveform, frequency, amplitude, bias, phase and duty cycle; a new rail
		/// takes the given waveform at 5 V and 40 Hz.
		/// </summary>
		protected RailElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st, WaveForm wf) : base(sim, xa, ya, xb, yb, f)
		{
			waveform = wf;
			maxVoltage = 5;
			frequency = 40;
			if (st != null && st.hasMoreTokens())
			{
				waveform = (WaveForm)st.nextInt();
				frequency = st.nextDouble();
				maxVoltage = st.nextDouble();
				bias = st.nextDouble();
				phaseShift = st.nextDouble();
				dutyCycle = st.nextDouble();
			}
		}

		public override int GetTypeId() => 'R';

		public override string dump() => base.dump() + " " + (int)waveform + " " + dumpValue(frequency) + " " + dumpValue(maxVoltage) + " " + dumpValue(bias) + " " + dumpValue(phaseShift) + " " + dumpValue(dutyCycle);

		public override int NPostCount => 1;

		public override int TotalExtVoltageSources => 1;

		public override bool IsRail => true;

		public override bool IsIndependentSource => true;

		public override bool HasGroundConnection(int n) => true;

		public override double getVoltageDiff() => volts[0];

		/// <summary>
		/// A lead from the post in its voltage to the rail's end: its voltage written there, or a
		/// circle with a period of its wave.
		/// </summary>
		protected override void draw(IGraphics g)
		{
			setVoltageColor(g, volts[0]);
			SymbolLine(g, 0, 0, dn - (waveform == WaveForm.DC ? 0 : 12), 0);
			g.SetColor(CirSim.whiteColor);
			if (waveform == WaveForm.DC) {
				var end = InterpolateSpiral(dn + 12);
				drawCenteredText(g, getShortUnitText(maxVoltage + bias, "V"), end.X, end.Y, true);
			} else {
				g.DrawCircle(point2, 12);
				for (int i = 0; i != 16; i++) {
					double a0 = i * Math.PI / 8, a1 = (i + 1) * Math.PI / 8;
					double y0 = waveform == WaveForm.AC ? Math.Sin(a0) : Math.Sign(Math.Sin(a0 + .01)), y1 = waveform == WaveForm.AC ? Math.Sin(a1) : Math.Sign(Math.Sin(a1 - .01));
					g.DrawLine(point2.X - 8 + i, point2.Y - 5 * y0, point2.X - 7 + i, point2.Y - 5 * y1);
				}
			}
			setBbox(point1, point2, 16);
		}

		/// <summary>
		/// The rail's voltage now: the bias plus the waveform of amplitude maxVoltage.
		/// </summary>
		public virtual double getVoltage()
		{
			double w = 2 * Math.PI * (Circuit?.SimTime ?? 0) * frequency + phaseShift;
			switch (waveform)
			{
				case WaveForm.DC:
					return maxVoltage + bias;
				case WaveForm.AC:
					return Math.Sin(w) * maxVoltage + bias;
				case WaveForm.Square:
					return bias + ((w % (2 * Math.PI) > 2 * Math.PI * dutyCycle) ? -maxVoltage : maxVoltage);
				case WaveForm.Triangle:
					return bias + triangleFunc(w % (2 * Math.PI)) * maxVoltage;
				case WaveForm.Sawtooth:
					return bias + (w % (2 * Math.PI)) * (maxVoltage / Math.PI) - maxVoltage;
				case WaveForm.Pulse:
					return (w % (2 * Math.PI)) < 1 ? maxVoltage + bias : bias;
			}
			return 0;
		}

		static double triangleFunc(double x) => x < Math.PI ? x * (2 / Math.PI) - 1 : 1 - (x - Math.PI) * (2 / Math.PI);

		public override void stamp()
		{
			if (waveform == WaveForm.DC)
				Simulation.StampVoltageSource(0, nodes[0], voltSource, getVoltage());
			else
				Simulation.StampVoltageSource(0, nodes[0], voltSource);
		}

		public override void doStep()
		{
			if (waveform != WaveForm.DC)
				Simulation.UpdateVoltageSource(0, nodes[0], voltSource, getVoltage());
		}

		public override double MinSimBandwidth => waveform == WaveForm.DC ? 0 : frequency * CircuitElm.SimBandwidthMultiplier;

		public override void getInfo(string[] arr)
		{
			arr[0] = waveform == WaveForm.DC ? "voltage rail" : "rail (" + waveform.ToString().ToLowerInvariant() + ")";
			arr[1] = "V = " + getVoltageText(volts[0]);
			arr[2] = "I = " + getCurrentText(getCurrent());
			if (waveform != WaveForm.DC)
				arr[3] = "f = " + getUnitText(frequency, "Hz");
		}
	}

	/// <summary>
	/// A rail that swings as a square wave.
	/// </summary>
	public class SquareRailElm : RailElm
	{
		public SquareRailElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st, WaveForm.Square)
		{
		}

		public override int GetTypeId() => 186;
	}

	/// <summary>
	/// A logic clock: a square wave between 0 and 5 V at 100 Hz.
	/// </summary>
	public class ClockElm : RailElm
	{
		public ClockElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st, WaveForm.Square)
		{
			if (st == null)
			{
				maxVoltage = 2.5;
				bias = 2.5;
				frequency = 100;
			}
		}

		public override int GetTypeId() => 187;
	}

	/// <summary>
	/// A DC rail whose voltage is set by the user while the circuit runs.
	/// </summary>
	public class VarRailElm : RailElm
	{
		public VarRailElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st, WaveForm.DC)
		{
		}

		public override int GetTypeId() => 172;

		/// <summary>
		/// Changing the voltage takes effect at the next analysis, since a DC rail is stamped once.
		/// </summary>
		public double Voltage
		{
			get => maxVoltage + bias;
			set
			{
				maxVoltage = value - bias;
				Circuit?.SetNeedsAnalysis();
			}
		}
	}

	/// <summary>
	/// An amplitude-modulated source: a carrier whose amplitude follows a slower signal.
	/// </summary>
	public class AMElm : RailElm
	{
		protected double signalFrequency = 40;

		public AMElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st, WaveForm.AC)
		{
			if (st == null)
				frequency = 1000;
			else if (st.hasMoreTokens())
				signalFrequency = st.nextDouble();
		}

		public override int GetTypeId() => 200;

		public override string dump() => base.dump() + " " + dumpValue(signalFrequency);

		public override double getVoltage()
		{
			double t = Circuit?.SimTime ?? 0;
			return maxVoltage * (Math.Sin(2 * Math.PI * signalFrequency * t) + 1) / 2 * Math.Sin(2 * Math.PI * frequency * t) + bias;
		}
	}

	/// <summary>
	/// A frequency-modulated source: a carrier whose frequency swings by the deviation with a slower
	/// signal.
	/// </summary>
	public class FMElm : RailElm
	{
		protected double signalFrequency = 40, deviation = 200;
		double _phase, _lastTime;

		public FMElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st, WaveForm.AC)
		{
			if (st == null)
				frequency = 1000;
			else if (st.hasMoreTokens())
			{
				signalFrequency = st.nextDouble();
				deviation = st.nextDouble();
			}
		}

		public override int GetTypeId() => 201;

		public override string dump() => base.dump() + " " + dumpValue(signalFrequency) + " " + dumpValue(deviation);

		public override void reset()
		{
			base.reset();
			_phase = _lastTime = 0;
		}

		/// <summary>
		/// The phase is integrated, so a change of frequency does not jump the wave.
		/// </summary>
		public override double getVoltage()
		{
			double t = Circuit?.SimTime ?? 0;
			double f = frequency + deviation * Math.Sin(2 * Math.PI * signalFrequency * t);
			_phase += 2 * Math.PI * f * (t - _lastTime);
			_lastTime = t;
			return maxVoltage * Math.Sin(_phase) + bias;
		}
	}

	/// <summary>
	/// An AC voltage source.
	/// </summary>
	public class ACVoltageElm : VoltageElm
	{
		public ACVoltageElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
		{
			if (st == null)
				waveform = WF_AC;
		}

		public override int GetTypeId() => 170;
	}
}
