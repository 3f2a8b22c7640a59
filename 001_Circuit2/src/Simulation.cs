using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using OpenTK;
using Circuit2.Elements;
using SceneKit;
using Circuit2.Elements.Actuators;

namespace Circuit2
{
	public partial class Simulation : Circuit.SimulationBase
	{
		private class FindPathInfo
		{
			readonly FindPathType type;
			readonly CircuitElement startElm;
			readonly int dest;
			readonly Netlist netlist;
			bool[] visited;

			public FindPathInfo(FindPathType type,
				CircuitElement startElm, int d, Netlist nodeList)
			{
				this.type = type;
				this.startElm = startElm;
				dest = d;
				netlist = nodeList;
			}

			/// <summary>
			/// Whether net n reaches the destination through elements of the kind looked for
			/// (voltage sources and wires for VOLTAGE), leaving out the element it starts from.
			/// </summary>
			public bool FindPath(int n)
			{
				visited = new bool[netlist.Nets.Count];
				return FindPathFrom(n);
			}

			bool FindPathFrom(int n)
			{
				if (n == dest)
					return true;
				if (visited[n])
					return false;
				visited[n] = true;
				foreach (var en in netlist.Elements)
				{
					if (en.Element == startElm || !Passes(en.Element))
						continue;
					var ns = en.Element is Connection c ? new[] { c.ActiveStartPort.Net, c.ActiveEndPort.Net } : en.nets.Take(en.Element.CircuitPortCount).ToArray();
					if (ns.Contains(n) && ns.Any(m => m != n && FindPathFrom(m)))
						return true;
				}
				return false;
			}

			bool Passes(CircuitElement e)
			{
				switch (type)
				{
					case FindPathType.VOLTAGE:
						// A source straight between two ports, with no node of its own.
						return e is Wire || e.VoltageSourceCount > 0 && e.CircuitPortCount == 2 && e.InternalNodeCount == 0;
					default:
						return e is Wire;
				}
			}
		}

		private class Net
		{
			public readonly List<NetLink> Links;
			public readonly bool IsInternal;
			public double voltage;

			public Net(NetBuilder builder)
			{
				Links = builder.Links;
				IsInternal = builder.IsInternal;
			}
		}

		private class NetBuilder
		{
			public readonly List<NetLink> Links = new List<NetLink>();
			public readonly bool IsInternal;

			public NetBuilder()
			{
			}
			/// <summary>
			/// This overload lets the caller mark the net as internal.
			/// </summary>
			public NetBuilder(bool isInternal)
			{
				IsInternal = isInternal;
			}

			public void RemoveLinkToElement(CircuitElement elm)
			{
				Links.RemoveAll(l => l.Element == elm);
			}
		}

		private class NetLink
		{
			public readonly int PostIndex;
			public readonly CircuitElement Element;
			public readonly ElementNets Nets;

			public NetLink(int postIndex, CircuitElement elm,
				ElementNets nets)
			{
				PostIndex = postIndex;
				Element = elm;
				Nets = nets;
			}
		}

		/// <summary>
		/// An element's nets (its circuit ports', then its internal nodes') and the numbers of its
		/// voltage sources: the arrays handed to its Stamp, DoStep and CalculateCurrent.
		/// </summary>
		private class ElementNets
		{
			public readonly CircuitElement Element;
			public readonly int[] nets;
			public readonly int[] volts;

			public ElementNets(CircuitElement element)
			{
				Element = element;
				nets = new int[element.CircuitPortCount + element.InternalNodeCount];
				volts = new int[element.VoltageSourceCount];
			}
		}

		private class Netlist
		{
			public readonly List<Net> Nets = new List<Net>();
			public readonly List<ElementNets> Elements = new List<ElementNets>();
			/// <summary>
			/// The element of each voltage source, by the source's number.
			/// </summary>
			public readonly List<CircuitElement> VoltageSources = new List<CircuitElement>();
			public int VoltageSourceCount => VoltageSources.Count;
		}

		private class NetlistBuilder
		{
			readonly Simulation sim;
			readonly List<NetBuilder> nets = new List<NetBuilder>();
			readonly Dictionary<CircuitElement, ElementNets> elements = new Dictionary<CircuitElement, ElementNets>();
			readonly List<ElementNets> order = new List<ElementNets>();

			/// <summary>
			/// The nets, net 0 the ground, and the elements the wires join.
			/// </summary>
			public readonly Netlist Netlist = new Netlist();

			/// <summary>
			/// inputWires may be null.
			/// </summary>
			public NetlistBuilder(Simulation sim, List<Wire>? inputWires)
			{
				this.sim = sim;
				// Each port is a net of its own; a wire is a conductance between the nets of the
				// ports at its ends.
				foreach (var w in inputWires ?? new List<Wire>())
				{
					if (w.Start?.Element is CircuitElement && w.End?.Element is CircuitElement && w.Start.Port != null && w.End.Port != null)
					{
						AddWire(w, w.Start, w.End);
					}
				}
				AutoSetGround();
				foreach (var b in nets)
				{
					Netlist.Nets.Add(new Net(b));
				}
				Netlist.Elements.AddRange(order);
				foreach (var en in order)
				{
					for (var j = 0; j < en.volts.Length; j++)
					{
						en.volts[j] = Netlist.VoltageSourceCount;
						Netlist.VoltageSources.Add(en.Element);
					}
				}
			}

			void AddElement(CircuitElement element)
			{
				if (elements.ContainsKey(element))
				{
					return;
				}
				var en = new ElementNets(element);
				elements[element] = en;
				for (var i = 0; i < en.nets.Length; i++)
				{
					nets.Add(new NetBuilder(i >= element.CircuitPortCount));
					SetNet(en, i, nets.Count - 1);
				}
				AddElementNets(en);
			}

			void AddElementNets(ElementNets en)
			{
				order.Add(en);
			}

			void AddWire(Wire wire, PortRef start, PortRef end)
			{
				AddElement((CircuitElement)start.Element);
				AddElement((CircuitElement)end.Element);
				if (!elements.ContainsKey(wire))
				{
					elements[wire] = new ElementNets(wire);
					AddElementNets(elements[wire]);
				}
			}

			void SetNet(ElementNets element, int portIndex, int netIndex)
			{
				element.nets[portIndex] = netIndex;
				nets[netIndex].Links.Add(new NetLink(portIndex, element.Element, element));
				if (portIndex < element.Element.CircuitPortCount)
				{
					element.Element.Ports[portIndex].Net = netIndex;
				}
			}

			/// <summary>
			/// Net 0 is the ground: the negative port of the first voltage source, or the first
			/// net when there is none. The nets are numbered again around it.
			/// </summary>
			void AutoSetGround()
			{
				if (nets.Count == 0)
				{
					nets.Add(new NetBuilder());
					return;
				}
				var source = order.FirstOrDefault(en => en.Element is Elements.Primitives.Voltage);
				var ground = source != null ? source.nets[1] : 0;
				var g = nets[ground];
				nets.RemoveAt(ground);
				nets.Insert(0, g);
				for (var n = 0; n < nets.Count; n++)
				{
					foreach (var l in nets[n].Links)
					{
						l.Nets.nets[l.PostIndex] = n;
						if (l.PostIndex < l.Element.CircuitPortCount)
						{
							l.Element.Ports[l.PostIndex].Net = n;
						}
					}
				}
			}
		}

		public bool ShouldAutoSetBandwidth
		{
			get => shouldAutoSetBandwidth;
			set
			{
				shouldAutoSetBandwidth = value;
				if (value)
				{
					AutoSetBandwidth();
				}
			}
		}

		/// <summary>
		/// JsonIgnore keeps this setting out of Simulation's JSON reading and writing.
		/// ShouldAutoSetBandwidth and SimBandwidth have no such attribute.
		/// </summary>
		[JsonIgnore]
		public bool KeepInRealTime
		{
			get => keepInRealTime;
			set
			{
				keepInRealTime = value;
				SetSimTimeToNow();
			}
		}

		[JsonIgnore]
		public bool LogAnalysisTiming
		{
			get => logAnalysisTiming;
			set
			{
				logAnalysisTiming = value;
			}
		}

		/// <summary>
		/// Takes the same two arguments as AnalyzeCircuit.
		/// </summary>
		public Simulation(List<Wire> netlistWires, bool needsReset)
		{
			Solver = new SolverMA(this);
			SimBandwidth = DefaultSimBandwidth;
			AnalyzeCircuit(netlistWires, needsReset);
		}

		public void FailConvergence()
		{
			converged = false;
			failedToConverge = true;
			ReportError("Convergence failed!");
		}

		void ReportError(string message)
		{
			ReportError(message, null);
		}

		void ReportError(Exception error)
		{
			ReportError(error, null);
		}

		/// <summary>
		/// element may be null, which reports an error with no element attached.
		/// </summary>
		void ReportError(Exception error, CircuitElement? element)
		{
			ReportError(error.Message, element);
		}

		void ReportError(string message, CircuitElement element)
		{
			// The simulation stops at an error; the element it names smokes at its next stamp.
			HasError = true;
			ErrorMessage = message;
			element?.SetSimulatorError(message);
			pendingError = true;
			LogWriteLine("Error: {0}", message);
		}

		void ReportWarning(string message, CircuitElement element)
		{
			element?.SetSimulatorError(message);
			LogWriteLine("Warning: {0}", message);
		}

		void InvokePendingErrorEvent()
		{
			if (!pendingError)
			{
				return;
			}
			pendingError = false;
			var handler = Error;
			if (handler != null)
			{
				Foundation.NSRunLoop.Main.BeginInvokeOnMainThread(() => handler(this, EventArgs.Empty));
			}
		}

		void LogWriteLine(string format, params object[] args)
		{
			System.Diagnostics.Debug.WriteLine(format, args);
		}

		void AnalyzeCircuit(List<Wire> netlistWires, bool needsReset)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			try
			{
				netlist = new NetlistBuilder(this, netlistWires).Netlist;
				elements = netlist.Elements.ToArray();
				nodeListCount = netlist.Nets.Count;
				circuitMatrixFullSize = circuitMatrixSize = nodeListCount + netlist.VoltageSourceCount;
				_circuitMatrix = new double[circuitMatrixFullSize * circuitMatrixFullSize];
				_circuitRightSide = new double[circuitMatrixFullSize];
				circuitPermute = new int[circuitMatrixFullSize];
				circuitRowInfo = new Circuit.RowInfo[circuitMatrixFullSize];
				for (var i = 0; i < circuitMatrixFullSize; i++)
				{
					circuitRowInfo[i] = new Circuit.RowInfo { type = i < nodeListCount ? Circuit.RowInfoType.VOLTAGE : Circuit.RowInfoType.VSRC };
				}
				volts = new double[nodeListCount];
				_maxVoltageSinceAnalysis = 0;
				if (needsReset)
				{
					foreach (var en in elements)
					{
						en.Element.Reset(Element.ResetOptions.ResetElectronics);
					}
				}
				foreach (var en in elements)
				{
					en.Element.ClearSimulatorError();
					stamping = en;
					// A wire finds its nets on the ports at its ends.
					en.Element.Stamp(this, en.Element is Connection ? null : en.nets, en.volts);
				}
				stamping = null;
				// Nets joined to nothing else would leave the matrix singular: each is held to the
				// ground through the largest resistance the simulation allows.
				for (var n = 1; n < nodeListCount; n++)
				{
					StampMatrix(n, n, MinimumBranchConductance);
				}
				foreach (var en in elements)
				{
					if (en.Element.VoltageSourceCount > 0 && en.Element.CircuitPortCount == 2 && en.Element.InternalNodeCount == 0 && !(en.Element is Connection)
						&& new FindPathInfo(FindPathType.VOLTAGE, en.Element, en.nets[1], netlist).FindPath(en.nets[0]))
					{
						ReportError("Voltage source/wire loop with no resistance!", en.Element);
						return;
					}
				}
				circuitNonLinear = circuitRowInfo.Any(r => r.lsChanges) || elements.Any(en => en.Element.IsNonLinear);
				origMatrix = (double[])_circuitMatrix.Clone();
				origRightSide = (double[])_circuitRightSide.Clone();
				if (!circuitNonLinear && circuitMatrixFullSize > 0)
				{
					var bad = lu_factor(_circuitMatrix, circuitMatrixFullSize, circuitPermute);
					if (bad != 0)
					{
						ReportFactorFailed(bad - 1);
						return;
					}
				}
				if (shouldAutoSetBandwidth)
				{
					AutoSetBandwidth();
				}
				SetSimTimeToNow();
			}
			catch (Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				stamping = null;
				if (logAnalysisTiming)
				{
					LogWriteLine("Analysis of {0} elements took {1} ms", elements?.Length ?? 0, watch.ElapsedMilliseconds);
				}
			}
		}

		void ReportFactorFailed(int badMatrixIndex)
		{
			// The row stands for a net, or for the current of a voltage source; the element on it
			// is the one reported.
			CircuitElement element = null;
			if (badMatrixIndex < nodeListCount)
			{
				element = netlist.Nets[badMatrixIndex].Links.FirstOrDefault()?.Element;
			}
			else
			{
				element = netlist.VoltageSources[badMatrixIndex - nodeListCount];
			}
			ReportError("Singular matrix!", element);
		}

		public ulong SimBandwidth
		{
			get => simBandwidth;
			set
			{
				// A step is a tenth of the period of the fastest signal to follow; the steps a
				// frame are those that fill one sixtieth of a second, at most 2000.
				simBandwidth = Math.Max(1, value);
				SimTimeStep = 1.0 / (10.0 * simBandwidth);
				subIterations = (int)Math.Max(1, Math.Min(2000, Math.Round(1.0 / 60 / SimTimeStep)));
			}
		}

		void AutoSetBandwidth()
		{
			var bandwidth = DefaultSimBandwidth;
			foreach (var en in elements ?? new ElementNets[0])
			{
				bandwidth = Math.Max(bandwidth, en.Element.NeedsAudioSimBandwidth ? CircuitElement.MinAudioSimBandwidth : en.Element.MinSimBandwidth);
			}
			SimBandwidth = bandwidth;
		}

		public void SetSimTimeToNow()
		{
			wallClock.Restart();
			wallStartSimTime = SimTime;
		}

		public void Update(bool singleFrame = false)
		{
			if (!HasError && !needsReset)
			{
				RunCircuit(singleFrame);
			}
			else if (needsReset)
			{
				needsReset = false;
				SimTime = 0;
				foreach (var en in elements ?? new ElementNets[0])
				{
					en.Element.Reset(Element.ResetOptions.ResetElectronics);
				}
				SetSimTimeToNow();
			}
			InvokePendingErrorEvent();
		}

		public void SetNeedsReset()
		{
			needsReset = true;
		}

		void RunCircuit(bool singleFrame)
		{
			if (circuitMatrixFullSize == 0 || elements == null)
			{
				return;
			}
			// In real time the steps catch the simulated time up with the wall clock; otherwise a
			// frame takes its set number of steps.
			var iterations = singleFrame ? 1 : subIterations;
			if (keepInRealTime && !singleFrame)
			{
				var behind = wallStartSimTime + wallClock.Elapsed.TotalSeconds - SimTime;
				iterations = (int)Math.Max(0, Math.Min(2000, Math.Ceiling(behind / SimTimeStep)));
			}
			for (var iter = 0; iter < iterations; iter++)
			{
				foreach (var en in elements)
				{
					en.Element.StartIteration(this);
				}
				int subiter;
				for (subiter = 0; subiter < MaxSubIterations; subiter++)
				{
					converged = true;
					Array.Copy(origRightSide, _circuitRightSide, circuitMatrixFullSize);
					RestampSources();
					if (circuitNonLinear)
					{
						Array.Copy(origMatrix, _circuitMatrix, origMatrix.Length);
					}
					Solver.Held.Clear();
					foreach (var en in elements)
					{
						en.Element.DoStep(this, en.Element is Connection ? null : en.nets, en.volts);
					}
					// Once a net is held, the matrix is made again at every step.
					if (Solver.Held.Count > 0 && !circuitNonLinear)
					{
						circuitNonLinear = true;
						Array.Copy(origMatrix, _circuitMatrix, origMatrix.Length);
					}
					StampHeld(_circuitMatrix, _circuitRightSide);
					if (circuitNonLinear)
					{
						// Newton steps go on until no element sees its values move.
						if (converged && subiter > 0)
						{
							break;
						}
						var bad = lu_factor(_circuitMatrix, circuitMatrixFullSize, circuitPermute);
						if (bad != 0)
						{
							ReportFactorFailed(bad - 1);
							return;
						}
					}
					lu_solve(_circuitMatrix, circuitMatrixFullSize, circuitPermute, _circuitRightSide);
					for (var j = 0; j < circuitMatrixFullSize; j++)
					{
						var res = _circuitRightSide[j];
						if (double.IsNaN(res) || double.IsInfinity(res))
						{
							ReportError("Simulation produced an invalid value (NaN or infinity).");
							return;
						}
						if (j < nodeListCount)
						{
							SetNetVoltage(j, res);
						}
						else
						{
							var vs = j - nodeListCount;
							netlist.VoltageSources[vs].SetCurrent(vs, res);
						}
					}
					if (!circuitNonLinear)
					{
						break;
					}
				}
				if (subiter == MaxSubIterations)
				{
					FailConvergence();
					return;
				}
				foreach (var en in elements)
				{
					en.Element.CalculateCurrent(this, en.Element is Connection ? null : en.nets, en.volts);
				}
				SimTime += SimTimeStep;
			}
		}
	}
}
