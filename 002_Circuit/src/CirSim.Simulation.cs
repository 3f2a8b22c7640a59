using Circuit.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Circuit
{
    /// <summary>
    /// The simulator's run state: time step, iteration, the element and node checks of the
    /// analysis, and what the background updater and the elements ask of it.
    /// </summary>
    public partial class CirSim
    {
        /// <summary>
        /// The largest time step, in seconds; each frame starts from it.
        /// </summary>
        public double MaxStep { get; private set; }

        /// <summary>
        /// Time steps taken since the simulation started.
        /// </summary>
        public int CurrentIteration { get; private set; }

        /// <summary>
        /// The most Newton iterations a time step may take before the circuit counts as not
        /// converging.
        /// </summary>
        public const int MaxSubIterations = 5000;

        /// <summary>
        /// The main circuit of the program; elements draw in its colours.
        /// </summary>
        public static CirSim theSim;

        /// <summary>
        /// The simulation whose values elements show; this circuit unless a host runs its own.
        /// </summary>
        public SimulationBase SimulationMain => this;

        public CircuitElm mouseElm;
        public CircuitElm dragElm;
        public int powerBrightness = 50;
        public double shapeSpeed = 1;
        public int currentSpeed = 1;
        public bool showBbox;
        public bool stoppedUi;

        /// <summary>
        /// Set while the node voltages of a closed wire loop are being adjusted.
        /// </summary>
        public int closureLoop;

        /// <summary>
        /// The length of a logic block's posts.
        /// </summary>
        public const int LogicBlockPostLength = 16;

        public static CrossGraphics.Color whiteColor = CrossGraphics.Color.White;
        public static CrossGraphics.Color gray = CrossGraphics.Color.Gray;
        public static CrossGraphics.Color selectColor = CrossGraphics.Color.Cyan;
        public static readonly CrossGraphics.Color ErrorInfoBGColor = new CrossGraphics.Color(255, 255, 255, 200);
        public CrossGraphics.Color redColor = CrossGraphics.Color.Red;
        public CrossGraphics.Color cyanColor = CrossGraphics.Color.Cyan;

        /// <summary>
        /// The subcircuits this circuit knows by name.
        /// </summary>
        public IReadOnlyCollection<CircuitDump> Subcircuits => (_srepo?.Subcircuits ?? Enumerable.Empty<CircuitDump>()).ToList();

        /// <summary>
        /// The elements of the circuit, for reading.
        /// </summary>
        public IReadOnlyList<CircuitElm> Elements => elmList;

        /// <summary>
        /// Wall-clock time in milliseconds, the measure the updater paces itself by.
        /// </summary>
        public static long LastIterationTime() => currentTimeWatch.ElapsedMilliseconds;

        /// <summary>
        /// Runs one frame of the simulation; the background updater calls this.
        /// </summary>
        public void UpdateCircuit()
        {
            Update();
        }

        /// <summary>
        /// Whether time moves on: neither stopped nor paused.
        /// </summary>
        public bool SimIsRunning => !IsStopped && !_isPaused;

        /// <summary>
        /// Starts the simulation again from time 0.
        /// </summary>
        public void Start()
        {
            IsStopped = false;
            _hasError = false;
            ResetSim();
            SetNeedsAnalysis();
        }

        /// <summary>
        /// Stops the simulation because of an element, as a stop trigger does, and reports why.
        /// </summary>
        public void Stop(string message, CircuitElm ce)
        {
            IsStopped = true;
            lastErrorMessage = message;
            _errorPending = true;
        }

        bool _errorPending;

        public override PostData GetPostData(int node)
        {
            if (node < 0 || node >= nodeList.Count || nodeList[node].links.Count == 0)
                return null;
            var link = nodeList[node].links[0];
            return new PostData(nodeList[node].links.Count, link.elm.getPostVoltage(link.Post));
        }

        /// <summary>
        /// The size an error or warning box takes, for the text it holds.
        /// </summary>
        public CrossGraphics.TextSize ErrorInfoSize(object info)
        {
            var text = info?.ToString() ?? "";
            var m = new CrossGraphics.FontMetrics(text, null);
            return new CrossGraphics.TextSize(m.Width + 8, m.Height + 4);
        }

        /// <summary>
        /// Draws the text of an error or warning box from its lower-left corner, on the graphics
        /// the circuit is being drawn with.
        /// </summary>
        public void DrawErrorInfo(object info, CircuitPoint at)
        {
            _drawingGraphics?.DrawString(info?.ToString() ?? "", at);
        }

        CrossGraphics.IGraphics _drawingGraphics;

        /// <summary>
        /// The point of the grid nearest to p.
        /// </summary>
        public CircuitPoint snapGrid(CircuitPoint p)
        {
            return new CircuitPoint((p.X + gridRound) & gridMask, (p.Y + gridRound) & gridMask);
        }

        /// <summary>
        /// A current as the user wants to see it: negated when electron flow is shown.
        /// </summary>
        public double ConvertCurrentIfNeeded(double current) => IsConventional ? current : -current;

        /// <summary>
        /// Lowers the largest time step so that a signal turning at the given angular rates, in
        /// radians a second, moves at most a tenth of a radian in a step.
        /// </summary>
        public void UpdateDefaultMaxTimeStep(double minAngularDrift, double maxAngularDrift)
        {
            double drift = Math.Max(Math.Abs(minAngularDrift), Math.Abs(maxAngularDrift));
            if (drift > 0 && MaxStep > .1 / drift)
                MaxStep = .1 / drift;
        }

        /// <summary>
        /// Element sizes changed: their points are worked out again and the circuit analysed anew.
        /// </summary>
        public void setCircuitNeedsLayout()
        {
            UpdateElementPoints();
            SetNeedsAnalysis();
        }

        /// <summary>
        /// The voltage across the first speaker over the last time steps, the newest last (silence
        /// before the start); the speakers play it.
        /// </summary>
        public double[] GetAudioBuffer() => _audioBuffer.ToArray();

        /// <summary>
        /// How many of the last time steps the audio buffer holds.
        /// </summary>
        const int AudioBufferLength = 1024;

        readonly List<double> _audioBuffer = new List<double>(new double[AudioBufferLength]);

        void RecordAudioSample()
        {
            var speaker = runElms.OfType<SpeakerElm>().FirstOrDefault();
            if (speaker == null)
                return;
            _audioBuffer.Add(speaker.getVoltageDiff());
            if (_audioBuffer.Count > AudioBufferLength)
                _audioBuffer.RemoveAt(0);
        }
    }
}
