/*
 * Holds one circuit's elements and simulates it by modified nodal analysis: node voltages plus one
 * current per voltage source are solved from a dense matrix each time step. It also carries the
 * editor's loading, saving, undo, selection and wire-routing logic. Update drives the simulation.
 * When an edit has flagged the circuit, AnalyzeCircuit numbers nodes and sources, stamps each
 * element except subcircuit holders, rejects loops that cannot be solved and factors the matrix.
 * RunCircuit then solves it per step and feeds the results back to the elements. A reader-writer
 * lock guards the element list, and edits only flag analysis, which the next Update runs once.
 */
using Circuit.Elements;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Numerics;
using CrossGraphics;
using Size = System.Drawing.Size;
using Rectangle = System.Drawing.Rectangle;
using PointF = System.Drawing.PointF;

namespace Circuit
{
    // contains all the code for simulating a circuit.
    public partial class CirSim : SimulationBase, IEditable, INotifyPropertyChanged
    {
        /// <summary>
        /// Monotonic clock shared by all circuits; every millisecond figure here (speed window,
        /// wall epoch, dot timing) comes from it, so they compare with each other but not with the
        /// system date.
        /// </summary>
        private static readonly Stopwatch currentTimeWatch = Stopwatch.StartNew();

        #region Simulation Parameters
        public const double DefaultSimBandwidth = 4096d;
        /// <summary>
        /// SetDefaults starts both MaxStep and SimTimeStep at this value.
        /// </summary>
        public const double DefaultSimTimeStep = 0.000244140625;
        /// <summary>
        /// The SimBandwidth setter keeps the derived time step within
        /// MinSimTimeStep..MaxSimTimeStep; the bandwidth bounds clamp its reference bandwidth.
        /// </summary>
        public const double MinSimBandwidth = 256d;
        public const double MaxSimBandwidth = 2.81474976710656e+14;
        public const double MinSimTimeStep = 3.552713678800501e-15;
        public const double MaxSimTimeStep = 0.00390625;
        /// <summary>
        /// Set when RunCircuit runs out of Newton passes, cleared by each analysis; while set, Draw
        /// marks the unconverged elements.
        /// </summary>
        private bool _failedToConverge;
        #endregion
        private long _startMillis;
        /// <summary>
        /// Speed window: SimTime and the clock reading when the current window opened; Update
        /// closes the window after a second and computes SimSpeed from these.
        /// </summary>
        private double _bsTime;
        private long _startBsMillis;
        private int _overwhelmedCount;

        private int _runCounter;
        /// <summary>
        /// Snapshots taken by AnalyzeCircuit: RunCircuit steps these arrays, not the live lists, so
        /// elements or scopes added after an analysis are not run until the next one.
        /// </summary>
        private CircuitElm[] runElms;
        private CircuitNode[] runNodes;
        private Scope[] runScopes;
        private double[] runScaleFactors;

        private const double pi = 3.14159265358979323846;
        private Random random;

        /// <summary>
        /// Repository of saved subcircuits; set through SubcircuitRepo, written by SaveSubcircuit,
        /// and its Changed event reloads matching subcircuit elements.
        /// </summary>
        private SubcircuitRepo _srepo;
        // subcircuit that contains this circuit
        private CirSim _parentCircuit;
        private const int MaxScopes = 1;
        /// <summary>
        /// Display switches read by drawing; PowerBarValue and ReadOptions set several at once, and
        /// DumpOptions writes the saved ones back into the "$" line.
        /// </summary>
        private bool _showValues;
        private bool _showErrors;
        private bool _showPosts;
        private bool _showHighlight;
        private bool _showVoltage;
        private bool _showPower;
        /// <summary>
        /// When set, moving posts or selections lays wires that keep them joined to what they
        /// touched (see KeepConnectedAfterMove).
        /// </summary>
        private bool _shouldKeepConnected;
        /// <summary>
        /// When set, AnalyzeCircuit ends by choosing the bandwidth from the elements through
        /// AutoSetBandwidth.
        /// </summary>
        private bool _shouldAutoSetBandwidth;
        private bool _autoReset;
        private bool _isEuroResistor;
        private bool _showWireBackground;
        private bool _showGrid;
        private bool _isLocked;
        private bool _showBackgroundImage;
        private int _powerBarValue;
        private bool _extraFlag;

        private bool _needsAnalysis;
        private long _wallTimeEpoch;
        private double _lastWallTimeStep;

        /// <summary>
        /// Gets the time at which the application was opened, in milliseconds since the epoch.
        /// </summary>
        public long WallTimeEpoch { get { return _wallTimeEpoch; } }

        /// <summary>
        /// Raised when a scope is added, deleted, or swapped.
        /// </summary>
        public event EventHandler ScopeListChanged;
        #region Misc Properties

        private int _gridSize;
        private int gridMask;
        private int gridRound;

        public int GridSize
        {
            get { return _gridSize; }
            set
            {
                _gridSize = value;
                // For a power-of-two size the mask clears the bits below one grid step: size 16
                // gives ~15, so 37 & mask is 32.
                gridMask = ~(_gridSize - 1);
                // Size 16 gives 7; SetCanvasSize scales and rounds the canvas with this value.
                gridRound = _gridSize / 2 - 1;
                // The grid enters the SimBandwidth setter's arithmetic, which analysis runs when
                // the bandwidth is set from the elements, so the circuit is flagged for analysis.
                SetNeedsAnalysis();
            }
        }

        #endregion

        #region Hint Management Variables

        /// <summary>
        /// Last hint read by readHint; ReadDump sets it to -1 when it replaces the circuit.
        /// </summary>
        private int hintType;
        private int hintItem1;
        private int hintItem2;
        #endregion

        #region Event Handling

#pragma warning disable 67
        /// <summary>
        /// Raised only when AnalyzeCircuit gets through every check; a reported error returns
        /// before this point, so listeners never see a failed analysis.
        /// </summary>
        public event EventHandler Analyzed;
#pragma warning restore 67
        #endregion

        #region Simulator Public Interface

        /// <summary>
        /// Rebuilds all solver state from the element list: nodes, source numbering, matrix, row
        /// table, the stamp and the loop checks. It holds the read lock throughout, so ReadDump and
        /// DeleteElement cannot change the list mid-way. Any error it finds is reported through
        /// ReportError, which stops the run, and the method returns at once without raising
        /// Analyzed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeCircuit()
        {
            _listLock.EnterReadLock();
            try
            {
                // Errors and stop state from the last run are dropped first; the checks below set
                // them again if the circuit is still bad.
                _hasError = false;
                _hasWarning = false;
                IsStopped = false;
                _failedToConverge = false;
                _badNodes = null;
                // Grounds and rails come first, so that their posts make the first nodes and the
                // other posts at their places join those nodes.
                var elms = elmList.Where(e => !(e is SubcircuitHolder)).OrderBy(e => e is GroundElm || e.IsRail ? 0 : 1).ToList();
                foreach (var ce in elms)
                    ce.Simulation = this;
                // Node numbers come from the posts of these elements; nodeListCount fixes how many
                // matrix rows are node rows.
                nodeList.AddElements(elms, "");
                nodeListCount = nodeList.Count;

                // A ground tied by wires to a ground before it adds no source of its own: the two
                // sources would close a loop.
                var net = Enumerable.Range(0, nodeListCount).ToArray();
                // Find follows parents to the root and writes the root back along the way.
                // Example: after wires 1-2 then 2-3, net[1] is 2 and net[2] is 3; Find(1) returns
                // 3 and sets net[1] to 3.
                int Find(int n) => net[n] == n ? n : net[n] = Find(net[n]);
                foreach (var w in elms.OfType<WireElm>())
                    net[Find(w.SimulationNodes[0])] = Find(w.SimulationNodes[1]);
                var groundedNets = new HashSet<int>();
                // HashSet.Add is true only for the first ground met in each joined net, so of two
                // grounds tied by wires the first stamps a source and the second does not.
                foreach (var g in elms.OfType<GroundElm>())
                    g.StampsSource = groundedNets.Add(Find(g.SimulationNodes[0]));

                // Two passes: count the sources to size the array, then hand out consecutive
                // numbers. An element with two sources takes two adjacent numbers, say 4 and 5,
                // and appears twice in voltageSources.
                int vscount = elms.Sum(ce => ce.TotalExtVoltageSources);
                voltageSources = new CircuitElm[vscount];
                vscount = 0;
                foreach (var ce in elms)
                {
                    for (int j = 0; j != ce.TotalExtVoltageSources; j++)
                    {
                        voltageSources[vscount] = ce;
                        ce.setVoltageSource(j, vscount++);
                    }
                }

                // Row and column 0 stand for ground; node rows follow, then one row for each
                // voltage source.
                circuitMatrixFullSize = circuitMatrixSize = nodeListCount + vscount;
                // Row-major square array: 3 nodes and 2 sources give 5 rows and 25 entries, with
                // entry (r, c) at r * 5 + c.
                _circuitMatrix = new double[circuitMatrixFullSize * circuitMatrixFullSize];
                _circuitRightSide = new double[circuitMatrixFullSize];
                _circuitPermute = new int[circuitMatrixFullSize];
                circuitRowInfo = new RowInfo[circuitMatrixFullSize];
                for (int i = 0; i != circuitMatrixFullSize; i++)
                {
                    circuitRowInfo[i] = new RowInfo();
                    // Node rows map to their node; later rows map to their source index, so with 3
                    // nodes row 4 maps to source 1.
                    circuitRowInfo[i].type = i < nodeListCount ? RowInfoType.VOLTAGE : RowInfoType.VSRC;
                    circuitRowInfo[i].mapCol = i < nodeListCount ? i : i - nodeListCount;
                }
                circuitNeedsMap = false;
                _maxVoltageSinceAnalysis = 0;
                // Null until RunCircuit solves a source row, so MaxCurrent reads 0 until then.
                _maxCurrentSinceAnalysis = null;
                // Snapshots are taken before the empty check, so an empty circuit leaves empty
                // arrays instead of an earlier circuit's elements.
                runElms = elms.ToArray();
                runScopes = _scopeList.ToArray();
                // With no rows there is nothing to stamp or solve; RunCircuit also returns at once
                // on a zero size.
                if (circuitMatrixFullSize == 0)
                    return;

                // Each element writes its fixed contributions into the matrix and right side; the
                // copies made below preserve this stamp.
                foreach (var ce in elms)
                    ce.stamp();

                // Look for current sources with nowhere to send their current, and for loops of
                // voltage sources and wires or of capacitors, which have no solution.
                foreach (var ce in elms)
                {
                    var ns = ce.SimulationNodes;
                    if (ce is CurrentElm)
                    {
                        // INDUCT walks from one terminal toward the other through anything but
                        // current sources; no route means the source's current has nowhere to go.
                        var fpi = new FindPathInfo(FindPathType.INDUCT, ce, ns[1], nodeList);
                        if (!fpi.findPath(ns[0]))
                        {
                            ReportError("No path for current source!", ce);
                            return;
                        }
                    }
                    else if ((ce is VoltageElm || ce is WireElm) && ce.NPostCount == 2 || ce is RailElm || ce is GroundElm g && g.StampsSource)
                    {
                        // Two-post sources and wires look for another route between their own
                        // terminals; rails and source-stamping grounds look for a route to node 0.
                        // Any route made of wires and sources only is a loop with no resistance.
                        var fpi = new FindPathInfo(FindPathType.VOLTAGE, ce, ce.NPostCount == 2 ? ns[1] : 0, nodeList);
                        if (fpi.findPath(ns[0]))
                        {
                            ReportError("Voltage source/wire loop with no resistance!", ce);
                            return;
                        }
                    }
                    else if (ce is CapacitorElm)
                    {
                        // A wire-only path between the plates is just a warning: the capacitor is
                        // reset and the checks go on.
                        var fpi = new FindPathInfo(FindPathType.SHORT, ce, ns[1], nodeList);
                        if (fpi.findPath(ns[0]))
                        {
                            ReportWarning("Capacitor is shorted", ce);
                            ce.reset();
                        }
                        else
                        {
                            // Otherwise a route through capacitors and sources alone is a loop the
                            // matrix cannot solve.
                            fpi = new FindPathInfo(FindPathType.CAP_V, ce, ns[1], nodeList);
                            if (fpi.findPath(ns[0]))
                            {
                                ReportError("Capacitor loop with no resistance!", ce);
                                return;
                            }
                        }
                    }
                }

                // A circuit whose matrix never changes is factored once here; one with nonlinear
                // rows is factored again in every iteration.
                circuitNonLinear = circuitRowInfo.Any(r => r.lsChanges);
                // Pristine copies of the stamp: RunCircuit restores the right side from these each
                // pass, and the matrix too when it is factored each pass.
                _origMatrix = (double[])_circuitMatrix.Clone();
                _origRightSide = (double[])_circuitRightSide.Clone();
                if (!circuitNonLinear)
                {
                    // A linear circuit is factored once here and lu_solve reuses the factors every
                    // step. A nonzero result names the failing row as result - 1.
                    int bad = lu_factor(_circuitMatrix, circuitMatrixFullSize, _circuitPermute);
                    if (bad != 0)
                    {
                        ReportFactorFailed(bad - 1, nodeList, circuitRowInfo, voltageSources);
                        return;
                    }
                }
                // Bandwidth is chosen only after every check passed, so a circuit with an error
                // keeps its current step.
                if (_shouldAutoSetBandwidth)
                    AutoSetBandwidth();
            }
            finally
            {
                _listLock.ExitReadLock();
            }
            Analyzed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Turns a bandwidth into MaxStep and subIterations. With GridSize 16 the base step is
        /// 16e-15 * 16 * 16 = 4.096e-12, and 244140625 * 4.096e-12 / 16 is far below
        /// MinSimBandwidth, so the reference bandwidth is 256. A request of 256 then gives a step
        /// of 4.096e-12 and 256 / 256 = 1 iteration. Below 4096 the count is reference over value;
        /// from 4096 up it is the number of steps in a sixtieth of a second.
        /// </summary>
        public double SimBandwidth
        {
            set
            {
                double simTimeStepDefault = 16e-15 * GridSize * 16;
                double simTimeStepDefaultBandwidth = Math.Min(Math.Max(244140625 * simTimeStepDefault / 16, MinSimBandwidth), MaxSimBandwidth);
                double newTimeStep = value / simTimeStepDefaultBandwidth * simTimeStepDefault;
                double newIterationsPerFrame = value < 4096d ? simTimeStepDefaultBandwidth / value : 1 / newTimeStep / 60;
                bool sanitized = false;
                // The step is held within MinSimTimeStep..MaxSimTimeStep and the count within
                // 1..2000; either clamp marks the request as changed.
                if (newTimeStep > MaxSimTimeStep)
                {
                    newTimeStep = MaxSimTimeStep;
                    sanitized = true;
                }
                else if (newTimeStep < MinSimTimeStep)
                {
                    newTimeStep = MinSimTimeStep;
                    sanitized = true;
                }

                if (newIterationsPerFrame > 2000)
                {
                    newIterationsPerFrame = 2000;
                    sanitized = true;
                }
                else if (newIterationsPerFrame < 1)
                {
                    newIterationsPerFrame = 1;
                    sanitized = true;
                }

                // After a clamp the bandwidth is worked back from the clamped step, and the count
                // is derived again from that bandwidth.
                if (sanitized)
                {
                    value = simTimeStepDefaultBandwidth / (16e-15 * GridSize * 16 / newTimeStep);
                    newIterationsPerFrame = value < 4096d ? simTimeStepDefaultBandwidth / value : 1 / newTimeStep / 60;
                }

                // Only MaxStep changes here; ResetSim or the edit dialog copy it into SimTimeStep.
                MaxStep = newTimeStep;
                // Rounded to the nearest whole step, so 0.4 becomes 0; RunCircuit still takes one
                // step for any count below 1.
                subIterations = (int)Math.Round(newIterationsPerFrame);
            }
        }

        /// <summary>
        /// Called from AnalyzeCircuit when automatic bandwidth is on, and public for callers that
        /// want it at once. Starting from MinSimBandwidth means a circuit whose elements ask for
        /// less still gets 256.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AutoSetBandwidth()
        {
            // The element needing the most bandwidth sets it; the setter keeps the step in range.
            double bandwidth = MinSimBandwidth;
            foreach (var ce in elmList)
                bandwidth = Math.Max(bandwidth, ce.MinSimBandwidth);
            SimBandwidth = bandwidth;
        }

        /// <summary>
        /// Opens a new speed window at the current simulation time without resetting anything, so
        /// the next SimSpeed reading covers time from here only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSimTimeToNow()
        {
            _startMillis = currentTimeWatch.ElapsedMilliseconds;
            _bsTime = SimTime;
            _startBsMillis = _startMillis;
            _overwhelmedCount = 0;
        }

        /// <summary>
        /// Steps RunCircuit takes per call outside single-frame mode; set by the SimBandwidth
        /// setter and by the "$" line.
        /// </summary>
        public int subIterations { get; private set; }

        /// <summary>
        /// Updates the simulation and all scopes and displays, this method should be called on regular intervals, such as while rendering.
        /// </summary>
        /// <param name="singleFrame">
        /// Should be true when the update was not requested explicitly by the user.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(bool singleFrame = false)
        {
            // The flag is cleared before analysing, so an edit made while analysis runs flags it
            // again for the next call.
            if (NeedsAnalysis)
            {
                NeedsAnalysis = false;
                AnalyzeCircuit();
            }
            int iterations = 0;
            // No stepping while stopped, paused or in error; scopes below still follow the
            // selection but are not marked for redrawing, since the count stays zero.
            if (!IsStopped && !_isPaused && !_hasError)
            {
                // Counted from CurrentIteration, so a frame cut short by an error counts only its
                // finished steps.
                int before = CurrentIteration;
                _listLock.EnterReadLock();
                try
                {
                    RunCircuit(singleFrame);
                }
                finally
                {
                    _listLock.ExitReadLock();
                }
                iterations = CurrentIteration - before;
            }
            if (runScopes != null)
                RunScopes(runScopes, runScopes.Length, iterations);

            // The speed is measured over a second of wall time at least.
            long now = currentTimeWatch.ElapsedMilliseconds;
            if (now - _startBsMillis >= 1000)
            {
                // Example: 0.5 s of simulated time over a 1250 ms window gives a speed of 0.4.
                SimSpeed = (SimTime - _bsTime) / ((now - _startBsMillis) / 1000.0);
                _bsTime = SimTime;
                _startBsMillis = now;
            }
            // Errors from analysis or the run reach listeners here, after every lock has been
            // released.
            InvokePendingErrorEvent();
        }

        /// <summary>
        /// Gets how many seconds the simulation has run in the last second.
        /// </summary>
        /// <value>The simulation speed.</value>
        public double SimSpeed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            private set;
        }

        /// <summary>
        /// Milliseconds since this circuit's defaults were set, as a double.
        /// </summary>
        private double NowWallTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return unchecked((double)(currentTimeWatch.ElapsedMilliseconds - WallTimeEpoch)); }
        }

        /// <summary>
        /// One time step in milliseconds: a step of 0.001 s reads as 1.
        /// </summary>
        private double SimWallTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SimTimeStep * 1e3; }
        }

        /// <summary>
        /// Scopes get the frame's step count; with zero steps they keep their tracks on the
        /// selected element but are not marked for redrawing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunScopes(Scope[] scopes, int numScopes, int numIters)
        {
            // Each scope follows the selected element; its tracks sampled each step of the frame,
            // and it is drawn again.
            for (int i = 0; i != numScopes; i++)
            {
                scopes[i].SetSelectedElementTracks(mouseElm);
                if (numIters > 0)
                    scopes[i].SetNeedsDisplay();
            }
        }

        /// <summary>
        /// Advances one step in single-frame mode, otherwise subIterations steps (at least one).
        /// Each step restarts the elements, then solves: one pass for a linear circuit, Newton
        /// passes up to MaxSubIterations for a nonlinear one. It writes results back, advances
        /// SimTime and samples audio and scopes. Any failure reports an error and returns
        /// mid-frame, so SimTime stays at the last finished step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunCircuit(bool singleFrame)
        {
            // Nothing to solve before a first analysis or for an empty circuit.
            if (circuitMatrixFullSize == 0 || runElms == null)
                return;
            int iterations = singleFrame ? 1 : Math.Max(1, subIterations);
            for (int iter = 0; iter != iterations; iter++)
            {
                // startIteration runs once per time step, before any pass; doStep runs on every
                // pass.
                foreach (var ce in runElms)
                    ce.startIteration();
                int subiter;
                for (subiter = 0; subiter != MaxSubIterations; subiter++)
                {
                    // Starts true each pass; doStep calls may clear it, and it is read only after
                    // all of them have run.
                    converged = true;
                    // Each pass starts from the stamped right side; a nonlinear circuit also
                    // restores the matrix, since doStep restamps its changing entries and
                    // factoring replaces its contents.
                    Array.Copy(_origRightSide, _circuitRightSide, circuitMatrixFullSize);
                    if (circuitNonLinear)
                        Array.Copy(_origMatrix, _circuitMatrix, _origMatrix.Length);
                    foreach (var ce in runElms)
                        ce.doStep();
                    // An element may stop the run while stepping; the frame then ends with no
                    // solve.
                    if (IsStopped)
                        return;
                    if (circuitNonLinear)
                    {
                        // Newton steps go on until no element sees its values move.
                        if (converged && subiter > 0)
                            break;
                        // The matrix changes every pass, so it is factored every pass. The
                        // convergence test above can pass only from the second pass on, so a
                        // nonlinear step runs doStep at least twice and solves at least once.
                        int bad = lu_factor(_circuitMatrix, circuitMatrixFullSize, _circuitPermute);
                        if (bad != 0)
                        {
                            ReportFactorFailed(bad - 1, nodeList, circuitRowInfo, voltageSources);
                            return;
                        }
                    }
                    // Solves in place: the right side becomes the unknowns, node voltages first,
                    // then one current for each voltage source.
                    lu_solve(_circuitMatrix, circuitMatrixFullSize, _circuitPermute, _circuitRightSide);
                    for (int j = 0; j != circuitMatrixFullSize; j++)
                    {
                        double res = _circuitRightSide[j];
                        // A singular or runaway system shows as NaN or infinity; the run stops
                        // there, though rows before it have already reached their elements.
                        if (double.IsNaN(res) || double.IsInfinity(res))
                        {
                            ReportError("Simulation produced an invalid value (NaN or infinity).", null);
                            return;
                        }
                        if (j < nodeListCount)
                        {
                            // Every element post linked to node j receives its voltage; the node's
                            // links tell which element and which post.
                            foreach (var link in nodeList[j].links)
                                link.elm.setNodeVoltage(link.Post, res);
                            _maxVoltageSinceAnalysis = Math.Max(_maxVoltageSinceAnalysis, Math.Abs(res));
                        }
                        else
                        {
                            // Example: with 3 node rows, row 4 is source 1, and the element owning
                            // source 1 gets the current with that index.
                            int vs = j - nodeListCount;
                            voltageSources[vs].setCurrent(vs, res);
                            _maxCurrentSinceAnalysis = Math.Max(_maxCurrentSinceAnalysis ?? 0, Math.Abs(res));
                        }
                    }
                    // A linear circuit is solved in one pass.
                    if (!circuitNonLinear)
                        break;
                }
                // Reaching the limit means no pass was found converged within MaxSubIterations.
                if (subiter == MaxSubIterations)
                {
                    _failedToConverge = true;
                    ReportError("Convergence failed!", null);
                    return;
                }
                // Time and the iteration count move only for finished steps.
                SimTime += SimTimeStep;
                CurrentIteration++;
                RecordAudioSample();
                foreach (var sc in runScopes)
                    sc.Sample();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the simulation needs its analysis phase to be executed.
        /// </summary>
        public bool NeedsAnalysis
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            private set;
        }

        /// <summary>
        /// Only flags; the analysis runs on the next Update, so many edits in a row cost one
        /// analysis.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetNeedsAnalysis()
        {
            NeedsAnalysis = true;
        }
        #endregion

        #region Subcircuits

        /// <summary>
        /// Sets the subcircuit repository used by this circuit.
        /// </summary>
        public SubcircuitRepo SubcircuitRepo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Each non-null repository set here has its Changed event routed to
                // HandleSubRepoChanged.
                _srepo = value;

                if (_srepo != null)
                {
                    _srepo.Changed += HandleSubRepoChanged;
                }
            }
        }

        /// <summary>
        /// Gets or sets the containing CirSim.
        /// </summary>
        public CirSim ParentCircuit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Both ReportError overloads pass every error up to this circuit as well.
                _parentCircuit = value;
            }
        }
        #endregion

        #region Theming

        private bool _needsScopeHighlights;
        private Scope _activeScope;

        #endregion

        #region State Change Helpers
        /// <summary>
        /// Toggles whether <see cref="Scope.Dots"/> is enabled for all scopes.
        /// This just toggles <see cref="IsConventional"/>.
        /// </summary>
        public bool ShowDots { set { IsConventional = !value; } }
        /// <summary>
        /// Toggles whether <see cref="Scope.Selection"/> is enabled for all scopes.
        /// </summary>
        public bool ShowHighlight { set { _showHighlight = value; } }
        /// <summary>
        /// Toggles whether <see cref="Scope.Flow"/> is enabled for all scopes.
        /// This just toggles <see cref="IsConventional"/>.
        /// </summary>
        public bool ShowElectronFlow { set { IsConventional = !value; } }

        /// <summary>
        /// Gets or sets a value indicating whether current is shown in the conventional direction.
        /// </summary>
        /// <value><c>true</c> if conventional; otherwise, <c>false</c>.</value>
        public bool IsConventional
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            set;
        }

        /// <summary>
        /// Toggles whether <see cref="Scope.Voltage"/> is enabled for all scopes.
        /// </summary>
        public bool ShowVoltage { set { _showVoltage = value; } }
        /// <summary>
        /// Toggles whether posts should be displayed for components.
        /// </summary>
        public bool ShowPosts { set { _showPosts = value; } }
        /// <summary>
        /// Toggles whether <see cref="Scope.Power"/> is enabled for all scopes.
        /// </summary>
        public bool ShowPower { set { _showPower = value; } }
        /// <summary>
        /// Toggles whether <see cref="Scope.Value"/> is enabled for all scopes.
        /// </summary>
        public bool ShowValues { get { return _showValues; } set { _showValues = value; } }
        /// <summary>
        /// Toggles whether elements with error should be highlighted.
        /// </summary>
        public bool ShowErrors { set { _showErrors = value; } }
        /// <summary>
        /// Toggles whether the grid is displayed.
        /// </summary>
        public bool ShowGrid { set { _showGrid = value; } }
        /// <summary>
        /// Toggles whether wire voltage coloring is enabled.
        /// </summary>
        public bool ShowWireBackground { set { _showWireBackground = value; } }
        /// <summary>
        /// Toggles whether background image is displayed.
        /// </summary>
        public bool ShowBackgroundImage { set { _showBackgroundImage = value; } }
        /// <summary>
        /// Toggles between US (zig-zag) and Euro (rectangle) resistors. Affects <see cref="Resistor"/>s and <see cref="PotentiometerElm"/>s.
        /// </summary>
        public bool IsEuroResistor { get { return _isEuroResistor; } set { _isEuroResistor = value; } }
        /// <summary>
        /// Toggles whether the circuit is locked.
        /// </summary>
        public bool IsLocked { set { _isLocked = value; } }
        /// <summary>
        /// Toggles whether "auto-route" wires should be added when making a new connection (e.g. dragging or rotating).
        /// </summary>
        public bool ShouldKeepConnected { set { _shouldKeepConnected = value; } }
        /// <summary>
        /// Sets the current detail level (number of posts to display).
        /// </summary>
        public int PowerBarValue
        {
            set
            {
                // -1 turns every display off. Otherwise lower levels show more: 0 shows voltage,
                // highlight, power and values, 1 drops voltage, 2 shows power and values, 3 only
                // values, 4 and up none. Errors and posts are turned off at every level.
                _powerBarValue = value;
                if (value == -1)
                {
                    _showErrors = false;
                    _showPosts = false;
                    _showVoltage = false;
                    _showHighlight = false;
                    _showPower = false;
                    _showValues = false;
                }
                else
                {
                    _showErrors = false;
                    _showPosts = false;
                    _showVoltage = _powerBarValue <= 0;
                    _showHighlight = _powerBarValue <= 1;
                    _showPower = _powerBarValue <= 2;
                    _showValues = _powerBarValue <= 3;
                }
            }
        }
        /// <summary>
        /// Toggles whether the simulation speed should be automatically adjusted when the circuit has a "bandwidth-limiting" element (e.g. capacitors or inductance).
        /// </summary>
        public bool ShouldAutoSetBandwidth { set { _shouldAutoSetBandwidth = value; } }

        #endregion

        #region Theme Properties

        /// <summary>
        /// Raised when the theme has changed.
        /// </summary>
        public event Action ThemeChanged;
        /// <summary>
        /// Raised when <see cref="Name"/> has changed.
        /// </summary>
        public event Action NameChanged;

        /// <summary>
        /// Gets a value indicating whether the theme is an automatically chosen dark or light theme.
        /// </summary>
        public bool AutoDarkLightTheme { get; private set; }

        private Theme _theme;
        /// <summary>
        /// Gets or sets the color theme for the circuit.
        /// </summary>
        public Theme Theme
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _theme = value;
                // Bumping the version tells watchers of NamedElementsVersion to refresh, and the
                // six cached arrow colors are emptied for the new theme before listeners are told.
                NamedElementsVersion++;
                _currentArrowColors = new CrossGraphics.Color[6];
                ThemeChanged?.Invoke();
                OnPropertyChanged(nameof(Theme));
            }
        }

        /// <summary>
        /// Six cached arrow colors; emptied in SetDefaults and on each theme change.
        /// </summary>
        private CrossGraphics.Color[] _currentArrowColors;
        #endregion

        #region Canvas Size
        /// <summary>
        /// Raised when <see cref="SetCanvasSize(double, double, bool)"/> is called.
        /// </summary>
        public event Action OnCanvasSizeChanged;
        /// <summary>
        /// Gets the canvas size in pixels.
        /// </summary>
        public Size CanvasSizeInPixels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            private set;
        }
        /// <summary>
        /// Gets the smallest rectangle on canvas which encapsulates the area bounded from origin to the canvas size.
        /// </summary>
        /// <value>The boundaries of canvas.</value>
        public Rectangle CanvasBoundingBox
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
        }
        /// <summary>
        /// Gets the smallest rectangle on canvas which encapsulates the area bounded by all currently stored circuit elements.
        /// </summary>
        public Rectangle CircuitBoundingBox
        {
            // Reset to Empty whenever this class adds or deletes an element.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            internal set;
        }
        #endregion

        #region Node List

        /// <summary>
        /// Gets the circuit node list, should not be modified by code outside the Circuit assembly.
        /// </summary>
        public CircuitNodeList UnsafeNodeList
        {
            // The same list AnalyzeCircuit fills; its numbering changes at each analysis.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            private set;
        }

        /// <summary>
        /// Largest source current magnitude since the last analysis; 0 before any source row has
        /// been solved.
        /// </summary>
        public double MaxCurrent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _maxCurrentSinceAnalysis ?? 0; }
        }
        #endregion

        #region Utility Methods

        private const int HINT_LC = 1;
        private const int HINT_RC = 2;
        private const int HINT_3DB_C = 3;
        private const int HINT_TWINT = 4;
        private const int HINT_3DB_L = 5;
        #endregion

        #region Element Class Registration

        /// <summary>
        /// Shape of every element reader: the sim, the two points, a flags word and a tokenizer
        /// holding the rest of the dump line.
        /// </summary>
        private delegate CircuitElm CircuitElmCtor(CirSim sim, int x, int y, int x2, int y2, int f, StringTokenizer st);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegElementType(CircuitElmCtor elmType)
        {
            // A new element of the type, with nothing to read, tells the code it dumps under.
            int t = elmType(null, 0, 0, 0, 0, 0, null).GetTypeId();
            // Each id may be registered once; a clash throws while the static constructor runs, so
            // it shows on first use of CirSim.
            if (dumpTypes[t] != null)
                throw new InvalidOperationException("dump type " + t + " registered twice");
            dumpTypes[t] = elmType;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Fills the dump-type table that ReadDump looks up; each entry builds one element from one
        /// dump line.
        /// </summary>
        static CirSim()
        {
            // 512 slots indexed by type id; ids are numbers or the character code of a letter, so
            // ids up to 511 fit.
            dumpTypes = new CircuitElmCtor[512];
            RegElementType((s, x, y, x2, y2, f, st) => new WireElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new ResistorElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new CapacitorElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new VoltageElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new ACVoltageElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new GroundElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SwitchElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new CurrentElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new RailElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SquareRailElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new ClockElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new VarRailElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new AMElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new FMElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new Diode(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new OpAmpElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new AndGateElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new OrGateElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new PortElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new StopElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SparkGapElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SubcircuitHolder(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new XorGateElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new VoltageComparatorElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new AntennaElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new CounterElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new CrystalOscillatorElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new DCMotorElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new DacElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SubcircuitElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new Switch2Elm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new Switch2x2Elm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new Switchx2Elm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new AnalogSwitchElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new FuseElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SolarCellElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new BuzzerElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SpeakerElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new ThermistorElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new IC4000Elm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new LM317Elm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SRFlipFlopElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SRFlipFlopWithClrAndPreElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new SevenSegElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new BcdToSevenSegElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new GaugeElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new RelayElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new ArduinoElm(s, x, y, x2, y2, f, st));
            RegElementType((s, x, y, x2, y2, f, st) => new DigitalElm(s, x, y, x2, y2, f, st));
        }

        /// <summary>
        /// The repository supplies Name and takes revisions in EndEdit; when it is null, no
        /// revisions are saved and Undo and Redo do nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CirSim(ICircuitRepository repo)
        {
            _repo = repo;
            SetDefaults();
        }

        /// <summary>
        /// Sets up empty lists and default display and timing. GridSize goes through its setter,
        /// which also flags analysis, so a new circuit is analysed on its first Update.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetDefaults()
        {
            elmList = new List<CircuitElm>();
            nodeList = new CircuitNodeList();
            UnsafeNodeList = nodeList;
            _scopeList = new List<Scope>();
            random = new Random();
            NamedElements = new List<CircuitElm>();
            GhostElements = new List<CircuitElm>();
            _currentArrowColors = new CrossGraphics.Color[6];
            _wallTimeEpoch = currentTimeWatch.ElapsedMilliseconds;
            GridSize = 16;
            MaxStep = DefaultSimTimeStep;
            SimTimeStep = MaxStep;
            subIterations = 1;
            IsConventional = true;
            _showVoltage = true;
            _showValues = true;
            _showPosts = true;
            _showErrors = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Engine State

        private const int resct = 6;
        /// <summary>
        /// Guards elmList: running, drawing and analysis take the read lock; ReadDump,
        /// DeleteElement and the port fix take the write lock; moves and splits take the
        /// upgradeable read lock, which lets a deletion enter write mode under it. The default
        /// policy forbids re-entry, so a thread already holding the lock must not enter it again in
        /// the same mode.
        /// </summary>
        private readonly ReaderWriterLockSlim _listLock = new ReaderWriterLockSlim();
        private List<CircuitElm> elmList;
        /// <summary>
        /// Nodes of circuit. Some elements use extra nodes for internal calculations.
        /// </summary>
        private CircuitNodeList nodeList;
        /// <summary>
        /// List of elements that are voltage sources.
        /// </summary>
        private CircuitElm[] voltageSources;
        /// <summary>
        /// Gets scopes on circuit.
        /// </summary>
        private List<Scope> _scopeList;
        private double? _maxCurrentSinceAnalysis;
        private double[] _origRightSide;
        private double[] _origMatrix;
        private int[] _circuitPermute;
        /// <summary>
        /// True when any row changes between passes; makes RunCircuit restore and refactor the
        /// matrix every pass.
        /// </summary>
        private bool circuitNonLinear;
        private ICircuitRepository _repo;
        /// <summary>
        /// Makes FinalStop take effect once.
        /// </summary>
        private bool _finalStopped;
        #endregion

        #region Start and Stop

        /// <summary>
        /// Detaches every scope from this simulation the first time; later calls do nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FinalStop()
        {
            if (!_finalStopped)
            {
                _scopeList.ForEach((scope) => scope.FinalSetSimulation(null));
                _finalStopped = true;
            }
        }
        #endregion

        #region Interaction with IO Devices
        /// <summary>
        /// Sets how to get current from voltage sources for ADCs.
        /// </summary>
        public Action<double[]> GetCurrentAccel { private get; set; }
        /// <summary>
        /// Sets how to create audio players.
        /// </summary>
        public Func<int, AudioPlayer> NewAudioPlayer { get; set; }
        public Func<int, IAudioRecorder> NewAudioRecorder { private get; set; }
        #endregion

        #region Serialization Helpers

        public const string MuString = "u";
        public const string OhmString = "Ω";
        public const string DegreesString = "°";
#pragma warning disable 0414
        /// <summary>
        /// Static, so it is shared by every CirSim: copying in one circuit lets another paste.
        /// </summary>
        private static string _clipboard;
#pragma warning restore 0414
        private static CircuitElmCtor[] dumpTypes;
        #endregion

        /// <summary>
        /// Drops the source table and asks each element to let go of its hardware; the next
        /// analysis builds the table again.
        /// </summary>
        public void DisableHardware()
        {
            voltageSources = null;
            elmList.ForEach((ce) => ce.DisableHardware());
        }
        /// <summary>
        /// Appends the element, flags analysis and optimizes the node list at once.
        /// </summary>
        public void AddElement(CircuitElm element)
        {
            InternalAddElement(element);
            SetNeedsAnalysis();
            nodeList.Optimize();
        }
        
        /// <summary>
        /// Appending invalidates the cached bounding box, so every add goes through here.
        /// </summary>
        private void InternalAddElement(CircuitElm element)
        {
            elmList.Add(element);
            CircuitBoundingBox = Rectangle.Empty;
        }
        
        /// <summary>
        /// A switch whose two posts are the same gets both points set to its first post before it
        /// is added; other elements are added as they are.
        /// </summary>
        private void InternalAddElementWithoutSnapping(CircuitElm element)
        {
            if (element is SwitchElm && element.Post(0) == element.Post(1))
            {
                element.SetPoints(element.Post(0), element.Post(0));
            }
            InternalAddElement(element);
        }
        
        public void DeleteElement(CircuitElm element)
        {
            // Deselection and scope removal happen before the lock, so no scope goes on plotting
            // an element that is gone.
            element.Selected = false;
            RemoveFromScopes(element);
            _listLock.EnterWriteLock();
            try
            {
                // The element leaves the list under the lock, and the circuit is analysed again
                // without it; it lets go of what it holds (a player, for one) once the lock is
                // free, as its handlers may read the circuit.
                elmList.Remove(element);
                SetNeedsAnalysis();
                // The named list is rebuilt sorted by name and its version bumped, so watchers see
                // the removal.
                NamedElements = elmList.FindAll((ce) => ce.Name != null).OrderBy((ce) => ce.Name).ToList();
                NamedElementsVersion++;
            }
            finally
            {
                _listLock.ExitWriteLock();
            }
            element.delete();
            CircuitBoundingBox = Rectangle.Empty;
        }
        
        /// <summary>
        /// Gets the number of elements in the circuit.
        /// </summary>
        public int NumElements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return elmList.Count; }
        }
        
        /// <summary>
        /// Checks if there are any elements with more than two posts.
        /// </summary>
        public bool HasPorts
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return elmList.Any(e => e.NPostCount > 2); }
        }
        public int NumSelectedElements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return elmList.Count(e => e.Selected); }
        }
        
        /// <summary>
        /// Gets a value from which you can determine whether <see cref="NamedElements"/> or <see cref="GhostElements"/> has changed.
        /// </summary>
        public int NamedElementsVersion { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
        /// <summary>
        /// Gets named circuit elements.
        /// </summary>
        public List<CircuitElm> NamedElements { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }

        #region Drawing

        /// <summary>
        /// Draws under the read lock so the background sees a stable element list.
        /// </summary>
        public void DrawBackground(IGraphics g, bool fillBackground = true, bool drawGrid = true)
        {
            _listLock.EnterReadLock();
            try
            {
                Circuit.Drawing.BackgroundDrawing.Background(g, fillBackground, drawGrid, this);
            }
            finally
            {
                _listLock.ExitReadLock();
            }
        }

        private IImage _backImage;
        private object _background;
        private long _lastDotsUpdatedTime;
        public double TimeElapsedSinceDotsUpdated { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
        /// <summary>
        /// Draws the circuit. All other draw methods should be called before this.
        /// </summary>
        /// <param name="g">The graphics object to draw to.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Draw(IGraphics g)
        {
            PrepareDrawing(g);
            long now = currentTimeWatch.ElapsedMilliseconds;
            // Zero on the first draw; otherwise the milliseconds since the previous Draw, e.g. 17
            // when calls come 17 ms apart.
            TimeElapsedSinceDotsUpdated = _lastDotsUpdatedTime == 0 ? 0 : now - _lastDotsUpdatedTime;
            _lastDotsUpdatedTime = now;

            _listLock.EnterReadLock();
            try
            {
                int numSelected = elmList.Count(e => e.Selected);
                // PostDrawList elements are drawn before DrawList ones; each selected element gets
                // its bounding box outlined in the select color.
                foreach (var ce in PostDrawList.Concat(DrawList))
                {
                    g.SetColor(whiteColor);
                    g.LineWidth = 1;
                    ce.Draw(g, numSelected, true, _showHighlight, !stoppedUi);
                    if (ce.Selected)
                    {
                        g.SetColor(selectColor);
                        var bb = ce.boundingBox;
                        g.DrawRect(bb.X, bb.Y, bb.Width, bb.Height);
                    }
                }
                if (GhostElements.Count > 0)
                {
                    // Ghosts are drawn shifted by their offset and without highlight; the shift is
                    // undone so posts and error marks use normal coordinates.
                    g.Translate(GhostElementsOffset.X, GhostElementsOffset.Y);
                    foreach (var ce in GhostElements)
                        ce.Draw(g, numSelected, false, false, false);
                    g.Translate(-GhostElementsOffset.X, -GhostElementsOffset.Y);
                }
                if (_showPosts)
                    DrawPosts(g);
            }
            finally
            {
                _listLock.ExitReadLock();
            }

            // Error marks are drawn outside the list lock, since each helper takes the read lock
            // itself.
            if (!_showErrors)
                return;
            if (_failedToConverge)
                DrawUnconverged(g, elmList);
            // After a factoring failure every element gets the error message, and is flagged as a
            // cause when it is listed itself or linked to a listed node.
            if (_badNodes is List<object> bad)
            {
                foreach (var ce in elmList)
                {
                    ce.ErrorMessage = lastErrorMessage;
                    ce.CausingError = bad.Contains(ce) || bad.OfType<CircuitNode>().Any(n => n.links.Any(l => l.elm == ce));
                }
                DrawBadNodes(g);
            }
            // Only the last warning is drawn, on the element it named.
            if (_hasWarning && lastWarningElm != null)
            {
                lastWarningElm.ErrorMessage = lastWarning;
                lastWarningElm.CausingWarning = true;
                lastWarningElm.DrawWarning(g);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawUnconverged(IGraphics g, List<CircuitElm> elms)
        {
            _listLock.EnterReadLock();
            try
            {
                Circuit.Drawing.Drawing.DrawUnconverged(g, elms);
            }
            finally
            {
                _listLock.ExitReadLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawBadNodes(IGraphics g)
        {
            _listLock.EnterReadLock();
            try
            {
                Circuit.Drawing.Drawing.DrawBadNodes(g, elmList.ToArray());
            }
            finally
            {
                _listLock.ExitReadLock();
            }
        }
        #endregion

        #region Error and Warning
        private object _drawUnconvergedEntity;
        /// <summary>
        /// Nodes and at most one voltage source from the last factoring failure; null after an
        /// analysis that found none.
        /// </summary>
        private object _badNodes;
        private string lastWarning;
        private CircuitElm lastWarningElm;

        /// <summary>
        /// Keeps only the latest warning; a warning does not stop the run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReportWarning(string s, CircuitElm ce)
        {
            lastWarning = s;
            lastWarningElm = ce;
            _hasWarning = true;
        }
        #endregion

        #region Simulation Control

        /// <summary>
        /// Returns the simulation to time zero with the step back at MaxStep, opens a new speed
        /// window, restarts the scopes and resets every element. HasError is cleared here, which is
        /// why ReadDump saves it across the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetSim()
        {
            _hasError = false;
            CurrentIteration = 0;
            SimTimeStep = MaxStep;
            SimTime = 0;
            _startMillis = currentTimeWatch.ElapsedMilliseconds;
            _bsTime = 0;
            _startBsMillis = _startMillis;
            _overwhelmedCount = 0;
            _scopeList.ForEach(obj => obj.StartIteration(this));
            _listLock.EnterReadLock();
            try
            {
                elmList.ForEach(ce => ce.reset());
            }
            finally
            {
                _listLock.ExitReadLock();
            }
        }

        private bool _isPaused;

        public bool IsStopped
        {
            // Set by the error reports; each analysis clears it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            private set;
        }

        public bool IsPaused
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isPaused; }
            set
            {
                _isPaused = value;
            }
        }
        #endregion

        #region Error Handling
        private bool _hasError;
        private bool _hasWarning;

        /// <summary>
        /// Gets a value indicating whether there is an outstanding error that has blocked the simulation.
        /// </summary>
        /// <remarks>
        /// A circuit in this state will not run. The user must undo or edit to eliminate the error.
        /// </remarks>
        public bool HasError
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _hasError; }
        }

        /// <summary>
        /// Occurs when an error occurs.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        private string lastErrorMessage;

        /// <summary>
        /// Handles an error.
        /// </summary>
        /// <param name="ex">Ex.</param>
        /// <param name="showUser">If set to <c>true</c> show user.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReportError(Exception ex, bool showUser)
        {
            // Recorded and passed to a parent in every case; only showUser stops the run and
            // queues the Error event.
            _hasError = true;
            _parentCircuit?.ReportError(ex, showUser);
            if (showUser)
            {
                string s = ex.Message;
                if (s == null)
                {
                    s = "(exception)";
                }
                else
                {
                    // The message gets the full exception text on an indented line below it.
                    s += "\n    " + ex.ToString();
                }

                IsStopped = true;
                lastErrorMessage = Strings.Get("exceptionError") + s;
                _errorPending = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReportError(string s, CircuitElm ce)
        {
            // Always stops the run and queues the Error event; the element goes on to a parent's
            // report but is not kept here.
            _hasError = true;
            _parentCircuit?.ReportError(s, ce);
            IsStopped = true;
            lastErrorMessage = s;
            _errorPending = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportFactorFailed(int badMatrixIndex, CircuitNodeList nodeList, RowInfo[] rowInfos, CircuitElm[] voltageSources)
        {
            // Builds the "bad node(s):" message from the row table. Every voltage row whose node
            // is not tied to ground is listed with its number and the descriptions of its
            // elements. The first source row that maps into the source table is added and ends the
            // walk. The list feeds Draw's error marks, and the message goes through ReportError.
            IsStopped = true;
            StringBuilder msg = new StringBuilder("bad node(s):");
            _badNodes = null;

            int rowInfoCount = rowInfos.Length;
            List<object> badNodes = new List<object>(rowInfoCount);

            for (int i = 0; i < rowInfoCount; i++)
            {
                RowInfoType type = rowInfos[i].type;
                if (type == RowInfoType.VOLTAGE)
                {
                    CircuitNode circuitNodeBase = nodeList.Nodes[i];
                    if (circuitNodeBase.FirstGroundLink() != null)
                        continue; // don't list ground
                    msg.Append(' ');
                    msg.Append(circuitNodeBase.Number.ToString());
                    msg.Append("(");

                    // Each node reads like " 3(" followed by " " and a description per element on
                    // it, then ")".
                    elmList.ForEach(ce =>
                    {
                        if (ce.HasNode(i))
                        {
                            msg.Append(' ');
                            msg.Append(ce.GetDescriptionForHasNode(i));
                        }
                    });
                    msg.Append(')');
                    badNodes.Add(circuitNodeBase);
                    continue;
                }
                if (type != RowInfoType.VSRC || rowInfos[i].mapCol >= voltageSources.Length)
                    continue;
                CircuitElm circuitElmBase = voltageSources[rowInfos[i].mapCol];
                badNodes.Add(circuitElmBase);
                break;
            }

            _badNodes = badNodes;

            ReportError(msg.ToString(), null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokePendingErrorEvent()
        {
            // Raised once for each report, outside the simulation's lock.
            if (!_errorPending)
                return;
            _errorPending = false;
            Error?.Invoke(this, new ErrorEventArgs(new Exception(lastErrorMessage)));
        }
        #endregion

        #region Scopes

        /// <summary>
        /// Handler for a scope's HighlightChanged; it only sets a flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetScopeHighlights()
        {
            _needsScopeHighlights = true;
        }

        /// <summary>
        /// Raises the <see cref="ScopeListChanged"/> event and sets analysis as dirty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnScopeListChanged()
        {
            // Scope changes flag analysis because AnalyzeCircuit is where runScopes is rebuilt
            // from the scope list.
            SetNeedsAnalysis();
            ScopeListChanged?.Invoke(this, EventArgs.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnregisterScope(Scope scope)
        {
            // Unsubscribes the two handlers this class uses, so a removed scope no longer flags
            // this circuit.
            scope.HighlightChanged -= SetScopeHighlights;
            scope.PropertyChanged -= HandleScopePropertyChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalRemoveScope(Scope scope)
        {
            if (scope != null)
            {
                UnregisterScope(scope);
                _scopeList.Remove(scope);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleScopePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of plots flags analysis so the next runScopes snapshot reflects it.
            if (e.PropertyName == nameof(Scope.Plots))
            {
                SetNeedsAnalysis();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveScope(Scope scope)
        {
            InternalRemoveScope(scope);
            OnScopeListChanged();
        }

        /// <summary>
        /// Gets the first scope in list marked as selected.
        /// </summary>
        public Scope ActiveScope
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _activeScope; }
        }
        #endregion

        #region Insert / Delete Utility Methods
        private List<PostKeepConnected> _postsKeepConnected;
        private int _moveNumber;
        /// <summary>
        /// _moveDx and _moveDy add up the offset of the current move and _moveNumber counts its
        /// steps; MoveSelectedEnded zeroes all three.
        /// </summary>
        private int _moveDx;
        private int _moveDy;
        /// <summary>
        /// Each post's connections and the routes laid for them during the current move; both are
        /// null between moves.
        /// </summary>
        private Dictionary<PostRef, Connections> _selKeepConnected;
        private List<AutoRoute> _selKeepConnectedAutoRoutes;
        #endregion

        #region Loading and Saving the Circuit

        /// <summary>
        /// Wraps the text in a reader; the reader overload does the work.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadDump(string text, bool retain, bool loadScopes = true)
        {
            using (StringReader sr = new StringReader(text))
            {
                ReadDump(sr, retain, loadScopes);
            }
        }

        /// <summary>
        /// Reads a dump line by line under the write lock: "$" lines set options, "o" lines scopes,
        /// "h" lines a hint, and other lines an element by type id. With retain false the circuit
        /// is replaced; with true the lines add to it. A bad line is reported and skipped so the
        /// rest still loads, and the circuit is reset and flagged for analysis afterward.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadDump(TextReader reader, bool retain, bool loadScopes = true)
        {
            _listLock.EnterWriteLock();
            try
            {
                if (!retain)
                {
                    elmList.Clear();
                    _scopeList.Clear();
                    hintType = -1;
                }
                string line;
                int lineNumber = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;
                    line = line.Trim();
                    if (line.Length == 0 || line[0] == '#')
                        continue;
                    try
                    {
                        var st = new StringTokenizer(line, System.Globalization.CultureInfo.InvariantCulture);
                        string type = st.nextToken();
                        // A type is a number, or a letter standing for its character code.
                        int tint = int.TryParse(type, out var number) ? number : type[0];
                        // A numeric token is read as a number first, so "5" is type 5, while "$"
                        // falls back to its character code and matches here.
                        if (tint == '$')
                        {
                            ReadOptions(st);
                            continue;
                        }
                        if (tint == 'o')
                        {
                            // A scope line is always parsed, so loadScopes false skips scopes
                            // without the line counting as bad.
                            var sc = new Scope(this);
                            sc.ReadDump(st, elmList);
                            if (loadScopes)
                                AddScope(sc);
                            continue;
                        }
                        if (tint == 'h')
                        {
                            readHint(st);
                            continue;
                        }
                        // Every element line starts with two points and a flags word; the
                        // tokenizer keeps the rest for the element's own reader.
                        int x1 = st.nextInt();
                        int y1 = st.nextInt();
                        int x2 = st.nextInt();
                        int y2 = st.nextInt();
                        int f = st.nextInt();
                        // An id below 0 or of 512 and up, or one no type registered, gets no
                        // reader and only a warning.
                        var ctor = tint >= 0 && tint < dumpTypes.Length ? dumpTypes[tint] : null;
                        if (ctor == null)
                        {
                            ReportWarning("unrecognized dump type: " + type, null);
                            continue;
                        }
                        InternalAddElement(ctor(this, x1, y1, x2, y2, f, st));
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException || ex is IndexOutOfRangeException || ex is System.IO.IOException)
                    {
                        // A file the line names (a subcircuit's) that can't be read is reported
                        // with the line.
                        ReportError("Bad dump line " + lineNumber + ": " + line + (ex is System.IO.IOException ? " (" + ex.Message + ")" : ""), null);
                    }
                }
                // Points are computed once every element is read, then the named list is rebuilt.
                UpdateElementPoints();
                NamedElements = elmList.FindAll((ce) => ce.Name != null).OrderBy((ce) => ce.Name).ToList();
                NamedElementsVersion++;
            }
            finally
            {
                _listLock.ExitWriteLock();
            }
            // Runs after the write lock is released, since it takes that lock itself and the lock
            // does not allow re-entry.
            LockedFixDuplicatePortPinNumbers();
            // ResetSim clears HasError; a load error is kept across it so the circuit does not
            // run.
            bool failed = _hasError;
            ResetSim();
            _hasError = failed;
            SetNeedsAnalysis();
            // Errors from bad lines reach listeners only now, outside the lock.
            InvokePendingErrorEvent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSubRepoChanged(object sender, SubcircuitChangedEventArgs e)
        {
            // Subcircuits placed from the changed one are read again.
            for (int i = 0; i != elmList.Count; i++)
            {
                if (elmList[i] is SubcircuitElm sub && sub.CircuitPath == e.Name)
                {
                    // The replacement takes the same index, so list order and selection are kept.
                    var fresh = Recreate(sub);
                    fresh.Selected = sub.Selected;
                    elmList[i] = fresh;
                    SetNeedsAnalysis();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveSubcircuit(string dump = null)
        {
            // Saved under the circuit's name; the repository tells every circuit that uses it.
            _srepo.Save(Name, dump ?? DumpCircuit(false));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LockedFixDuplicatePortPinNumbers()
        {
            _listLock.EnterWriteLock();
            try
            {
                // Ports are the pins of the circuit as a subcircuit, so their numbers must differ;
                // a repeated number moves to the first one free.
                var used = new HashSet<int>();
                foreach (var port in elmList.OfType<PortElm>())
                {
                    // Example: ports numbered 1, 1, 2 become 1, 2, 3: the second 1 moves to the
                    // free 2, then the third port's 2 is taken and moves to 3.
                    while (!used.Add(port.Start))
                        port.Start++;
                }
            }
            finally
            {
                _listLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Each element works out its geometry from its stored points.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateElementPoints()
        {
            foreach (var e in elmList)
            {
                e.SetPoints();
            }
        }

        /// <summary>
        /// Three integers follow "h"; a bad token throws FormatException, which ReadDump reports as
        /// a bad line.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readHint(StringTokenizer st)
        {
            hintType = int.Parse(st.nextToken());
            hintItem1 = int.Parse(st.nextToken());
            hintItem2 = int.Parse(st.nextToken());
        }
        #endregion

        #region Input Event Handling, Etc

        /// <summary>
        /// Reads the "$" line: flags, the time step, the steps per frame, the current speed and
        /// the power brightness. Flag 1 shows dots, 2 picks the small grid, 4 hides voltages, 8
        /// shows power, 16 hides values, 32 draws European resistors and 64 sets the bandwidth
        /// from the elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadOptions(StringTokenizer st)
        {
            int flags = st.nextInt();
            IsConventional = (flags & 1) == 0;
            GridSize = (flags & 2) != 0 ? 8 : 16;
            _showVoltage = (flags & 4) == 0;
            _showPower = (flags & 8) != 0;
            _showValues = (flags & 16) == 0;
            _isEuroResistor = (flags & 32) != 0;
            _shouldAutoSetBandwidth = (flags & 64) != 0;
            // The step is required; a line with only flags and step leaves subIterations, speed
            // and brightness as they were.
            MaxStep = st.nextDouble();
            SimTimeStep = MaxStep;
            if (st.hasMoreTokens())
                subIterations = Math.Max(1, st.nextInt());
            if (st.hasMoreTokens())
                currentSpeed = st.nextInt();
            if (st.hasMoreTokens())
                powerBrightness = st.nextInt();
        }

        /// <summary>
        /// The "$" line that <see cref="ReadOptions"/> reads.
        /// </summary>
        private string DumpOptions()
        {
            // Example: the defaults (conventional current, grid 16, voltages and values shown, no
            // power, US resistors, fixed bandwidth) give flags 0.
            int flags = (IsConventional ? 0 : 1) | (_gridSize == 8 ? 2 : 0) | (_showVoltage ? 0 : 4) | (_showPower ? 8 : 0) |
                (_showValues ? 0 : 16) | (_isEuroResistor ? 32 : 0) | (_shouldAutoSetBandwidth ? 64 : 0);
            // Round-trip formatting in the invariant culture lets ReadOptions read back exactly
            // the same step.
            return "$ " + flags + " " + MaxStep.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + " " + subIterations + " " + currentSpeed + " " + powerBrightness;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoSwitchDown(SwitchElm se)
        {
            se.toggle(elmList);
        }

        /// <summary>
        /// Updates hit with elm when elm wins over what is there. The post pass keeps the nearest
        /// post within radius, sharing minDPoint across all elements. The body pass takes an
        /// element whose shape contains pt, unless the hit is a voltage source whose phase shift is
        /// below elm's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void HitTestElm(CircuitElm elm, PointF pt, float radius, Hit hit, bool findPosts, ref float minDPoint)
        {
            if (hit.Element != null && hit.Element != elm)
            {
                // If hitting an editing handle or post, or hit already found, elm wins.
                if (elm.IsManipulatedByKeyboard && elm.MouseHit) hit.Element = null;
                if (elm.IsManipulatedByKeyboard && elm.EditHit(CirSim.IsThemeEditable, pt)) hit.Element = null;
                // Editing handles always lose against posts
                if (findPosts && hit.Point.HasValue) return;
                if (findPosts && hit.Element is INamedNodes) return;
                if (!findPosts && hit.Element != null) return;
            }

            // Skip elements that are not checked, not hit, or too far away
            if (!elm.IsChecked || !elm.MouseHit || elm.GetFirstDistanceSq(pt) > radius * radius) return;

            if (findPosts)
            {
                // Check if the point is hit
                int count = CirSim.IsThemeEditable ? elm.NPostCount : Math.Min(2, elm.NPostCount);
                for (int i = 0; i < count; i++)
                {
                    float d = pt.Distance(elm.Post(i));

                    // Replace it only if it's a closer one
                    if (d < radius)
                    {
                        // A strictly nearer post clears the old hit and lowers the bar; an equal
                        // distance also takes the hit, so of two posts at one spot the later wins.
                        // Example: radius 10 and posts at 6 then 4 end on the 4.
                        if (d < minDPoint)
                        {
                            hit.Element = null;
                            minDPoint = d;
                        }
                        if (d <= minDPoint)
                        {
                            hit.Element = elm;
                            hit.Point = i;
                            hit.Post = i;
                        }
                    }
                }
            }
            else if (elm.TestPointSelect(pt))
            {
                // On a keyboard-manipulated element, an edit handle under the point becomes the
                // hit point.
                if (elm.IsManipulatedByKeyboard && elm.EditHit(CirSim.IsThemeEditable, pt))
                {
                    hit.Point = elm.GetEditHit(CirSim.IsThemeEditable, pt);
                }
                bool mhVoltageSource = hit.Element is VoltageElm;
                if (!mhVoltageSource || elm.phaseShift <= ((VoltageElm)hit.Element).phaseShift)
                {
                    hit.Element = elm;
                }
            }
        }

        /// <summary>
        /// Posts are tested over all elements before bodies, so a post in reach beats a body hit;
        /// minDPoint starts at the radius and carries into the body pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void HitTestElms(IEnumerable<CircuitElm> elmList, PointF pt, float radius, Hit hit)
        {
            if (elmList == null) return;
            float minDPoint = radius;
            foreach (CircuitElm elm in elmList)
            {
                HitTestElm(elm, pt, radius, hit, true, ref minDPoint);
            }
            foreach (CircuitElm elm in elmList)
            {
                HitTestElm(elm, pt, radius, hit, false, ref minDPoint);
            }
        }

        /// <summary>
        /// Cuts each wire that passes through pt without ending there into two wires meeting at pt.
        /// Example: wire (0,0)-(64,0) and pt (32,0) become (0,0)-(32,0) and (32,0)-(64,0). A route
        /// mark on the old wire is put on both halves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SplitWiresContainingPoint(CircuitPoint pt)
        {
            _listLock.EnterUpgradeableReadLock();
            try
            {
                // save a copy of the element list since we are modifying it
                var wireList = elmList.OfType<WireElm>().ToList();

                foreach (WireElm wire in wireList)
                {
                    bool isPost1 = At(wire.Post(0), pt);
                    bool isPost2 = At(wire.Post(1), pt);

                    bool isEndpoint = isPost1 || isPost2;

                    if (!isEndpoint && pt.TestPointOnLine(wire.Post(0), wire.Post(1)))
                    {
                        CircuitPoint pos1 = wire.Post(0);
                        // The far end is copied before SetPoints changes the wire.
                        CircuitPoint pos2 = new CircuitPoint(wire.Post(1));
                        wire.SetPoints(pos1.X, pos1.Y, pt.X, pt.Y);
                        WireElm newWire = new WireElm(this, pt.X, pt.Y, pos2.X, pos2.Y, 0);
                        // AddElement flags analysis and optimizes the node list; it takes no lock
                        // of its own.
                        AddElement(newWire);

                        var w = wire;
                        if (w.AutoRouteData != null)
                            ApplyPreservedAutoRouteWireAttributes(new[] { w, newWire }, w.AutoRouteData);
                    }
                }
            }
            finally
            {
                _listLock.ExitUpgradeableReadLock();
            }
        }

        public Rectangle PointBoundary
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// Moves one point and, when wires are kept connected, lays the routes from that point
        /// again from its new place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ContinueMovePointTo(CircuitElm element, int point, int newX, int newY)
        {
            element.MovePointTo(point, newX, newY);
            // The route laid when the point started to move follows it.
            if (_shouldKeepConnected)
                KeepConnectedAfterMove(0, 0, true);
            SetNeedsAnalysis();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointTo(CircuitElm element, int point, int newX, int newY)
        {
            // A point that starts to move keeps connected by wires to what was at its place.
            MoveSelectedEnded();
            // The previous move's routes are committed before a new one is set up.
            CommitAutoRouted();
            if (_shouldKeepConnected)
            {
                var post = new PostRef(element, point);
                // Only the first other element with a post at the moving point is kept; its route
                // starts and ends at that one place.
                var other = elmList.FirstOrDefault(e => e != element && PostIndexAt(e, post.Point) >= 0);
                if (other != null)
                {
                    var path = new ConnectionPath(post) { Stop = new PostRef(other, PostIndexAt(other, post.Point)) };
                    _selKeepConnected = new Dictionary<PostRef, Connections> { { post, new Connections(post) } };
                    _selKeepConnected[post].Paths.Add(path);
                    _selKeepConnectedAutoRoutes = new List<AutoRoute> { new AutoRoute(post, path, new CircuitPoint(post.Point), new CircuitPoint(post.Point)) };
                }
            }
            ContinueMovePointTo(element, point, newX, newY);
        }

        /// <summary>
        /// Each end counts as routed when the route has a post at that end; the wire keeps a link
        /// to its route.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkAsAutoRouted(WireElm w, AutoRoute ar)
        {
            w.AutoRouted0 = ar.Post0 != null;
            w.AutoRouted1 = ar.Post1 != null;
            w.AutoRouteData = ar;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveFromScopes(CircuitElm elm)
        {
            _scopeList.ForEach(scope => scope.RemoveElement(elm));
        }

        /// <summary>
        /// Drawn by Draw at GhostElementsOffset; TransformSelected also moves their wires when
        /// connections are kept.
        /// </summary>
        public List<CircuitElm> GhostElements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            private set;
        }

        public PointF GhostElementsOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            private set;
        }

        /// <summary>
        /// Moves the selection one grid step; on grid 16 up is dy = -16, since y grows downward.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveUp()
        {
            MoveSelected(0, -_gridSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveDown()
        {
            MoveSelected(0, _gridSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveLeft()
        {
            MoveSelected(-_gridSize, 0);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveRight()
        {
            MoveSelected(_gridSize, 0);
        }

        /// <summary>
        /// Ends the current move: offset and step count return to zero, so the next move looks for
        /// connections afresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveSelectedEnded() {
            if (_moveNumber > 0) {
                _moveDx = _moveDy = 0;
                _moveNumber = 0;
            }
        }

        /// <summary>
        /// Shifts every selected element by (dx, dy). Selected wires not routed at both ends lose
        /// their route marks first and move as ordinary wires; fully routed ones keep theirs. When
        /// wires are kept connected, the routes are then laid again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveSelected(int dx, int dy)
        {
            _listLock.EnterUpgradeableReadLock();
            try
            {
                var selectedElements = new List<CircuitElm>();
                for (int i = 0; i < elmList.Count; i++)
                {
                    CircuitElm ce = elmList[i];
                    if (ce is WireElm)
                    {
                        var we = (WireElm)ce;
                        if (we.Selected && (!we.AutoRouted0 || !we.AutoRouted1))
                        {
                            we.AutoRouted0 = false;
                            we.AutoRouted1 = false;
                            we.AutoRouteData = null;
                        }
                    }
                    if (ce.Selected) selectedElements.Add(ce);
                }

                foreach (CircuitElm element in selectedElements)
                {
                    // The first two posts are moved and SetPoints then updates the element from
                    // them.
                    element.Post(0).Translate(dx, dy);
                    element.Post(1).Translate(dx, dy);
                    element.SetPoints();
                }
                if (_shouldKeepConnected)
                    KeepConnectedAfterMove(dx, dy, false);
            }
            finally
            {
                _listLock.ExitUpgradeableReadLock();
            }
        }
        #endregion

        #region Editing/CAD (Selection, Manipulation, Undo/Redo)

        /// <summary>
        /// Transforms the selected elements and connected wires and posts/nodes according to the params.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TransformSelected(Matrix3x2 localTransform, Predicate<CircuitElm> condition, bool keepConnected)
        {
            IEnumerable<CircuitElm> elms = elmList.Where(e => e.Selected);
            if (keepConnected)
            {
                // Ghost wires are transformed along with the selection when connections are kept.
                elms = elms.Concat(GhostElements.Where(e => e is WireElm));
            }
            foreach (CircuitElm this_elm in elms)
            {
                if (condition != null && !condition(this_elm))
                    continue;
                this_elm.Transform(localTransform);
            }
            // With no offset, routes are rebuilt from the posts' new places.
            if (keepConnected)
                KeepConnectedAfterMove(0, 0, true);
        }

        /// <summary>
        /// Rotates the selected elements clockwise by 90 degrees around the center.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RotateSelectedClockwise(bool keepConnected)
        {
            // With y pointing down, a positive turn is clockwise.
            TransformSelectionAbout(Matrix3x2.CreateRotation((float)(Math.PI / 2)), "Rotate", keepConnected, false);
        }

        /// <summary>
        /// Rotates the selected elements counter-clockwise by 90 degrees around the center.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RotateSelectedCounterClockwise(bool keepConnected)
        {
            TransformSelectionAbout(Matrix3x2.CreateRotation((float)(-Math.PI / 2)), "Rotate", keepConnected, false);
        }

        /// <summary>
        /// Lays the connecting routes for one step of a move; dx, dy are that step's offset.
        /// invalidatePostPositions is set for turns and point drags, where routes restart from the
        /// posts' current places instead of shifting. Example: two right steps on grid 16 total
        /// _moveDx 32; connections are found only on the first, from posts shifted back by 16.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void KeepConnectedAfterMove(int dx, int dy, bool invalidatePostPositions)
        {
            // A move of another selection starts afresh.
            if (_selKeepConnectedAutoRoutes != null && _selKeepConnectedAutoRoutes.Any(ar => !ar.StartPost.Element.Selected) && !invalidatePostPositions)
                MoveSelectedEnded();
            _moveDx += dx;
            _moveDy += dy;
            // The first step of a move finds what the selection is connected to; a turn found it
            // before it turned the elements.
            if (_moveNumber++ == 0 && !invalidatePostPositions)
                FindKeepConnected();
            if (_selKeepConnectedAutoRoutes == null)
                return;
            // After a turn, each selected element is relocated before its routes are laid again.
            if (invalidatePostPositions)
                foreach (var ce in elmList.Where(e => e.Selected))
                    Relocate(ce);
            // The wires laid before go, and each route is laid again from where its post is now.
            DeleteAutoRouted();
            // A shift moves each route's start by the step; a turn takes it from the post's
            // current place.
            foreach (var ar in _selKeepConnectedAutoRoutes)
            {
                if (invalidatePostPositions)
                    ar.InvalidateFromPoint();
                else
                    ar.MoveFromPoint(dx, dy);
            }
            // Routes are laid in the comparer's order; each emitted wire joins elmList, so later
            // routes are planned around the wires of earlier ones.
            foreach (var ar in _selKeepConnectedAutoRoutes.OrderBy(ar => ar, new AutoRouteComparer()).ToList())
            {
                var router = new WireRouter(this, elmList, ar.InitialDir, ar.FinalDir);
                EmitAutoRoute(new Astar(this, elmList).Route(ar.FromPoint, ar.ToPoint, router), ar);
            }
            // The new wires change the nodes, so analysis is flagged once for the step.
            SetNeedsAnalysis();
        }

        /// <summary>
        /// Emits our newly computed route as an AutoRoute, reconciling it against both drag-end
        /// state and previously-computed routes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EmitAutoRoute(List<CircuitPoint> pts, AutoRoute ar)
        {
            // One wire between each two corners, marked as the route's; the path takes their posts.
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                CircuitPoint a = pts[i], b = pts[i + 1];
                // Repeated corners give no zero-length wire. Example: (0,0), (0,32), (48,32) give
                // two wires.
                if (At(a, b))
                    continue;
                var w = new WireElm(this, a.X, a.Y, b.X, b.Y, 0);
                MarkAsAutoRouted(w, ar);
                InternalAddElement(w);
                ar.Path.Nodes.Add(new PostRef(w, 0));
                ar.Path.Nodes.Add(new PostRef(w, 1));
            }
            // The node list is optimized once, after all of the route's wires are in.
            nodeList.Optimize();
        }

        /// <summary>
        /// Marks the wire with the route. The local Test marks each candidate and keeps the one
        /// with the longest lead; both candidates are the wire itself, so it is marked again at the
        /// end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyPreservedAutoRouteWireAttributesToMaxWire(WireElm wire, AutoRoute ar)
        {
            double bestLen = double.NegativeInfinity;
            WireElm Best() {
                bestLen = double.NegativeInfinity;

                WireElm bestWire = wire;

                double Test(double len, WireElm w)
                {
                    MarkAsAutoRouted(w, ar);
                    if (len > bestLen)
                    {
                        bestLen = len;
                        bestWire = w;
                    }
                    return len;
                }

                Test(wire.Lead1, wire);
                Test(wire.Lead2, wire);

                return bestWire;
            }

            MarkAsAutoRouted(Best(), ar);
        }
        

        /// <summary>
        /// Every listed wire gets the same route, as with the two halves of a split wire.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyPreservedAutoRouteWireAttributes(IEnumerable<WireElm> wires, AutoRoute ar)
        {
            foreach (WireElm w in wires) MarkAsAutoRouted(w, ar);
        }
        #endregion

        #region Deletion/Cleanup Routines
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteAutoRouted(bool pub)
        {
            // Every wire the editor laid, but those kept on purpose; pub tells the circuit to
            // analyse again.
            foreach (var w in elmList.OfType<WireElm>().Where(w => w.AutoRouteData != null && !w.AutoRouteData.ExemptFromDeletion).ToList())
                DeleteElement(w);
            if (pub)
                SetNeedsAnalysis();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteAutoRouted()
        {
            // The wires of the routes being laid: those their paths follow, and those laid before.
            foreach (var ar in _selKeepConnectedAutoRoutes)
            {
                // A path's first node is the selected start post, so only later nodes can be route
                // wires; selected and exempt wires stay.
                var wires = ar.Path.Nodes.Skip(1).Select(n => n.Element).OfType<WireElm>()
                    .Concat(elmList.OfType<WireElm>().Where(w => w.AutoRouteData == ar))
                    .Where(w => !w.Selected && (w.AutoRouteData == null || !w.AutoRouteData.ExemptFromDeletion))
                    .Distinct().ToList();
                foreach (var w in wires)
                    DeleteElement(w);
                // Each path is cut back to its first node, ready for EmitAutoRoute to append the
                // new wires.
                ar.Path.Nodes.RemoveRange(1, ar.Path.Nodes.Count - 1);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectAutoRouted()
        {
            // The wires laid to keep selected elements connected go with them.
            foreach (var w in elmList.OfType<WireElm>())
                if (w.AutoRouteData != null && !w.AutoRouteData.ExemptFromDeletion && w.AutoRouteData.StartPost != null && w.AutoRouteData.StartPost.Element.Selected)
                    w.Selected = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommitAutoRouted()
        {
            // The routes of the last move stay as they were laid.
            _selKeepConnected = null;
            // With these null, KeepConnectedAfterMove returns early until FindKeepConnected runs
            // again.
            _selKeepConnectedAutoRoutes = null;
        }

        /// <summary>
        /// Starts a move's connection search from nothing and runs both passes; pass 0 goes first,
        /// so wires it puts on paths are not taken again by pass 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindKeepConnected()
        {
            CommitAutoRouted();
            _selKeepConnected = new Dictionary<PostRef, Connections>();
            _selKeepConnectedAutoRoutes = new List<AutoRoute>();
            FindKeepConnectedPass(0);
            FindKeepConnectedPass(1);
        }

        /// <summary>
        /// Pass 0 follows the wires the editor laid from each selected post to where they end at
        /// something else: a move lays them again. Pass 1 takes the posts that touch an
        /// unselected element: a move lays a route back to that place. The posts are taken where
        /// they were before the move so far.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindKeepConnectedPass(int pass)
        {
            // Elements already on a route's path, start excluded, are skipped by both the wire
            // walk and the neighbour search.
            var inPaths = new HashSet<CircuitElm>(_selKeepConnectedAutoRoutes.SelectMany(ar => ar.Path.Nodes.Skip(1).Select(n => n.Element)));
            foreach (var ce in elmList.Where(e => e.Selected).ToList())
            {
                for (int i = 0; i != ce.NPostCount; i++)
                {
                    var start = new PostRef(ce, i);
                    start.Point.Translate(-_moveDx, -_moveDy);
                    var p = start.Point;
                    if (pass == 0)
                    {
                        foreach (var first in elmList.OfType<WireElm>().Where(w => IsRelocatable(w) && !inPaths.Contains(w) && HasPostAt(w, p)).ToList())
                        {
                            var path = new ConnectionPath(start);
                            var wire = first;
                            var cur = p;
                            // Each wire adds both ends to the path, and the walk goes on only
                            // while exactly one other element sits at the far end and it is a
                            // relocatable wire not yet on the path. Example: a selected post at
                            // (0,0), wires (0,0)-(0,32) and (0,32)-(48,32), and a diode post at
                            // (48,32) give a path of both wires that stops at the diode.
                            while (true)
                            {
                                int end = PostIndexAt(wire, cur);
                                path.Nodes.Add(new PostRef(wire, end));
                                path.Nodes.Add(new PostRef(wire, 1 - end));
                                cur = new CircuitPoint(wire.Post(1 - end));
                                var others = elmList.Where(e => e != wire && HadPostAt(e, cur)).ToList();
                                var next = others.Count == 1 ? others[0] as WireElm : null;
                                if (next != null && IsRelocatable(next) && !path.Nodes.Any(n => n.Element == next))
                                {
                                    wire = next;
                                    continue;
                                }
                                // At a branch or a non-wire, the first element there becomes the
                                // stop; a bare wire end leaves the stop null.
                                var stop = others.FirstOrDefault();
                                if (stop != null)
                                    path.Stop = new PostRef(stop, PostIndexAt(stop, cur));
                                break;
                            }
                            // A path that ends nowhere, or at a post that moves too, is left alone.
                            if (path.Stop == null || path.Stop.Element.Selected)
                                continue;
                            foreach (var n in path.Nodes.Skip(1))
                                inPaths.Add(n.Element);
                            // The route runs from the post's place before the move to the far end
                            // of the chain.
                            AddKeepConnected(new AutoRoute(start, path, new CircuitPoint(p), cur));
                        }
                    }
                    else
                    {
                        // Pass 1 takes only the first unselected element at the post that no path
                        // holds.
                        var other = elmList.FirstOrDefault(e => !e.Selected && !inPaths.Contains(e) && HasPostAt(e, p));
                        if (other == null)
                            continue;
                        var path = new ConnectionPath(start) { Stop = new PostRef(other, PostIndexAt(other, p)) };
                        AddKeepConnected(new AutoRoute(start, path, new CircuitPoint(p), new CircuitPoint(p)));
                    }
                }
            }
        }

        /// <summary>
        /// Whether an element had a post at p before the move so far.
        /// </summary>
        bool HadPostAt(CircuitElm e, CircuitPoint p) => e.Selected ? HasPostAt(e, new CircuitPoint(p.X + _moveDx, p.Y + _moveDy)) : HasPostAt(e, p);

        /// <summary>
        /// A wire can be relaid only when it does not move with the selection, allows relocation
        /// and is not exempt.
        /// </summary>
        bool IsRelocatable(WireElm w) => !w.Selected && w.IsSelectionRelocatable && (w.AutoRouteData == null || !w.AutoRouteData.ExemptFromDeletion);

        /// <summary>
        /// Groups routes by post; an existing entry is matched by element and post index, since
        /// routes may hold different PostRef objects for one post.
        /// </summary>
        void AddKeepConnected(AutoRoute ar)
        {
            var key = _selKeepConnected.Keys.FirstOrDefault(k => k.Element == ar.StartPost.Element && k.Post == ar.StartPost.Post);
            if (key == null)
                _selKeepConnected[key = ar.StartPost] = new Connections(ar.StartPost);
            _selKeepConnected[key].Paths.Add(ar.Path);
            _selKeepConnectedAutoRoutes.Add(ar);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DisconnectSelected()
        {
            // The wires that tie the selection to the rest go.
            BeginEdit("Disconnect");
            // A wire goes when it is unselected and either end lies on a post of any selected
            // element; the list is built before deleting.
            foreach (var w in elmList.OfType<WireElm>().Where(w => !w.Selected && elmList.Any(e => e.Selected && (HasPostAt(e, w.Post(0)) || HasPostAt(e, w.Post(1))))).ToList())
                DeleteElement(w);
            CommitAutoRouted();
            SetNeedsAnalysis();
            EndEdit();
        }

        /// <summary>
        /// Removes zero-length elements from the circuit, and applies after effects. Only used for paste currently.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CleanupWiring()
        {
            // Zero-length elements go first so their posts do not split other wires; then wires
            // are split at posts and joined again where they meet in a line with nothing else.
            RemoveZeroLengthElements();
            SplitWiresOverPosts();
            MergeColinearWires();
            SetNeedsAnalysis();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveZeroLengthElements()
        {
            // Only two-post elements whose posts coincide are removed.
            foreach (var ce in elmList.Where(e => e.NPostCount == 2 && At(e.Post(0), e.Post(1))).ToList())
                DeleteElement(ce);
        }


        /// <summary>
        /// Splits elements that intersect other elements' posts -- or, in the case of three-way and
        /// four-way connections, meets them at their center -- into multiple elements, and sets the
        /// <see cref="CircuitElm.Tag"/> of wires on selected element posts to <see cref="WireElm.TagHalt"/>.
        /// </summary>
        /// <remarks>
        /// This ensures that selecting an element will grab any wires connected to it.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SplitWiresOverPosts()
        {
            // Distinct post places, copied so later splits cannot change the set while it is
            // walked.
            var posts = new HashSet<CircuitPoint>(new CircuitPointEqualityCompare());
            foreach (var ce in elmList)
                for (int i = 0; i != ce.NPostCount; i++)
                    posts.Add(new CircuitPoint(ce.Post(i)));
            foreach (var p in posts)
                SplitWiresContainingPoint(p);
        }


        /// <summary>
        /// For each post of e, every relocatable wire whose first post equals that post gets a
        /// route mark from the post, exempt from deletion, so route clean-ups leave it in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MergeElementIntoWires(CircuitElm e)
        {
            for (int i = 0; i != e.NPostCount; i++)
            {
                PostRef post = new PostRef(e, i);
                
                var overlappingWire = elmList
                    .OfType<WireElm>()
                    .Where(w => w.IsSelectionRelocatable)
                    .Where(w => (w.Post(0) == e.Post(i)));

                if (overlappingWire != null)
                {
                    foreach (var w in overlappingWire)
                    {
                        MarkAsAutoRouted(w, new AutoRoute(post) { ExemptFromDeletion = true });
                    }
                }
            }
        }

        /// <summary>
        /// Merge together different wires that coincidentally form a single line.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MergeColinearWires()
        {
            // Two wires meeting end to end in one line, with nothing else there, become one.
            bool merged = true;
            // Repeats until a pass merges nothing; after each merge the scan restarts on a fresh
            // copy of the list.
            while (merged)
            {
                merged = false;
                foreach (var a in elmList.OfType<WireElm>().ToList())
                {
                    for (int i = 0; i != 2 && !merged; i++)
                    {
                        var p = a.Post(i);
                        var there = elmList.Where(e => HasPostAt(e, p)).ToList();
                        // The joint must hold exactly two elements, the other a wire with the same
                        // route mark as a (or none on both).
                        if (there.Count != 2 || !(there.First(e => e != a) is WireElm b) || a.AutoRouteData != b.AutoRouteData)
                            continue;
                        var far = new CircuitPoint(b.Post(1 - PostIndexAt(b, p)));
                        var near = a.Post(1 - i);
                        // Both halves must run in one direction, and a negative direction from
                        // WireRouter rejects the pair. Example: (0,0)-(16,0) and (16,0)-(48,0)
                        // become (0,0)-(48,0).
                        if (WireRouter.Direction(near, p) < 0 || WireRouter.Direction(near, p) != WireRouter.Direction(p, far))
                            continue;
                        a.MovePointTo(i, far.X, far.Y);
                        DeleteElement(b);
                        merged = true;
                    }
                    if (merged)
                        break;
                }
            }
        }
        #endregion

        #region Theme Management
        public string ThemeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // An unknown name gives no theme, which the Theme setter refuses.
                Theme = Theme.FromName(value);
            }
        }
        #endregion

        #region Setting Canvas Size
        public const int MinCanvasSize = 128;
        public static int MaxCanvasSize;

        /// <summary>
        /// Sets the canvas (draw area) size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCanvasSize(double width, double height, bool ceiling = true)
        {
            // The result is always multiplied by gridRound. With ceiling, each side is rounded up
            // to a multiple of it: on grid 16 (gridRound 7) a width of 100 gives ceil(100/7) = 15,
            // so 105 pixels. Without it the arguments count gridRound units, so 10 gives 70.
            if (ceiling)
            {
                width = Math.Ceiling(width / gridRound);
                height = Math.Ceiling(height / gridRound);
            }

            CanvasSizeInPixels = new Size((int)(width * gridRound), (int)(height * gridRound));
            OnCanvasSizeChanged?.Invoke();
            SetNeedsAnalysis();
        }
        #endregion

        #region Edit Dialog
        public IEnumerable<EditInfo> EditValues
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The circuit's own settings, numbered by ValueIndex for SetEditValue.
                yield return new EditInfo("Time step (s)", MaxStep) { Circuit = this, ValueIndex = 0, IsPositive = true };
                yield return new EditInfo("Keep wires connected", _shouldKeepConnected) { Circuit = this, ValueIndex = 1 };
                yield return new EditInfo("Adjust time step to the circuit", _shouldAutoSetBandwidth) { Circuit = this, ValueIndex = 2 };
                yield return new EditInfo("European resistors", _isEuroResistor) { Circuit = this, ValueIndex = 3 };
            }
        }

        /// <summary>
        /// Implements changes from the user, for changes which don't affect a single CircuitElm. See <see cref="EditInfo"/> for more.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEditValue(EditInfo val)
        {
            // Index 0 takes a new step only if positive and applies it at once to SimTimeStep; 1
            // to 3 copy a checkbox. Any index, even an unknown one, flags analysis.
            switch (val.ValueIndex)
            {
                case 0:
                    if (val.Value > 0)
                    {
                        MaxStep = val.Value;
                        SimTimeStep = MaxStep;
                    }
                    break;
                case 1:
                    _shouldKeepConnected = val.checkbox.Checked;
                    break;
                case 2:
                    _shouldAutoSetBandwidth = val.checkbox.Checked;
                    break;
                case 3:
                    _isEuroResistor = val.checkbox.Checked;
                    break;
            }
            SetNeedsAnalysis();
        }
        #endregion

        #region Undo/Redo

        public ICircuitRepository Repository
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _repo = value;
            }
        }

        private string _editTitle;
        /// <summary>
        /// Gets a user-friendly title for the circuit for display in GUIs.
        /// </summary>
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get { return _repo?.Name; } }

        public bool IsEditing { [MethodImpl(MethodImplOptions.NoInlining)] get { return editDepth > 0; } }

        private int editDepth = 0;
        private string _beginEditDump;

        /// <summary>
        /// Nests: only the outermost call stores the title and the dump to compare against.
        /// Example: CutSelection begins "Cut", and DeleteSelection's "Delete" inside it only raises
        /// the depth to 2, so one revision titled "Cut" is saved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginEdit(string editTitle)
        {
            if (editDepth == 0)
            {
                _editTitle = editTitle;
                _beginEditDump = DumpCircuit(false);
            }
            editDepth += 1;
        }

        /// <summary>
        /// Leaves the circuit as it is; at the outermost level it only forgets the stored dump, so
        /// no revision is saved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelEdit()
        {
            if (editDepth == 0)
            {
                return;
            }
            if (editDepth == 1)
            {
                _beginEditDump = null;
                _editTitle = null;
            }
            editDepth -= 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndEdit()
        {
            if (editDepth == 0)
            {
                return;
            }
            // As with CancelEdit, only the outermost level clears the saved dump and title, and
            // extra calls at depth zero do nothing. The outermost level saves the circuit as a
            // revision when it changed.
            if (editDepth == 1)
            {
                var dump = DumpCircuit(false);
                if (_repo != null && dump != _beginEditDump)
                    _repo.Save(_editTitle, _beginEditDump, dump);
                _beginEditDump = null;
                _editTitle = null;
            }
            editDepth -= 1;
        }

        public bool CanUndo { [MethodImpl(MethodImplOptions.NoInlining)] get { return _repo != null && _repo.CanUndo; } }
        public bool CanRedo { [MethodImpl(MethodImplOptions.NoInlining)] get { return _repo != null && _repo.CanRedo; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Undo()
        {
            // The repository steps back and hands over the revision to show.
            var dump = CanUndo ? _repo.Undo() : null;
            if (dump != null)
                ReadDump(dump, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Redo()
        {
            // As Undo, stepping forward.
            var dump = CanRedo ? _repo.Redo() : null;
            if (dump != null)
                ReadDump(dump, false);
        }

        #endregion

        #region Clipboard
        public bool CanPaste { [MethodImpl(MethodImplOptions.NoInlining)] get { return _clipboard != null; } }
        /// <summary>
        /// Sets circuit data in a string format, restoring the circuit from it. Does not bundle repository.
        /// </summary>
        public string Clipboard
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Replaces the whole circuit with the trimmed text; the shared clipboard is not
                // changed.
                ReadDump(value.Trim(), false);
            }
        }
        #endregion

        #region Cut, Copy, Paste and Duplicate
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearClipboard()
        {
            _clipboard = null;
        }
        /// <summary>
        /// Copies before deleting, both inside one edit, so a single undo restores the cut
        /// elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CutSelection()
        {
            BeginEdit("Cut");
            CopySelection();
            DeleteSelection();
            EndEdit();
        }
        /// <summary>
        /// Route wires attached to the selection are selected first so they go with it; the last
        /// move's routes are then committed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteSelection()
        {
            BeginEdit("Delete");
            SelectAutoRouted();
            foreach (var ce in elmList.Where(e => e.Selected).ToList())
                DeleteElement(ce);
            CommitAutoRouted();
            SetNeedsAnalysis();
            EndEdit();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopySelection()
        {
            // The clipboard holds the selection as a dump, and is shared by every circuit.
            if (NumSelectedElements > 0)
                _clipboard = DumpCircuit(true);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DuplicateSelection()
        {
            // The copy goes just below the selection and becomes the selection; the clipboard
            // keeps what it had.
            if (NumSelectedElements == 0)
                return;
            var box = SelectedPostsBox();
            // Example: a selection box from x 32 with bottom 96 on grid 16 is asked to go to (32,
            // 128), which InsertDump snaps to the grid.
            InsertDump(DumpCircuit(true), new CircuitPoint(box.X, box.Bottom + 2 * GridSize));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FlipSelection()
        {
            // Mirrored left to right about the selection's middle; parts that know their mirror
            // image flip too.
            TransformSelectionAbout(Matrix3x2.CreateScale(-1, 1), "Flip", _shouldKeepConnected, true);
        }
        /// <summary>
        /// Does nothing with an empty clipboard; the clipboard stays for further pastes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Paste(CircuitPoint desiredPoint)
        {
            if (_clipboard != null)
                InsertDump(_clipboard, desiredPoint);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertElementClone(CircuitElm template, CircuitPoint point1)
        {
            // A new element like the template, its first point on the grid point nearest point1.
            var clone = CreateCe(this, template.GetTypeId(), template.dump().Split(' ').Skip(1).ToArray());
            var p = snapGrid(point1);
            BeginEdit("Add");
            // The offset moves the clone's first point onto the snapped point, inside one "Add"
            // edit.
            InsertElements(new List<CircuitElm> { clone }, p.X - clone.x, p.Y - clone.y);
            EndEdit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertDump(string dump, CircuitPoint desiredPoint)
        {
            // The dump's elements are read apart from this circuit, their top left corner goes to
            // the grid point nearest the point asked for (or they stay where they were, for
            // none), and they become the selection.
            var elms = ImportCircuit(dump, false).Elements;
            if (elms.Count == 0)
                return;
            int dx = 0, dy = 0;
            if (desiredPoint != null)
            {
                var p = snapGrid(desiredPoint);
                // The offset uses the smallest coordinate of either point of any element: a
                // leftmost x of 40 and a snapped target x of 64 give dx 24.
                dx = p.X - elms.Min(e => Math.Min(e.x, e.x2));
                dy = p.Y - elms.Min(e => Math.Min(e.y, e.y2));
            }
            BeginEdit("Paste");
            InsertElements(elms, dx, dy);
            EndEdit();
        }
        #endregion

        #region Selection

        public int MarginSize { [MethodImpl(MethodImplOptions.NoInlining)] get; }
        /// <summary>
        /// Gets a rectangle containing all selected elements and the other visible connected wires.
        /// </summary>
        public Rectangle SelectedBoundingBox
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                Rectangle? box = null;
                foreach (var ce in elmList)
                {
                    // Route wires whose start post belongs to a selected element count with the
                    // selection.
                    bool attached = ce is WireElm w && w.AutoRouteData?.StartPost != null && w.AutoRouteData.StartPost.Element.Selected;
                    if (ce.Selected || attached)
                        box = box == null ? ce.boundingBox : Rectangle.Union(box.Value, ce.boundingBox);
                }
                // Empty when nothing is selected.
                return box ?? Rectangle.Empty;
            }
        }
        /// <summary>
        /// Deselects all elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearSelection()
        {
            _listLock.EnterReadLock();
            try
            {
                elmList.ForEach(ce => ce.Selected = false);
            }
            finally
            {
                _listLock.ExitReadLock();
            }
        }

        public bool CanExpandSelection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                _listLock.EnterReadLock();
                try
                {
                    // Only selected elements with two or more posts can grow a selection along
                    // wires.
                    return elmList.Any(e => e.NPostCount > 1 && e.Selected);
                }
                finally
                {
                    _listLock.ExitReadLock();
                }
            }
        }

        private enum ExpandSelectionMode
        {
            WireNode,
            Column,
            Row,
            Attached,
            All,
            None
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExpandSelection()
        {
            // Wires touching the selection join it, and the wires touching those, on along the
            // wires; other elements stay as they are.
            bool grown = true;
            // Each pass copies the unselected wires and adds those touching a selected post; it
            // stops after a pass adds none, so a chain of n wires takes at most n + 1 passes.
            while (grown)
            {
                grown = false;
                foreach (var w in elmList.OfType<WireElm>().Where(w => !w.Selected).ToList())
                {
                    if (elmList.Any(e => e.Selected && (HasPostAt(e, w.Post(0)) || HasPostAt(e, w.Post(1)))))
                    {
                        w.Selected = true;
                        grown = true;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectArea(List<PointF> poly)
        {
            // The elements with every post inside the polygon are the selection.
            bool Inside(CircuitPoint p)
            {
                bool inside = false;
                // Even-odd ray test: each edge crossing the horizontal line through p to the right
                // of p flips the result. Example: for the square (0,0), (10,0), (10,10), (0,10)
                // and p = (5,5), only the edge at x = 10 counts, so p is inside.
                for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                {
                    if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) &&
                        p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                        inside = !inside;
                }
                return inside;
            }
            foreach (var ce in elmList)
                ce.Selected = ce.NPostCount > 0 && Enumerable.Range(0, ce.NPostCount).All(i => Inside(ce.Post(i)));
        }

        /// <summary>
        /// Selects all elements in the circuit
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectAll()
        {
            _listLock.EnterReadLock();
            try
            {
                elmList.ForEach(ce => ce.Selected = true);
            }
            finally
            {
                _listLock.ExitReadLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeselectAll()
        {
            // Nothing stays selected, not even the handles picked with a command-tap.
            ClearSelection();
            foreach (var ce in elmList)
            {
                ce.DrawHandles = false;
                ce.IsPostHandleSelected = false;
            }
        }
        #endregion

        #region Auto-Layout
        private class PostKeepConnected
        {
            public PostRef Post;
            public AutoRoute AutoRoute;
        }

        private partial class AutoRouteComparer : IComparer<AutoRoute>
        {
            public bool Reverse;
        }
        #endregion

        #region WireSplit
        private class WireSplit
        {
            public WireElm Wire;
        }
        #endregion

        #region File Upgrade
        /// <summary>
        /// Returns a value indicating whether the circuit is editable on this platform.
        /// </summary>
        public static bool IsThemeEditable;
        #endregion

        #region Input Event Handling, Etc

        #region Utility Types and Events
        /// <summary>
        /// Depth-first search over node numbers for one loop check. Each node is visited at most
        /// once per search. Elements are those linked to any node, each taken once, and the start
        /// element is never used, so the search looks for another route between its terminals.
        /// </summary>
        private class FindPathInfo
        {
            private int _endNodeIndex;
            private CircuitElm _startElm;
            private FindPathType _type;
            private CircuitNodeList _nodeList;
            private bool[] _used;
            private int[] _result;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public FindPathInfo(FindPathType type, CircuitElm startElm, int d, CircuitNodeList nodeList)
            {
                _type = type;
                _startElm = startElm;
                _endNodeIndex = d;
                _nodeList = nodeList;
                // One visited mark per node; each check builds a new FindPathInfo, so marks never
                // carry over.
                _used = new bool[nodeList.Count];
                _elements = nodeList.Nodes.SelectMany(n => n.links.Select(l => l.elm)).Distinct().ToList();
            }

            readonly List<CircuitElm> _elements;

            /// <summary>
            /// Whether a path leads from node n1 to the end node through elements of the kind the
            /// check allows, other than the element it starts from.
            /// </summary>
            public bool findPath(int n1)
            {
                if (n1 == _endNodeIndex)
                    return true;
                if (_used[n1])
                    return false;
                _used[n1] = true;
                foreach (var ce in _elements)
                {
                    if (ce == _startElm || !Passes(ce))
                        continue;
                    var ns = ce.SimulationNodes;
                    int posts = ce.NPostCount;
                    for (int j = 0; j != posts; j++)
                    {
                        // Ground is reached from every post tied to it, and reaches them all.
                        if (n1 == 0 && ce.HasGroundConnection(j) && findPath(ns[j]))
                            return true;
                        // Otherwise the element matters only at a post on n1: from there it leads
                        // to ground, or to any other post it reports as connected.
                        if (ns[j] != n1)
                            continue;
                        if (ce.HasGroundConnection(j) && findPath(0))
                            return true;
                        // Only post pairs the element reports as connected extend the path.
                        for (int k = 0; k != posts; k++)
                            if (k != j && ce.GetConnection(j, k) && findPath(ns[k]))
                                return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Elements a check may pass through: INDUCT anything but current sources, VOLTAGE
            /// wires and sources, SHORT wires only, CAP_V capacitors and sources.
            /// </summary>
            bool Passes(CircuitElm ce)
            {
                switch (_type)
                {
                    case FindPathType.INDUCT:
                        return !(ce is CurrentElm);
                    case FindPathType.VOLTAGE:
                        return ce is WireElm || ce is VoltageElm || ce is RailElm || ce is GroundElm;
                    case FindPathType.SHORT:
                        return ce is WireElm;
                    case FindPathType.CAP_V:
                        return ce is CapacitorElm || ce is VoltageElm || ce is RailElm || ce is GroundElm;
                }
                return false;
            }
        }

        public partial class Hit
        {
            /// <summary>
            /// Element hit; Point is the post or handle index, and Post is set only when a post was
            /// hit.
            /// </summary>
            public CircuitElm Element;
            public int? Point;
            public int? Post;

            public CircuitPoint CurrentCircuitPoint
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Where the post or handle hit is now.
                    int? i = Post ?? Point;
                    return Element != null && i != null ? new CircuitPoint(Element.Post(i.Value)) : null;
                }
            }
        }
        #endregion

        #endregion
    }
}
