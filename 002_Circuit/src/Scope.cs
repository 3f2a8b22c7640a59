/*
 * Scope records the simulation's time and a set of tracks, each sampling an expression such as an
 * element's voltage, current or power, and draws them as traces or spectra with a values panel, a
 * values table and a touch cursor. The simulation calls Sample after each step. It appends the
 * time to a ring of times shared with the tracks, advances the sample count and record length,
 * lets each track sample, latches the first trigger and may grow an auto-decided display duration.
 * Draw builds a TimeGraph from those times for the frame and hands it to every track before
 * drawing axes, traces, cursor and values. Adding a track or calling StartIteration restarts the
 * samples so every track's indices stay in step with the times. Dump and UpdateFromDump write and
 * read the settings and tracks as one space-separated line.
 */
using System;
using System.Linq;

using System.Collections.Generic;

using System.Drawing;
using System.IO;

using CrossGraphics;
using System.Diagnostics;

using Color = CrossGraphics.Color;
using Font = CrossGraphics.Font;

namespace Circuit
{
    public class Scope : CanvasContent, IEditable
    {
        private uint _numSamples;

        /// <summary>
        /// Bounds in seconds that Sample and ScaleTime clamp the display duration to.
        /// </summary>
        public const double MinAutoDisplayDuration = 1e-6;
        public const double MaxAutoDisplayDuration = 5;

        // state
        private double _displayDuration = 0.01;
        private bool _showValues = true;
        /// <summary>
        /// Sample times shared by every track and by each TimeGraph. Sample or StartIteration
        /// creates it on first need, and AddTrack clears it.
        /// </summary>
        private TrackValues _times;

        // UI
        private float _valueHeight = 0;
        private float _textHeight = 0;

        public uint NumSamples { set { _numSamples = value; OnPropertyChanged(nameof(NumSamples)); } }

        /// <summary>
        /// The current time in the simulation in seconds
        /// </summary>
        public double Time { get; private set; }

        /// <summary>
        /// True for scope display, false for multiple scopes shown individually
        /// </summary>
        public bool Stacked { set { SetFlag(DumpFlags.Stacked, value); OnPropertyChanged(nameof(Stacked)); } }

        /// <summary>
        /// When set, SetSelectedElementTracks replaces the auto-added tracks with a voltage track
        /// of each newly selected element.
        /// </summary>
        public bool AutoAddSelected { set { SetFlag(DumpFlags.AutoAddSelected, value); OnPropertyChanged(nameof(AutoAddSelected)); } }

        void SetFlag(DumpFlags flag, bool value)
        {
            // Sets or clears one bit and leaves the others; Dump writes the whole set out as an
            // integer.
            dumpFlags = value ? dumpFlags | flag : dumpFlags & ~flag;
        }

        /// <summary>
        /// The amount each waveform is tallened when stacked relative to the height of a scope display
        /// </summary>
        public double StackedAmount { set { _stackedAmount = value; OnPropertyChanged(nameof(StackedAmount)); } }

        public bool ShowValues { set { _showValues = value; OnPropertyChanged(nameof(ShowValues)); } }

        /// <summary>
        /// While true, Sample widens _displayDuration to suit the tracks; setting DisplayDuration
        /// turns it off.
        /// </summary>
        bool _autoDecideDuration = true;
        double _autoDisplayDuration = 1e-5;

        bool _autoDecidedDuration;
        long _autoDecidedDurationMillis;

        public bool AutoDecideDuration
        {
            set { _autoDecideDuration = value; OnPropertyChanged(nameof(AutoDecideDuration)); }
        }

        /// <summary>
        /// If not auto-deciding duration, this is the duration of the display.
        /// </summary>
        public double DisplayDuration
        {
            // A duration set by hand, including one from a pinch through ScaleTime, stops Sample
            // from changing it afterwards.
            set { _displayDuration = value; _autoDecideDuration = false; OnPropertyChanged(nameof(DisplayDuration)); }
        }

        /// <summary>
        /// When false, Draw sets every trace's value axis from _manualValueMin to _manualValueMax
        /// instead of the track's own minimum and maximum.
        /// </summary>
        bool _autoDecideValueRange = true;
        double _manualValueMin;
        double _manualValueMax = 100;

        double AutoValueMin;
        double AutoValueMax;

        public bool AutoDecideValueRange
        {
            set { _autoDecideValueRange = value; OnPropertyChanged(nameof(AutoDecideValueRange)); }
        }

        public double ManualValueMin { set { _manualValueMin = value; OnPropertyChanged(nameof(ManualValueMin)); } }
        public double ManualValueMax { set { _manualValueMax = value; OnPropertyChanged(nameof(ManualValueMax)); } }

        public bool Paused { set { _paused = value; OnPropertyChanged(nameof(Paused)); } }

        /// <summary>
        /// The scope starts paused. Pinch zooming in TouchesEnded and the period comparison in Draw
        /// both act only while paused.
        /// </summary>
        bool _paused = true;

        ScopeCursor _cursor;

        public bool HasCursor { get => _cursor != null; }

        public static uint InitialNumSamples = 512;

        /// <summary>
        /// Builds the record and frequency buttons with their click handlers, the value font and
        /// the default stacking. Circuit stays null here, so Sample does nothing until a circuit is
        /// given.
        /// </summary>
        public Scope()
        {
            recordButton = new Button() {
                Text = Strings.Get("scrbuttonrecord"),
                BackgroundColor = CrossGraphics.Color.White,
                BorderWidth = 0
            };
            recordButton.Clicked += HandleRecordButton;

            frequencyButton = new Button() {
                Text = Strings.Get("scrbuttonfreq"),
                BackgroundColor = CrossGraphics.Color.White,
                BorderWidth = 0
            };
            frequencyButton.Clicked += HandleFrequencyButton;
            _valueFont = Font.SystemFont(14);
            _stackedAmount = 0.5;
            _numSamples = InitialNumSamples;
        }

        /// <summary>
        /// A scope measuring the circuit; null leaves it detached until one is given.
        /// </summary>
        public Scope(CirSim circuit) : this()
        {
            Circuit = circuit;
        }

        /// <summary>
        /// Starts the record again from now.
        /// </summary>
        void HandleRecordButton(object sender, EventArgs e)
        {
            // Only the record length is reset. The sample count and times carry on, so the next
            // Sample starts the record again from its own sample with a span of zero.
            _numRecords = 0;
            _recordTime = 0;
            SetNeedsDisplay();
        }

        /// <summary>
        /// Switches between the traces and their spectra.
        /// </summary>
        void HandleFrequencyButton(object sender, EventArgs e)
        {
            showFrequency = !showFrequency;
            SetNeedsDisplay();
        }

        Button recordButton;

        /// <summary>
        /// Localised labels, looked up once for each scope.
        /// </summary>
        readonly string recordingLocal = Strings.Get("scrrecording");
        readonly string frequenciesLocal = Strings.Get("scrfrequencies");
        readonly string triggerLocal = Strings.Get("scrtrigger");
        readonly string pausedLocal = Strings.Get("scrpaused");
        readonly string valLocal = Strings.Get("scrval");
        readonly string ppLocal = Strings.Get("scrpp");
        readonly string freqLocal = Strings.Get("scrfreq");
        readonly string maxFreqLocal = Strings.Get("scrmaxfreq");
        readonly string maxLocal = Strings.Get("scrmax");
        readonly string minLocal = Strings.Get("scrmin");
        readonly string avgLocal = Strings.Get("scravg");
        readonly string rmsLocal = Strings.Get("scrrms");
        readonly string periodLocal = Strings.Get("scrperiod");
        readonly string highLocal = Strings.Get("scrhigh");
        readonly string dutyLocal = Strings.Get("scrduty");

        readonly string addTracksLocal = Strings.Get("scraddtracks");
        readonly string noTracksLocal = Strings.Get("scrnotracks");

        Button frequencyButton;

        bool _cursorMoved;
        double _triggerTimeOffset = 0.0;

        bool showFrequency;

        // flags
        [Flags] private enum DumpFlags
        {
            None = 0,

            Stacked = 1,
            AutoAddSelected = 2
        }

        DumpFlags dumpFlags;

        double _stackedAmount;

        /// <summary>
        /// Gets the name of the Scope that can be used in CSV and dump files.
        /// </summary>
        public string Name { get; set; } = "Scope";

        public void BeginEdit(string name)
        {

        }

        public void EndEdit()
        {
            if (Circuit == null) return;
            Circuit.UpdateCircuit();
        }

        const float PrefMinHeight = 240.0f;
        const float PrefMaxHeight = PrefMinHeight * 2;

        /// <summary>
        /// Each track is 240 pixels high, but when stacked every track after the first adds only
        /// _stackedAmount of that. Three stacked tracks at 0.5 give 240 + 2·240·0.5 = 480, and
        /// three unstacked give 720. With no tracks, unstacked gives 0 and stacked gives 240 − 120
        /// = 120.
        /// </summary>
        public float PreferredHeight
        {
            get
            {
                const float height = PrefMinHeight;

                if ((dumpFlags & DumpFlags.Stacked) != 0)
                    return (float)(height + ((NumTracks - 1) * height * _stackedAmount));

                return height * NumTracks;
            }
        }

        public IEnumerable<EditInfo> EditValues
        {
            get {
                yield return new EditInfo(string.Empty) { };
                yield return new EditInfo(string.Empty) { Button = "Clear Graph" };
            }
        }

        /// <summary>
        /// Restarts the measurement when the edit titled "Clear Graph" comes back; any other title
        /// does nothing.
        /// </summary>
        public void SetEditValue(EditInfo ei)
        {
            switch (ei.Title)
            {
                case "Clear Graph":
                    StartIteration(Circuit);
                    break;
            }
        }

        /// <summary>
        /// Every property setter comes through here, so every change of a setting also redraws.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            SetNeedsDisplay();
        }

        readonly object _graphEntity;
        readonly object _uiEntity;
        readonly object _valuesEntity;
        readonly object _timeEntity;
        readonly object _cursorEntity;

        const float MinTrackHeight = 22.0f;

        Font _valueFont;

        /// <summary>
        /// Number of the latest samples that form the record, up to TrackValues.Capacity.
        /// _recordTime is the time those samples span.
        /// </summary>
        uint _numRecords;
        double _recordTime;

        /// <summary>
        /// _triggered latches on the first track whose trigger fires in Sample, along with the
        /// sample index at which it fired. MakeTimeGraph then centres the view on that sample.
        /// </summary>
        bool _triggerPending;
        bool _triggered;
        ScopeTrack _triggeredTrack;
        uint _triggeredTimeIndex;

        /// <summary>
        /// AddTrack refuses a track beyond this count and returns null.
        /// </summary>
        public const int MaxTracks = 16;
        /// <summary>
        /// A shared empty array, so _tracks is never null.
        /// </summary>
        static readonly ScopeTrack[] noTracks = new ScopeTrack[0];
        ScopeTrack[] _tracks = noTracks;

        /// <summary>
        /// Marks the circuit for analysis and clears its selection after the tracks change.
        /// </summary>
        static void EndCircuitEdit(CirSim c)
        {
            c.SetNeedsAnalysis();
            c.ClearSelection();
        }

        static int _nextColor;

        ScopeCursorBox _touchingBox;
        bool _triggerDragged;

        bool _panning;
        PointF _panStartPt;
        double _panStartOffset;

        /// <summary>
        /// Touches still down, keyed by touch id. The pinch and pan code in TouchesEnded compares
        /// against the positions stored here.
        /// </summary>
        Dictionary<nint, CanvasTouch> _activeTouches = new Dictionary<nint, CanvasTouch>();

        double displayMaxFrequency;
        TimeGraph _lastTimeGraph;

        CircuitElm _lastSelElm;

        /// <summary>
        /// How far before now the right edge of the view sits, in seconds. Two-finger panning sets
        /// it, and it never goes below zero.
        /// </summary>
        double _timeOffset;

        readonly Stopwatch wallTime = new Stopwatch();

        public override void TouchesBegan(CanvasTouch[] touches, CanvasKeys keys)
        {
            foreach (var t in touches) {
                // Ended and stationary touches are not stored; any other touch replaces an earlier
                // entry with the same id.
                if (t.Type != CanvasTouchType.Ended && t.Type != CanvasTouchType.Stationary)
                    _activeTouches[t.Id] = t;
            }
            if (!wallTime.IsRunning)
                wallTime.Start();

            // One finger reads the values under it; two pan the time.
            if (_activeTouches.Count == 1 && _lastTimeGraph != null)
                PlaceCursor(touches[0].Point.X);
            else if (_activeTouches.Count == 2) {
                // Panning measures from the first touch's position and the offset at this moment.
                // The cursor is dropped so it does not follow the pan.
                _panning = true;
                _panStartPt = touches[0].Point;
                _panStartOffset = _timeOffset;
                _cursor = null;
            }
        }

        public override void TouchesMoved(CanvasTouch[] touches)
        {
            // Only a cursor placed by a single touch follows the finger. Two-finger moves change
            // nothing until the touches end.
            if (_cursor != null && _activeTouches.Count == 1) {
                PlaceCursor(touches[0].Point.X);
                _cursorMoved = true;
            }
        }

        /// <summary>
        /// The cursor on the sample nearest the time at x, with a box for every track.
        /// </summary>
        void PlaceCursor(float x)
        {
            if (_cursor == null)
                _cursor = new ScopeCursor();
            // The mask sets one bit per track, so the cursor draws a box for each: with 3 tracks
            // it is (1<<3)−1 = 7. From 32 tracks up, a 32-bit shift would wrap around, so every
            // bit is set instead.
            _cursor.Update(_tracks, _lastTimeGraph.IndexAt(x), _tracks.Length >= 32 ? uint.MaxValue : (1u << _tracks.Length) - 1);
            SetNeedsDisplay();
        }

        /// <summary>
        /// Divides the duration last drawn by the pinch ratio and clamps the result: 0.01 s scaled
        /// by 2 becomes 0.005 s, and a result above 5 s stops at 5 s. Going through DisplayDuration
        /// turns off the automatic duration and redraws.
        /// </summary>
        void ScaleTime(double scale)
        {
            if (_lastTimeGraph == null)
                return;
            var newDur = _lastTimeGraph.DisplayDuration / scale;
            newDur = Math.Min(MaxAutoDisplayDuration, Math.Max(MinAutoDisplayDuration, newDur));
            DisplayDuration = newDur;
        }

        public override void TouchesEnded(CanvasTouch[] touches)
        {
            var needsRedraw = false;
            // Snapshot of the touches down before this batch is removed. The pinch test and the
            // end-of-gesture check below both see the count as it was at the start.
            var t0 = _activeTouches.Values.ToArray();
            foreach (var t in touches) {

                if (_paused && t0.Length == 2) {

                    var t1 = new PointF(
                        t0[0].Point.X - t0[1].Point.X,
                        t0[0].Point.Y - t0[1].Point.Y);
                    // d0 is the distance between the two fingers, and d is how far the ending
                    // finger moved from its stored position. Their ratio is the time scale.
                    var d0 = Math.Sqrt((double)(t1.X * t1.X + t1.Y * t1.Y));

                    var t2 = new PointF(
                        t.Point.X - _activeTouches[t.Id].Point.X,
                        t.Point.Y - _activeTouches[t.Id].Point.Y);
                    var d = Math.Sqrt((double)(t2.X * t2.X + t2.Y * t2.Y));

                    // The absolute angle of the line between the fingers, from 0 to π. A nearly
                    // horizontal pair, within 10 degrees of 0 or π, is not taken as a pinch.
                    var a = Math.Abs(Math.Atan2(t1.Y, t1.X));

                    const double tolerance = (Math.PI / 180.0) * 10.0;

                    if (a > tolerance && a < Math.PI - tolerance) {
                        var s2 = d / d0;

                        ScaleTime(s2);

                        needsRedraw = true;
                    }
                }

                // Converts the ending finger's horizontal travel into seconds. At 10000 px/s, a
                // finger that moved 200 px to the right adds 0.02 s to the offset that panning
                // started from.
                if (_panning) {
                    var pixelsPerSecond = _lastTimeGraph.PixelsPerSec;
                    double screenDt = (t.Point.X - _panStartPt.X) / pixelsPerSecond;
                    var tm = _panStartOffset + screenDt;
                    if (tm < 0)
                        tm = 0;
                    _timeOffset = tm;
                }

                _activeTouches.Remove(t.Id);

                // A cursor dragged by one finger needs a final redraw at its last position.
                if (_cursorMoved && _cursor != null) {
                    _cursorMoved = false;
                    needsRedraw = true;
                }

                if (_triggerDragged && _cursor != null) {
                    _triggerDragged = false;
                }
            }

            // When at most one touch was down at the start of the batch, lifting it ends every
            // gesture. Panning stops, the touch map is emptied and the cursor is removed, so the
            // cursor shows only while a finger is on the scope.
            if (t0.Length <= 1) {
                _panning = false;
                _activeTouches.Clear();

                _cursor = null;
                needsRedraw = true;
            }

            if (needsRedraw)
                SetNeedsDisplay();
        }

        /// <summary>
        /// Unlike TouchesEnded, this keeps the cursor and time offset as they are and does not
        /// redraw.
        /// </summary>
        public override void TouchesCancelled(CanvasTouch[] touches)
        {
            foreach (var t in touches) {
                _activeTouches.Remove(t.Id);
                if (_activeTouches.Count <= 1)
                    _panning = false;
            }
        }

        public RectangleF GraphArea { get; private set; }

        /// <summary>
        /// Index in _times of the latest sample, which Sample sets.
        /// </summary>
        uint NowTimeIndex { get; set; }

        /// <summary>
        /// Samples taken since the scope last started.
        /// </summary>
        uint _sampleCount;

        /// <summary>
        /// Draws the scope into its whole bounds with the UI, axes and cursor, stacked according to
        /// the Stacked flag.
        /// </summary>
        public override void Draw(IGraphics g)
        {
            var r = new RectangleF(0, 0, (float)Bounds.Width, (float)Bounds.Height);
            Draw(g, _tracks, r, (dumpFlags & DumpFlags.Stacked) != 0, true, true, true);
        }

        /// <summary>
        /// Rebuilds the time graph on each call and keeps it in _lastTimeGraph, which the touch
        /// handlers use to map x to a sample. With no samples the graph is null, so no axes or
        /// traces are drawn, but the values panel and table still are.
        /// </summary>
        public void Draw(IGraphics graphics, ScopeTrack[] tracks, RectangleF wholeFrame, bool stacked, bool drawUI, bool drawAxes, bool drawCursor)
        {
            _lastTimeGraph = MakeTimeGraph(wholeFrame);

            var trackFrame = wholeFrame;

            graphics.DrawAndFillRectangle(Color.MidnightBlue, Color.MidnightBlue, wholeFrame);

            if (_lastTimeGraph != null) {
                if (drawAxes)
                    _lastTimeGraph.Draw(graphics, wholeFrame.Top, showFrequency);
                for (var i = 0; i != tracks.Length; i++) {
                    var track = tracks[i];
                    var tf = TrackFrame(wholeFrame, i, tracks.Length, stacked);
                    // Each track is given this frame's time graph before it draws, so its trace
                    // uses the same samples and scale as the axes.
                    track.TimeGraph = _lastTimeGraph;
                    // The spectrum's graph runs in decibels; the trace's over its values, as
                    // measured or as set.
                    if (showFrequency)
                        track.ValueGraph.Setup(-100, 0, tf);
                    else if (_autoDecideValueRange)
                        track.ValueGraph.Setup(track.MinValue, track.MaxValue, tf);
                    else
                        track.ValueGraph.Setup(_manualValueMin, _manualValueMax, tf);
                    if (drawAxes)
                        track.ValueGraph.Draw(graphics, _lastTimeGraph);
                    track.DrawTrack(graphics, 1.5f, track.Active, showFrequency);
                }
            }

            // While running, every track is marked ambiguous. While paused, each track compares
            // its periods with the track before it in order, and when SetPeriods returns true both
            // are marked.
            if (drawCursor) {

                if (!_paused) {
                    foreach (var track in tracks)
                        track.AmbiguousTracks = true;
                } else {
                    foreach (var track in tracks)
                        track.AmbiguousTracks = false;

                    ScopeTrack slowTrack = null;
                    foreach (var track in tracks) {
                        if (slowTrack != null) {
                            if (track.SetPeriods(slowTrack)) {
                                slowTrack.AmbiguousTracks = true;
                                track.AmbiguousTracks = true;
                            }
                        }
                        slowTrack = track;
                    }
                }

                if (_cursor != null)
                    _cursor.Draw(graphics, trackFrame, _lastTimeGraph, _paused);
            }

            if (tracks.Length > 0)
                DrawValues(graphics, tracks, wholeFrame);

            // The table sits at the bottom of the frame with a heading row and then one row per
            // track, in fixed 72-pixel columns. With 3 tracks and 30-pixel rows it starts 120
            // pixels above the bottom.
            if (drawUI && _showValues && tracks.Length > 0) {
                var numberWidth = 72f;
                var row = RowHeight(graphics);
                var table = new RectangleF(wholeFrame.X, wholeFrame.Bottom - row * (tracks.Length + 1), wholeFrame.Width, row);
                DrawValuesHeadings(graphics, table, numberWidth);
                foreach (var track in tracks) {
                    table.Y += row;
                    DrawValuesForTrack(graphics, table, numberWidth, track);
                }
            }
        }

        /// <summary>
        /// As tall as the colour button or the text, whichever is taller, plus 4 pixels of gap.
        /// </summary>
        float RowHeight(IGraphics g) => Math.Max(ColorFromColor.SmartButtonWidth, g.MeasureString("M", _valueFont).Height) + 4;

        /// <summary>
        /// A panel at the top left with one 48-pixel block per shown track, giving its units and
        /// current value. Its width fits the widest value string among all the tracks.
        /// </summary>
        private void DrawValues(IGraphics g, ScopeTrack[] tracks, RectangleF frame)
        {
            var numberWidth = 0.0f;
            foreach (var t in tracks)
                numberWidth = Math.Max(numberWidth, g.MeasureString(t.ValueString(tracks), _valueFont).Width);

            float w = numberWidth + ColorFromColor.SmartButtonWidth + 6;
            const float h = 48;
            frame.Y += 4;

            var backColor = new Color(0x20, 0x20, 0x20);
            const float extraEnd = 24;
            // The backing rectangle runs the full frame height plus 8 and is 24 pixels wider than
            // the blocks. A second, 48-pixel-high rectangle is then laid 4 pixels up and left
            // under the first block.
            var fillRect = new RectangleF(frame.X, frame.Y, (w + extraEnd), (frame.Height) + 8);

            g.DrawAndFillRoundedRectangle(backColor, backColor, fillRect, 8);

            fillRect.X -= 4;
            fillRect.Y -= 4;

            fillRect.Height = h;

            g.DrawAndFillRoundedRectangle(backColor, backColor, fillRect, 8);

            foreach (var track in tracks) {
                // Hidden tracks take no block, so the blocks after them move up.
                if (!track.ShowValues)
                    continue;

                var str = track._unitsString;
                if (track.Trigger) {
                    ColorFromColor.DrawSmartButton(g, frame.X + w - ColorFromColor.SmartButtonWidth, frame.Y, track._color);
                    str += " " + triggerLocal;
                } else
                    ColorFromColor.DrawSmartButton(g, frame.X + w - ColorFromColor.SmartButtonWidth, frame.Y, track._color);

                var fm = g.MeasureString(str, _valueFont);
                g.DrawAndFillTextLine(str, frame.X + 8, frame.Y + 16 - fm.Ascent, float.MaxValue, _valueFont, Color.White, Color.Clear);

                fm = g.MeasureString(track.ValueString(tracks), _valueFont);
                // Values are right-aligned so they end at the same x whatever their width.
                g.DrawAndFillTextLine(track.ValueString(tracks), frame.X + ColorFromColor.SmartButtonWidth + numberWidth - fm.Width, frame.Y + 44 - fm.Ascent, float.MaxValue, _valueFont, Color.White, Color.Clear);

                // Each block takes 48 pixels plus a 4-pixel gap.
                frame.Y += h + 4;
            }
        }

        public int ValueFontSize { set { _valueFont = Font.SystemFont(value); SetNeedsDisplay(); } }

        /// <summary>
        /// The titles of the columns of the values table.
        /// </summary>
        string[] Headings => new[] { valLocal, ppLocal, freqLocal, maxLocal, minLocal, avgLocal, rmsLocal, periodLocal, highLocal, dutyLocal };

        /// <summary>
        /// The headings run in the same order as the cells in DrawValuesForTrack. They start after
        /// the colour button and are spaced numberWidth + 8 apart.
        /// </summary>
        private void DrawValuesHeadings(IGraphics g, RectangleF frame, float numberWidth)
        {
            var x = frame.X + ColorFromColor.SmartButtonWidth + 8;
            foreach (var h in Headings) {
                g.DrawAndFillTextLine(h, x, frame.Y, numberWidth, _valueFont, Color.White, Color.Clear);
                x += numberWidth + 8;
            }
        }

        /// <summary>
        /// One row of the table: the track's colour, then its value, peak to peak, frequency,
        /// range, average, RMS, period, high time and duty cycle.
        /// </summary>
        private void DrawValuesForTrack(IGraphics g, RectangleF frame, float numberWidth, ScopeTrack track)
        {
            ColorFromColor.DrawSmartButton(g, frame.X, frame.Y, track._color);
            var u = track._unitsString;
            // The period cell is 1 / Frequency, so a 50 Hz track shows 0.02 s before getUnitText
            // formats it. The duty cycle is multiplied by 100 to show as a percentage.
            var cells = new[] {
                CircuitElm.getUnitText(track.Value, u), CircuitElm.getUnitText(track.MaxValue - track.MinValue, u),
                CircuitElm.getUnitText(track.Frequency, "Hz"), CircuitElm.getUnitText(track.MaxValue, u), CircuitElm.getUnitText(track.MinValue, u),
                CircuitElm.getUnitText(track.Average, u), CircuitElm.getUnitText(track.Rms, u), CircuitElm.getUnitText(1 / track.Frequency, "s"),
                CircuitElm.getUnitText(track.HighTime, "s"), CircuitElm.getUnitText(track.DutyCycle * 100, "%"),
            };
            var x = frame.X + ColorFromColor.SmartButtonWidth + 8;
            foreach (var c in cells) {
                g.DrawAndFillTextLine(c, x, frame.Y, numberWidth, _valueFont, Color.White, Color.Clear);
                x += numberWidth + 8;
            }
        }

        /// <summary>
        /// Indicates that the scope should start measuring from the current time.
        /// </summary>
        public void StartIteration(CirSim circuit)
        {
            _lastSelElm = null;
            // Clearing _lastSelElm first makes SetSelectedElementTracks act on the current mouse
            // element even if it was selected before. That re-adds the auto-added track when the
            // flag is set.
            SetSelectedElementTracks(Circuit.mouseElm);

            for (var i = 0; i != _tracks.Length; i++)
                _tracks[i].ResetGraph();

            _numRecords = 0u;
            _recordTime = 0D;
            _triggerTimeOffset = 0.0;
            _sampleCount = 0;

            _timeOffset = 0;

            _triggerPending = false;
            _triggered = false;
            if (_tracks.Length > 0)
                _tracks[0].Triggered = false;

            // The times are created here if Sample has not yet done so, and given to the first
            // track. Otherwise the existing object is rewound in place.
            if (_times == null) {
                _times = new TrackValues();
                if (_tracks.Length > 0)
                    _tracks[0].SetTimeValues(this._times);
            } else
                _times.Clear();

            // An automatic duration restarts at 10 µs, and Sample grows it from there.
            if (_autoDecideDuration) {
                _displayDuration = 1e-5;
            }
            _numRecords = 0u;
            _recordTime = 0D;
            _triggerTimeOffset = 0.0;

            if (_triggered) {
                for (var i = 0; i != _tracks.Length; i++) {
                    if (_tracks[i].Trigger) {
                        _tracks[0].Triggered = true;
                        break;
                    }
                }
            } else if (_tracks.Length > 0)
                _tracks[0].Triggered = false;
        }

        public void WriteCsv(TextWriter output, string fieldDelimeter)
        {
            // Each row holds one time plus one value per track. Only the first _numRecords samples
            // are written.
            // The record is the last _numRecords samples.
            var first = _sampleCount - _numRecords;
            for (var i = 0; i != _numRecords; i++) {
                // TimeString is given the sample time in nanoseconds.
                output.Write(CirSim.TimeString((uint)(_times[first + (uint)i] * 1e9)));
                for (var j = 0; j != _tracks.Length; j++) {
                    output.Write(fieldDelimeter);
                    output.Write(_tracks[j].Values[first + (uint)i]);
                }
                output.WriteLine();
            }
        }

        public int NumTracks { get { return _tracks.Length; } }

        public void RemoveElement(CircuitElm elm)
        {
            for (var i = 0; i != _tracks.Length; i++) {
                if (_tracks[i].Element != elm)
                    continue;

                RemoveTrack(_tracks[i]);
                // RemoveTrack replaces _tracks with a shorter array. Stepping i back re-examines
                // the track that has moved into this slot.
                i--;
            }
        }

        /// <summary>
        /// Tracks that are null or not in the scope are ignored. Otherwise the others are copied in
        /// order into an array one shorter, and the removed track is detached from its element. The
        /// circuit is marked for analysis, and the cursor is dropped because its boxes no longer
        /// match the tracks.
        /// </summary>
        public void RemoveTrack(ScopeTrack track)
        {
            if (track == null || Array.IndexOf(_tracks, track) < 0)
                return;
            var newTracks = new ScopeTrack[_tracks.Length - 1];
            var i = 0;
            for (var j = 0; j != _tracks.Length; j++) {
                if (_tracks[j] == track) {
                    track.ClearElement();
                    continue;
                }
                newTracks[i++] = _tracks[j];
            }
            _tracks = newTracks;

            if (Circuit != null)
                EndCircuitEdit(Circuit);
            _cursor = null;
            SetNeedsDisplay();
        }

        void CleanoutDeletedElementTracks()
        {
            var i = _tracks.Length;
            while (--i >= 0) {
                // Walking from the end keeps the lower indices valid as RemoveTrack shrinks the
                // array. Tracks without an element are kept.
                if (_tracks[i].Element != null && !Circuit.Elements.Contains(_tracks[i].Element))
                    RemoveTrack(_tracks[i]);
            }
        }

        public void ToggleActive(ScopeTrack track)
        {
            track.Active = !track.Active;
        }

        public void CleanoutAutoAddedTracks()
        {
            var i = _tracks.Length;
            while (--i >= 0) {
                if (_tracks[i].AutoAdded)
                    RemoveTrack(_tracks[i]);
            }
        }

        public CirSim Circuit { get; private set; }

        /// <summary>
        /// Vertical scale of the plots; NaN until chosen.
        /// </summary>
        public float scale = float.NaN;

        /// <summary>
        /// Scales the plots so the largest value shown fills the height.
        /// </summary>
        public void autoScale()
        {
            // Takes the largest magnitude among all track ranges. Ranges of −3..2 and 0..5 give 5,
            // so the scale is 0.2. With no tracks, or all ranges at zero, the scale is 1.
            double max = 0;
            foreach (var t in _tracks)
                max = Math.Max(max, Math.Max(Math.Abs(t.MaxValue), Math.Abs(t.MinValue)));
            scale = max > 0 ? (float)(1 / max) : 1f;
        }

        /// <summary>
        /// The first sample to show when the trigger of track j sits at sample center and the view
        /// spans span samples of the total.
        /// </summary>
        public uint getHBeginFromTriggerPos(int j, uint center, uint span, uint total) => center > span / 2 ? center - span / 2 : 0;

        /// <summary>
        /// The tracks the scope plots.
        /// </summary>
        public IEnumerable<ScopeTrack> Plots => _tracks;

        /// <summary>
        /// Raised when the highlighted track changes.
        /// </summary>
        public event Action HighlightChanged;

        /// <summary>
        /// Ties the scope to the circuit it measures, or frees it with null.
        /// </summary>
        public void FinalSetSimulation(CirSim circuit)
        {
            Circuit = circuit;
        }

        public void ReadDump(StringTokenizer st, List<CircuitElm> elms)
        {
            // UpdateFromDump replaces _tracks only when the dump holds at least one track.
            // Emptying them first makes a dump with none leave the scope empty.
            _tracks = noTracks;
            UpdateFromDump(st, elms);
        }

        /// <summary>
        /// Reads what Dump wrote: the settings, then a track for each graph.
        /// </summary>
        public void UpdateFromDump(StringTokenizer st, List<CircuitElm> elms)
        {
            // Tokens arrive in Dump's order: the flags, the duration, the track count and then one
            // comma-joined token per track. A loaded duration is kept fixed, so the automatic
            // duration is turned off.
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            dumpFlags = (DumpFlags)st.nextInt();
            _displayDuration = st.nextDouble();
            _autoDecideDuration = false;
            int n = st.nextInt();
            var tracks = new List<ScopeTrack>();
            for (int i = 0; i != n; i++) {
                var fields = ScopeTrack.SplitDump(st.nextToken());
                var track = new ScopeTrack(this, Expression.Parse(fields[0], inv, elms), ScopeTrackRetentionPolicy.Retain);
                tracks.Add(track);
                // _tracks is rebuilt after each addition, so each track is already in the scope
                // while it reads its fields.
                _tracks = tracks.ToArray();
                track.ReadDump(string.Join(",", fields), inv);
                // Fields 11 and 12 hold the units and the flag bits. A flags value of 5 gives a
                // shown, active track without a trigger.
                track._unitsString = fields[11];
                var flags = int.Parse(fields[12], inv);
                track.ShowValues = (flags & 1) != 0;
                track.Trigger = (flags & 2) != 0;
                track.Active = (flags & 4) != 0;
            }
            SetNeedsDisplay();
        }

        /// <summary>
        /// Acts only when the selection changes. A null selection is remembered but adds nothing,
        /// and any auto-added track stays.
        /// </summary>
        public void SetSelectedElementTracks(CircuitElm selElm)
        {
            if (_lastSelElm == selElm)
                return;
            _lastSelElm = selElm;

            if (selElm == null)
                return;

            // A scope that follows the selection shows the voltage of the element selected last.
            if ((dumpFlags & DumpFlags.AutoAddSelected) != 0) {
                CleanoutAutoAddedTracks();
                // Value index 0 is the element's voltage.
                AddTrack(selElm, 0).AutoAdded = true;
            }

            SetNeedsDisplay();
        }

        /// <summary>
        /// The units of an element's values by their index: volts, amperes, watts.
        /// </summary>
        static readonly string[] ValueUnits = { "V", "A", "W" };

        /// <summary>
        /// Adds a track for one of an element's values (0 its voltage, 1 its current, 2 its power).
        /// </summary>
        public ScopeTrack AddTrack(CircuitElm elm, int valueIndex)
        {
            // valueIndex must be 0, 1 or 2 to index ValueUnits.
            var track = AddTrack(new ElementValueExpression(elm, valueIndex));
            track._unitsString = ValueUnits[valueIndex];
            return track;
        }

        /// <summary>
        /// Adds a track for the value of an expression; the samples start again so that all
        /// tracks share their times.
        /// </summary>
        public ScopeTrack AddTrack(Expression expression)
        {
            // At MaxTracks this returns null and changes nothing.
            if (_tracks.Length >= MaxTracks)
                return null;
            var track = new ScopeTrack(this, expression, ScopeTrackRetentionPolicy.Retain);
            _tracks = _tracks.Concat(new[] { track }).ToArray();
            // Every track's graph, the shared times and the record all restart, so the new track's
            // samples line up with the others from index 0. The trigger latch is released too.
            foreach (var t in _tracks)
                t.ResetGraph();
            _times?.Clear();
            _sampleCount = _numRecords = 0;
            _recordTime = 0;
            _triggered = false;
            OnPropertyChanged(nameof(Plots));
            return track;
        }

        /// <summary>
        /// Takes one time step's sample of every track; the simulation calls it after each step.
        /// </summary>
        public void Sample()
        {
            // A scope with no circuit takes no samples.
            if (Circuit == null)
                return;
            if (_times == null)
                _times = new TrackValues();
            Time = Circuit.SimTime;
            _times.Add(Time);
            // NowTimeIndex is the index just written, one below the new count.
            NowTimeIndex = _sampleCount++;
            // The record stops growing at the ring's capacity, because older samples are then
            // overwritten.
            if (_numRecords < TrackValues.Capacity)
                _numRecords++;
            // The span from the oldest recorded sample to now. With samples at 0, 1 and 2 µs all
            // recorded, it is 2 µs.
            _recordTime = Time - _times[_sampleCount - _numRecords];
            foreach (var track in _tracks) {
                track.Sample(Time);
                if (track.Trigger && track.Triggered && !_triggered) {
                    _triggered = true;
                    _triggeredTrack = track;
                    _triggeredTimeIndex = NowTimeIndex;
                }
            }
            // An auto-decided duration grows to show a few of the fastest track's periods.
            if (_autoDecideDuration) {
                // f is the highest positive frequency among the tracks, or NaN when none has one.
                // Four of its periods are wanted, so a 1 kHz track asks for 4 ms; without a
                // frequency the whole record's span is wanted. The duration never shrinks except
                // to stay within 1 µs to 5 s.
                var f = _tracks.Select(t => t.Frequency).Where(x => x > 0).DefaultIfEmpty(double.NaN).Max();
                var want = double.IsNaN(f) ? _recordTime : 4 / f;
                _displayDuration = Math.Min(MaxAutoDisplayDuration, Math.Max(MinAutoDisplayDuration, Math.Max(want, _displayDuration)));
            }
        }

        /// <summary>
        /// The graph of times for a frame: the display duration ending at the trigger, when a
        /// track triggered, or at the pan offset before now.
        /// </summary>
        TimeGraph MakeTimeGraph(RectangleF frame)
        {
            // Returns no graph before the first sample, and Draw then skips the axes and traces.
            if (_times == null || _sampleCount == 0)
                return null;
            var offset = _timeOffset;
            if (_triggered)
                offset = Math.Max(0, Time - _times[_triggeredTimeIndex] - _displayDuration / 2);
            // dt is the latest step between samples. It falls back to the circuit's time step for
            // a single sample, or 1 without a circuit. Half the sample rate is the highest
            // frequency the samples can hold: steps of 1 µs give 500 kHz.
            var dt = _sampleCount > 1 ? (Time - _times[_sampleCount - 2]) : Circuit?.SimTimeStep ?? 1;
            return new TimeGraph(NowTimeIndex, _times, _numRecords, _recordTime, _displayDuration, offset, frame.Left, frame.Right, 1 / (2 * dt));
        }

        /// <summary>
        /// The frame of one track: the tracks share the height, or stacked, overlap.
        /// </summary>
        RectangleF TrackFrame(RectangleF frame, int i, int n, bool stacked)
        {
            // Tracks start below the control panel. Unstacked, track i of n gets the i-th equal
            // band: in a 433-pixel frame with 2 tracks, track 1 starts at 233 and is 200 high.
            var top = frame.Top + TimeGraph.ControlPanelHeight;
            var h = frame.Bottom - top;
            if (stacked || n <= 1)
                return new RectangleF(frame.Left, top, frame.Width, h);
            return new RectangleF(frame.Left, top + h * i / n, frame.Width, h / n);
        }

        /// <summary>
        /// The scope as a line of its dump: "o", the flags, the display duration and the
        /// number of tracks, then each track's graph.
        /// </summary>
        public string Dump(List<CircuitElm> elms)
        {
            // Each track is written as 13 comma-joined fields: the expression, maximum, minimum,
            // their midpoint, the values' scale, fixed zeros, the expression with ".b", the units
            // and the flag bits. A missing expression is written as "0", and doubles use
            // round-trip invariant formatting.
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            var sb = new System.Text.StringBuilder("o " + (int)dumpFlags + " " + _displayDuration.ToString("R", inv) + " " + _tracks.Length);
            foreach (var t in _tracks) {
                var expr = t.Expression?.Dump(inv, elms) ?? "0";
                sb.Append(' ').Append(string.Join(",", expr, t.MaxValue.ToString("R", inv), t.MinValue.ToString("R", inv), ((t.MaxValue + t.MinValue) / 2).ToString("R", inv),
                    t.Values.VScale.ToString("R", inv), "0", "0", expr + ".b", "0", "0", "0", t._unitsString, (t.ShowValues ? 1 : 0) | (t.Trigger ? 2 : 0) | (t.Active ? 4 : 0)));
            }
            return sb.ToString();
        }
    }
}
