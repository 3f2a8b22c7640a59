using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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

        public bool IsRunning => state == SimState.Running;

        /// <summary>
        /// Every circuit's simulator, so that all can be told the circuits changed.
        /// </summary>
        static readonly List<System.WeakReference<Simulator>> all = new List<System.WeakReference<Simulator>>();

        public Simulator()
        {
            lock (all)
            {
                all.RemoveAll(w => !w.TryGetTarget(out _));
                all.Add(new System.WeakReference<Simulator>(this));
            }
        }

        internal static Simulator[] All
        {
            get
            {
                lock (all)
                {
                    return all.Select(w => w.TryGetTarget(out var s) ? s : null).Where(s => s != null).ToArray();
                }
            }
        }

        /// <summary>
        /// Measures real elapsed time, separate from simulated time.
        /// </summary>
        readonly Stopwatch wallTimer = new Stopwatch();

        /// <summary>
        /// The circuit being simulated.
        /// </summary>
        public Elements.Circuit Circuit { get; set; }

        public Elements.EditMode EditMode { get; set; }

        /// <summary>
        /// Set when the circuit changed since it was last analyzed.
        /// </summary>
        public bool dirty;

        /// <summary>
        /// Set when the DC operating point must be found again.
        /// </summary>
        public bool restartDC;

        public void Start()
        {
            lock (netlistWires)
            {
                if (state == SimState.Running)
                {
                    return;
                }
                state = SimState.Running;
            }
            wallTimer.Restart();
            updateThread = new Thread(UpdateThread) { IsBackground = true, Name = "Simulator" };
            updateThread.Start(this);
        }

        /// <summary>
        /// Runs the simulation until it is stopped, analysing the circuit again whenever it
        /// changed, at about 60 steps a second of wall time.
        /// </summary>
        static void UpdateThread(object arg)
        {
            var sim = (Simulator)arg;
            while (sim.state == SimState.Running)
            {
                if (sim._needsAnalysis || sim.dirty)
                {
                    List<Elements.Wire> wires;
                    lock (sim.netlistWires)
                    {
                        // The circuit's wires as they are now are the netlist.
                        if (sim.Circuit != null)
                        {
                            sim.netlistWires.Clear();
                            sim.netlistWires.AddRange(sim.Circuit.Children.OfType<Elements.Wire>());
                        }
                        wires = sim.netlistWires.ToList();
                    }
                    var needsReset = sim._needsReset || sim.restartDC;
                    sim._needsAnalysis = sim._needsReset = sim.dirty = sim.restartDC = false;
                    var next = new Simulation(wires, needsReset) { ShouldAutoSetBandwidth = sim.autoSetBandwidth };
                    // Analysed again without a reset, the circuit goes on from the time it had.
                    if (!needsReset && sim.LastSimulation != null)
                    {
                        next.ContinueFrom(sim.LastSimulation);
                    }
                    sim.LastSimulation = next;
                }
                sim.LastSimulation?.Update();
                Thread.Sleep(16);
            }
        }

        public void Stop()
        {
            lock (netlistWires)
            {
                if (state != SimState.Running)
                {
                    return;
                }
                state = SimState.Stopped;
            }
            updateThread?.Join();
            wallTimer.Stop();
        }

        public void FinalStop()
        {
            Stop();
            state = SimState.FinalStop;
        }

        public void AddWire(Elements.Wire wire)
        {
            netlistWires.Add(wire);
            SetNeedsAnalysis();
        }

        public void RemoveWire(Elements.Wire wire)
        {
            netlistWires.Remove(wire);
            SetNeedsAnalysis();
        }

        public void SetNeedsAnalysis()
        {
            _needsAnalysis = true;
        }

        public void SetNeedsReset()
        {
            _needsReset = true;
            _needsAnalysis = true;
        }

        public void RestartDCAnalysis()
        {
            restartDC = true;
            SetNeedsAnalysis();
        }

        /// <summary>
        /// Takes the circuit's wires as the netlist to analyse.
        /// </summary>
        public void CalcCircuitInfo()
        {
            if (Circuit == null)
            {
                return;
            }
            lock (netlistWires)
            {
                netlistWires.Clear();
                netlistWires.AddRange(Circuit.Children.OfType<Elements.Wire>());
            }
            SetNeedsAnalysis();
        }

        public void Reset()
        {
            SetNeedsReset();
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
