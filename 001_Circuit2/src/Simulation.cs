using System;
using System.Collections.Generic;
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
			public FindPathInfo(FindPathType type,
				CircuitElement startElm, int d, Netlist nodeList)
			{
			}
		}

		private class Net
		{
		}

		private class NetBuilder
		{
			public NetBuilder()
			{
			}
			/// <summary>
			/// This overload lets the caller mark the net as internal.
			/// </summary>
			public NetBuilder(bool isInternal)
			{
			}

			public void RemoveLinkToElement(CircuitElement elm)
			{
			}
		}

		private class NetLink
		{
			public NetLink(int postIndex, CircuitElement elm,
				ElementNets nets)
			{
			}
		}

		private class ElementNets
		{
		}

		private class Netlist
		{
		}

		private class NetlistBuilder
		{
			/// <summary>
			/// inputWires may be null.
			/// </summary>
			public NetlistBuilder(Simulation sim, List<Wire>? inputWires)
			{
			}

			void AddElement(CircuitElement element)
			{
			}

			void AddElementNets(ElementNets en)
			{
			}

			void AddWire(Wire wire, PortRef start, PortRef end)
			{
			}

			void SetNet(ElementNets element, int portIndex, int netIndex)
			{
			}

			void AutoSetGround()
			{
			}
		}

		public bool ShouldAutoSetBandwidth
		{
			set
			{
			}
		}

		/// <summary>
		/// JsonIgnore keeps this setting out of Simulation's JSON reading and writing.
		/// ShouldAutoSetBandwidth and SimBandwidth have no such attribute.
		/// </summary>
		[JsonIgnore]
		public bool KeepInRealTime
		{
			set
			{
			}
		}

		[JsonIgnore]
		public bool LogAnalysisTiming
		{
			set
			{
			}
		}

		/// <summary>
		/// Takes the same two arguments as AnalyzeCircuit.
		/// </summary>
		public Simulation(List<Wire> netlistWires, bool needsReset)
		{
		}

		public void FailConvergence()
		{
		}

		void ReportError(string message)
		{
		}

		void ReportError(Exception error)
		{
		}

		/// <summary>
		/// element may be null, which reports an error with no element attached.
		/// </summary>
		void ReportError(Exception error, CircuitElement? element)
		{
		}

		void ReportError(string message, CircuitElement element)
		{
		}

		void ReportWarning(string message, CircuitElement element)
		{
		}

		void InvokePendingErrorEvent()
		{
		}

		void LogWriteLine(string format, params object[] args)
		{
		}

		void AnalyzeCircuit(List<Wire> netlistWires, bool needsReset)
		{
		}

		void ReportFactorFailed(int badMatrixIndex)
		{
		}

		public ulong SimBandwidth
		{
			set
			{
			}
		}

		void AutoSetBandwidth()
		{
		}

		public void SetSimTimeToNow()
		{
		}

		public void Update(bool singleFrame = false)
		{
		}

		public void SetNeedsReset()
		{
		}

		void RunCircuit(bool singleFrame)
		{
		}
	}
}
