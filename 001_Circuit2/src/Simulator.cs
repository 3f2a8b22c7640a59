using System.Diagnostics;
using System.Threading;

namespace Circuit2
{
    // Handles simulation
    public class Simulator
    {
        /// <summary>
        /// The state starts Stopped.
        /// </summary>
        SimState state = SimState.Stopped;
        Thread updateThread;

        /// <summary>
        /// Both flags start set, so the first run analyzes and resets the circuit.
        /// </summary>
        bool _needsAnalysis = true;
        bool _needsReset = true;

        readonly Utilities.Collection<Elements.Wire> netlistWires = new Utilities.Collection<Elements.Wire>();
        bool autoSetBandwidth;

        public bool ShouldAutoSetBandwidth
        {
            set { autoSetBandwidth = value; }
        }

        public Simulation LastSimulation { get; private set; }

        /// <summary>
        /// Measures real elapsed time, separate from simulated time.
        /// </summary>
        readonly Stopwatch wallTimer = new Stopwatch();

        public void Start()
        {
        }

        static void UpdateThread(object arg)
        {
        }

        public void Stop()
        {
        }

        public void FinalStop()
        {
        }

        public void AddWire(Elements.Wire wire)
        {
        }

        public void RemoveWire(Elements.Wire wire)
        {
        }

        public void SetNeedsAnalysis()
        {
        }

        public void SetNeedsReset()
        {
        }

        /// <summary>
        /// FinalStop is a separate state from Stopped.
        /// </summary>
        enum SimState
        {
            Stopped,
            Running,
            FinalStop,
        }
    }
}
