using System;
using System.Linq;
using Circuit2.Elements;

namespace Circuit2
{
	public partial class Simulation
	{
		/// <summary>
		/// The voltage of each net, by net number.
		/// </summary>
		public double[] volts = new double[0];

		/// <summary>
		/// Simulated time so far, in seconds.
		/// </summary>
		public double RunTime => SimTime;

		public bool IsPlaying { get; set; }

		/// <summary>
		/// Simulated time and the step, in seconds, as the parts read them.
		/// </summary>
		public double Time => SimTime;

		public double TimeStep => SimTimeStep;

		/// <summary>
		/// A part that samples fast (a scope) bounds the step; the smallest bound asked for
		/// holds until the next analysis.
		/// </summary>
		public double MaximumTimeStep
		{
			get => SimTimeStep;
			set
			{
				if (value > 0 && value < SimTimeStep)
				{
					SimTimeStep = value;
				}
			}
		}

		/// <summary>
		/// The slowest bandwidth the simulation follows, in Hz.
		/// </summary>
		public ulong MinSimBandwidth => simBandwidth;

		/// <summary>
		/// The smallest conductance a branch has, from which an open contact's resistance is taken.
		/// </summary>
		public readonly double MinimumBranchConductance = 1 / Circuit.CircuitElm.OpenSwitchResistance;

		public const ulong DefaultSimBandwidth = 1000;

		/// <summary>
		/// The conductance to the ground through which a held net is held at its voltage.
		/// </summary>
		public const double HoldConductance = 1e9;

		public const int MaxSubIterations = 5000;

		/// <summary>
		/// Set when the simulation stopped at an error, with its message.
		/// </summary>
		public bool HasError { get; private set; }

		public string ErrorMessage { get; private set; }

		/// <summary>
		/// Raised on the main thread after the simulation reported an error.
		/// </summary>
		public event EventHandler Error;

		/// <summary>
		/// The right side of the circuit's equations and their last solution, as the parts' own
		/// models set and read them.
		/// </summary>
		public SolverMA Solver { get; }

		Netlist netlist;
		ElementNets[] elements;
		int[] circuitPermute = new int[0];
		bool circuitNonLinear;
		double[] origMatrix = new double[0], origRightSide = new double[0];
		bool shouldAutoSetBandwidth, keepInRealTime, logAnalysisTiming;
		bool failedToConverge, pendingError, needsReset;
		ulong simBandwidth;
		int subIterations = 1;
		readonly System.Diagnostics.Stopwatch wallClock = new System.Diagnostics.Stopwatch();
		double wallStartSimTime;

		/// <summary>
		/// The element being stamped, with its nets, whose branches AddBranch adds.
		/// </summary>
		ElementNets stamping;

		/// <summary>
		/// A branch of the element being stamped joins the two nets: its conductance is stamped
		/// between them.
		/// </summary>
		public void AddBranch(int n1, int n2)
		{
			StampConductance(n1, n2, stamping?.Element.Conductance ?? MinimumBranchConductance);
		}

		/// <summary>
		/// The elements whose sources take their value again every step, and whether their stamps
		/// are being run again for it.
		/// </summary>
		readonly System.Collections.Generic.List<ElementNets> restamped = new System.Collections.Generic.List<ElementNets>();
		bool restamping;

		/// <summary>
		/// A source of v volts from n1 to n2 (n2 the positive end) behind a series resistance of r
		/// ohms. The element's stamp runs again at every step, where only the value is set: a
		/// source that follows the time (a generator) or its settings (a supply) takes its value
		/// then.
		/// </summary>
		public void StampVoltageSource(int n1, int n2, int vs, double r, double v)
		{
			if (restamping)
			{
				UpdateVoltageSource(n1, n2, vs, v);
				return;
			}
			StampVoltageSource(n1, n2, vs, v);
			StampMatrix(nodeListCount + vs, nodeListCount + vs, r);
			if (stamping != null && !restamped.Contains(stamping))
			{
				restamped.Add(stamping);
			}
		}

		/// <summary>
		/// Runs the stamps of the sources that take their value every step.
		/// </summary>
		void RestampSources()
		{
			restamping = true;
			try
			{
				foreach (var en in restamped)
				{
					en.Element.Stamp(this, en.nets, en.volts);
				}
			}
			finally
			{
				restamping = false;
			}
		}

		/// <summary>
		/// Solves the step with the values set so far, for a part that works its step out on the
		/// nets' voltages at once; the nets take them until the iteration's own solve.
		/// </summary>
		public void SolveStep()
		{
			if (circuitMatrixFullSize == 0)
			{
				return;
			}
			var m = _circuitMatrix;
			var permute = circuitPermute;
			var x = (double[])_circuitRightSide.Clone();
			if (circuitNonLinear)
			{
				m = (double[])_circuitMatrix.Clone();
				StampHeld(m, x);
				permute = new int[circuitMatrixFullSize];
				if (lu_factor(m, circuitMatrixFullSize, permute) != 0)
				{
					return;
				}
			}
			lu_solve(m, circuitMatrixFullSize, permute, x);
			for (var n = 0; n < nodeListCount; n++)
			{
				SetNetVoltage(n, x[n]);
			}
		}

		/// <summary>
		/// Holds each net held in this step at its voltage, through HoldConductance to the ground,
		/// in the matrix m and the right side x.
		/// </summary>
		void StampHeld(double[] m, double[] x)
		{
			foreach (var h in Solver.Held)
			{
				m[h.Key * (circuitMatrixFullSize + 1)] += HoldConductance;
				x[h.Key] += HoldConductance * h.Value;
			}
		}

		/// <summary>
		/// Goes on from the time the earlier simulation of the circuit had reached.
		/// </summary>
		public void ContinueFrom(Simulation previous)
		{
			SimTime = previous.SimTime;
			SetSimTimeToNow();
		}

		/// <summary>
		/// Gives net n its solved voltage: the parts on it and their ports take it.
		/// </summary>
		void SetNetVoltage(int n, double voltage)
		{
			volts[n] = voltage;
			var net = netlist.Nets[n];
			net.voltage = voltage;
			foreach (var l in net.Links)
			{
				l.Element.SetNetVoltage(this, l.Nets.nets, l.Nets.volts, l.PostIndex, voltage);
				if (l.PostIndex < l.Element.CircuitPortCount)
				{
					l.Element.Ports[l.PostIndex].SetVoltage(voltage);
				}
			}
		}

		internal void SetRightSide(int row, double value)
		{
			if (row > 0 && row < _circuitRightSide.Length)
			{
				_circuitRightSide[row] = value;
			}
		}
	}

	public partial class Simulation
	{
		/// <summary>
		/// What the simulations share: the services parts offer them (chips among them), and the
		/// circuits' graph, assembled again when a part changed.
		/// </summary>
		public static class SimulationManager
		{
			static readonly System.Collections.Generic.List<object> services = new System.Collections.Generic.List<object>();

			public static object[] Services
			{
				get
				{
					lock (services)
					{
						return services.ToArray();
					}
				}
			}

			public static void AddService(object service)
			{
				lock (services)
				{
					if (!services.Contains(service))
					{
						services.Add(service);
					}
				}
			}

			/// <summary>
			/// The bandwidth a simulation runs at while parts make sound: the lowest the sounders
			/// take, which sets the rate of their samples.
			/// </summary>
			public static ulong LowSimBandwidth => CircuitElement.MinAudioSimBandwidth;

			/// <summary>
			/// The simulation's steps a second at that bandwidth (ten a cycle, as its time step takes).
			/// </summary>
			public static ulong OscilloscopeTimeBase => 10 * LowSimBandwidth;

			/// <summary>
			/// Every circuit is analysed again.
			/// </summary>
			public static void AssembleCircuitGraph()
			{
				foreach (var s in Simulator.All)
				{
					s.SetNeedsAnalysis();
				}
			}
		}
	}

	/// <summary>
	/// The right side of the simulation's matrix equations, row by row: the current driven into
	/// a net, or the voltage of a source on its row.
	/// </summary>
	public class SolverMA
	{
		readonly Simulation simulation;

		public SolverMA(Simulation simulation)
		{
			this.simulation = simulation;
		}

		/// <summary>
		/// The nets held in this step, each at its voltage.
		/// </summary>
		internal readonly System.Collections.Generic.Dictionary<int, double> Held = new System.Collections.Generic.Dictionary<int, double>();

		/// <summary>
		/// Holds net n at u volts in this step (the ground stays at 0).
		/// </summary>
		public void SetU(int n, double u)
		{
			if (n > 0)
				Held[n] = u;
		}

		/// <summary>
		/// Adds a current flowing into net n in this step.
		/// </summary>
		public void AddJunctionCurrent(int n, double current) => simulation.StampRightSide(n, current);

		/// <summary>
		/// Sets the current flowing into the net of the element's port in this step.
		/// </summary>
		public void SetJunctionCurrent(int elementId, Port port, double current) => simulation.SetRightSide(port.Net, current);

		/// <summary>
		/// The current that holding net n drove into it in the last solved step.
		/// </summary>
		public double Current(int n) => Held.TryGetValue(n, out var u) ? Simulation.HoldConductance * (u - simulation.volts[n]) : 0;

		/// <summary>
		/// Simulated time, in seconds.
		/// </summary>
		public double T => simulation.SimTime;
	}

	/// <summary>
	/// Settings shared by every simulation.
	/// </summary>
	public static class SimulationCore
	{
		/// <summary>
		/// When set, elements with two points are simulated as wires.
		/// </summary>
		public static bool simplify;
	}
}
