using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Linq;
using CrossGraphics;

namespace Circuit {

/// <summary>
/// One trace on a scope, holding its expression, value and time graphs, its trigger, and the
/// statistics measured under the cursor.
/// </summary>
public class ScopeTrack
{
	// Data

	// value of track at this moment
	public TrackValues Values { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

	// expression for track
	private Expression _expression;

	public Expression Expression {
		get => _expression;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set { _expression = value; }
	}

	// graphs for this track
	public ValueGraph ValueGraph { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

	private TimeGraph _timeGraph;

	public TimeGraph TimeGraph {
		get => _timeGraph;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set { _timeGraph = value; }
	}

	// trigger for this track
	private double _freqTriggerValue;

	private double _lastFreqTriggerTime;

	private bool _belowFreqTrigger;

	private ScopeTrigger _userTrigger;

	public ScopeTrigger UserTrigger {
		[MethodImpl(MethodImplOptions.NoInlining)]
		set { _userTrigger = value; }
	}

	// values for this track at the mouse cursor
	private double _value;

	public double Value {
		get => _value;
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set => _value = value;
	}

	private double _minValue;

	public double MinValue {
		get => _minValue;
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set => _minValue = value;
	}

	private double _maxValue;

	public double MaxValue {
		get => _maxValue;
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set => _maxValue = value;
	}

	private uint _numSamples;

	private uint _numRecords;

	public double DutyCycle { [MethodImpl(MethodImplOptions.NoInlining)] get => _dutyCycle; }

	public double HighTime { [MethodImpl(MethodImplOptions.NoInlining)] get => _highTime; }

	private uint _lastMinMaxR;

	private double _rmsSum;

	private double _avgSum;

	private double _avg;

	/// <summary>
	/// Over the whole periods measured so far; before a period ends, over all the samples.
	/// </summary>
	public double Rms { [MethodImpl(MethodImplOptions.NoInlining)] get => !double.IsNaN(_rms) ? _rms : _sumTime > 0 ? Math.Sqrt(_rmsSum / _sumTime) : Math.Abs(_value); }

	public double Average { [MethodImpl(MethodImplOptions.NoInlining)] get => !double.IsNaN(_avg) ? _avg : _sumTime > 0 ? _avgSum / _sumTime : _value; }

	private double _rms;

	private double _dutyCycle;

	private double _highTime;

	private double timeMeasuredFrequency;

	private double fftMaxFrequency;

	/// <summary>
	/// Measured from the time between rising crossings; the strongest line of the spectrum when
	/// no period has been seen yet; NaN when neither is known.
	/// </summary>
	public double Frequency { [MethodImpl(MethodImplOptions.NoInlining)] get => !double.IsNaN(timeMeasuredFrequency) ? timeMeasuredFrequency : fftMaxFrequency; }

	internal CrossGraphics.Color _color;

	public CrossGraphics.Color Color {
		[MethodImpl(MethodImplOptions.NoInlining)]
		set { _color = value; }
	}

	private ScopeTrackRetentionPolicy _retentionPolicy;

	public ScopeTrackRetentionPolicy RetentionPolicy {
		[MethodImpl(MethodImplOptions.NoInlining)]
		set { _retentionPolicy = value; }
	}

	private bool _hidden;

	public bool Hidden {
		[MethodImpl(MethodImplOptions.NoInlining)]
		set { _hidden = value; }
	}

	private static CrossGraphics.Color[] _colors;

	private static int _nextColor;

	private int _thisColor;

	public static int NumScopeColors {
	    [MethodImpl(MethodImplOptions.NoInlining)]
	    get => _colors.Length;
	}

	// Code

	private Scope _scope;

	public Scope Scope {
		get => _scope;
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set => _scope = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ScopeTrack(Scope scope, Expression expr, ScopeTrackRetentionPolicy retpol)
	{
		Scope = scope;
		_expression = expr;
		Values = new TrackValues();
		ValueGraph = new ValueGraph(scope, Values);
		_timeGraph = new TimeGraph(scope, Values, retpol);
		_userTrigger = new ScopeTrigger();
		_numSamples = _numRecords = _lastMinMaxR = 0;
		// The sums and averages begin as NaN so that a value never computed cannot be mistaken for
		// a measured zero.
		_rmsSum = _avgSum = _avg = _rms = double.NaN;
		// NaN here means the frequency trigger is off; ToggleTrigger treats it as the on/off flag.
		_freqTriggerValue = double.NaN;
		_lastFreqTriggerTime = double.NaN;
		_belowFreqTrigger = false;
		_retentionPolicy = retpol;
		_hidden = false;
		_thisColor = _nextColor++ % NumScopeColors;
		_color = _colors[_thisColor];
		ResetGraph();
	}

	private ComplexData fftData;

	private float[] fftLastMags;

	private object fftSetup;

	private TrackValues frequencySamples;

	private double frequencyDt;

	private static readonly IComparer<ScopePeak> peaksComparer;

	private static readonly Font frequencyFont;

	private static readonly Font frequencyValueFont;

	/// <summary>
	/// The fields of a track's dump: split at its commas, less those inside parentheses, which
	/// part a function's arguments in the expression.
	/// </summary>
	internal static string[] SplitDump(string dump) => System.Text.RegularExpressions.Regex.Split(dump, @",(?![^(]*\))");

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ReadDump(string dump, CultureInfo cult)
	{
		// Read dump of track graph
		string[] mA = SplitDump(dump);
		// A dump needs at least 13 comma-separated fields; with fewer the fields below could not
		// all be read.
		if (mA.Length < 13)
			throw new FormatException("syntax");

		var i = 0;
		// Field order is fixed: expression, max, min, center, vertical scale, time center, time
		// span, source name, then three integers.
		Expression = Expression.Parse(mA[i++], cult, Scope.Circuit?.Elements.ToList() ?? new List<CircuitElm>());
		ValueGraph.MaxValue = DecodeHelpers.ParseDoubleLumped(mA[i++], cult);
		ValueGraph.MinValue = DecodeHelpers.ParseDoubleLumped(mA[i++], cult);
		ValueGraph.Center = DecodeHelpers.ParseDoubleLumped(mA[i++], cult);
		Values.VScale = double.Parse(mA[i++], cult);
		var f = uint.Parse(mA[i++], cult);
		TimeGraph.Center = f;
		var h = uint.Parse(mA[i++], cult);
		TimeGraph.Time = h;
		string src = mA[i++];
		// The source field has to end in ".b", and that suffix is stripped before the name is
		// matched against the scope's tracks.
		if (!src.EndsWith(".b"))
			throw new FormatException("syntax");

		src = src.Substring(0, src.Length-2);
		int j;
		// Only tracks with an expression are compared, and the first one whose expression text matches
		// exactly is taken.
		for (j = 0; j != Scope.NumTracks; j++)
			if (Scope.Plots.ElementAt(j)?.Expression?.SourceText == src)
				break;

		if (j == Scope.NumTracks)
			throw new FormatException("can't find " + src);

		// These three integers are parsed, so a malformed value still throws, but they are not
		// used further here.
		var b = int.Parse(mA[i++], cult);
		var m = int.Parse(mA[i++], cult);
		var k = int.Parse(mA[i++], cult);
		// Before the first step there is one, so that the span below can be rounded.
		uint total = (uint)Math.Max(1, Scope.Circuit?.CurrentIteration ?? 0);
		uint hbegin = Scope.getHBeginFromTriggerPos(j, f, h, total);
		// Rounds the span up to whole time steps and then adds the center; e.g. h=250, total=100,
		// f=10 gives (2+1)*100+10 = 310.
		uint hend = ((h/total)+1)*total+f;
		// The scale is picked only while it is unset (NaN), so loading a dump never overrides a
		// scale already chosen.
		if (float.IsNaN(Scope.scale))
		{
			// Windows under 640 samples are drawn at scale 1; wider ones are auto-scaled and then
			// doubled.
			if ((float)(hend-hbegin) < 640f)
				Scope.scale = 1f;
			else
			{
				Scope.autoScale();
				Scope.scale *= 2f;
			}
		}
	}

	/// <summary>
	/// How the scope shows the track: whether its period is in doubt, its values are shown, it
	/// triggers the scope or has been triggered, it is on, and whether the scope added it by
	/// itself.
	/// </summary>
	public bool AmbiguousTracks, ShowValues = true, Trigger, Triggered, Active = true, AutoAdded;

	/// <summary>
	/// The unit of the track's values, such as "V".
	/// </summary>
	internal string _unitsString = "";

	private TrackValues _times;

	/// <summary>
	/// The element the track measures, if its expression reads one.
	/// </summary>
	public CircuitElm Element => _expression?.Elements.FirstOrDefault();

	/// <summary>
	/// What the track shows: an element's voltage, current or power, another expression, or
	/// nothing.
	/// </summary>
	public ScopeValueType Type => _expression == null ? ScopeValueType.None : _expression is ElementValueExpression e ? (ScopeValueType)(e.ValueIndex + 1) : ScopeValueType.Expression;

	public void ClearElement()
	{
		_expression = null;
	}

	/// <summary>
	/// Forgets the samples so the graph starts again.
	/// </summary>
	public void ResetGraph()
	{
		Values.Clear();
		_numSamples = _numRecords = 0;
		_minValue = _maxValue = 0;
		_rmsSum = _avgSum = _sumTime = _highSum = 0;
		_avg = _rms = _dutyCycle = _highTime = timeMeasuredFrequency = fftMaxFrequency = double.NaN;
		_lastFreqTriggerTime = _firstFreqTriggerTime = _lastTime = double.NaN;
		_periods = 0;
		_belowFreqTrigger = false;
		_userTrigger.Reset();
	}

	private double _sumTime, _highSum, _firstFreqTriggerTime, _lastTime, _lastValue;

	private int _periods;

	/// <summary>
	/// Takes the expression's value at this time step and measures the signal as it goes: its
	/// range, and over whole periods (from one rising crossing of the middle of its range to
	/// another) its frequency, average, RMS and duty cycle.
	/// </summary>
	public void Sample(double time)
	{
		double v = _expression != null ? _expression.Eval(time) : 0;
		double dt = double.IsNaN(_lastTime) ? 0 : time - _lastTime;
		_value = v;
		Values.Add(v);
		if (_numSamples == 0)
			_minValue = _maxValue = v;
		_minValue = Math.Min(_minValue, v);
		_maxValue = Math.Max(_maxValue, v);
		_numSamples++;
		_userTrigger.Sample(v);
		if (Trigger && _userTrigger.IsTriggered)
			Triggered = true;

		double level = (_minValue + _maxValue) / 2;
		bool below = v < level;
		if (_belowFreqTrigger && !below && dt > 0) {
			// The crossing lies between this sample and the last, where the line between them
			// meets the level.
			double tc = time - dt * (v - level) / (v - _lastValue);
			if (double.IsNaN(_firstFreqTriggerTime)) {
				// Whole periods start here.
				_firstFreqTriggerTime = tc;
				_rmsSum = _avgSum = _sumTime = _highSum = 0;
			} else {
				_periods++;
				timeMeasuredFrequency = _periods / (tc - _firstFreqTriggerTime);
				_avg = _avgSum / _sumTime;
				_rms = Math.Sqrt(_rmsSum / _sumTime);
				_dutyCycle = _highSum / _sumTime;
				_highTime = _dutyCycle / timeMeasuredFrequency;
			}
			_lastFreqTriggerTime = tc;
		}
		_avgSum += v * dt;
		_rmsSum += v * v * dt;
		_sumTime += dt;
		if (!below)
			_highSum += dt;
		_belowFreqTrigger = below;
		_lastValue = v;
		_lastTime = time;
	}

	public void SetTimeValues(TrackValues times)
	{
		_times = times;
	}

	/// <summary>
	/// Whether this track and a slower one measure periods that disagree.
	/// </summary>
	public bool SetPeriods(ScopeTrack slowTrack) => !double.IsNaN(Frequency) && !double.IsNaN(slowTrack.Frequency) && Frequency != 0 && slowTrack.Frequency != 0 && Frequency % slowTrack.Frequency != 0;

	/// <summary>
	/// The track's value at the cursor with its unit.
	/// </summary>
	public string ValueString(ScopeTrack[] tracks) => CircuitElm.getUnitText(_value, _unitsString);

	/// <summary>
	/// The height of a value in the graph, from 0 at its top to 1 at its bottom.
	/// </summary>
	public float Position(double value) => ValueGraph.MaxValue == ValueGraph.MinValue ? .5f : (float)((ValueGraph.MaxValue - value) / (ValueGraph.MaxValue - ValueGraph.MinValue));

	public int ColorIndex {
		[MethodImpl(MethodImplOptions.NoInlining)]
		set { _thisColor = value; }
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	static ScopeTrack()
	{
		_colors = new CrossGraphics.Color[]{
		    new CrossGraphics.Color(51, 221, 51),
		    new CrossGraphics.Color(38, 140, 198),
		    new CrossGraphics.Color(183, 64, 63),
		    new CrossGraphics.Color(114, 131, 31),
		    new CrossGraphics.Color(200, 189, 31),
		    new CrossGraphics.Color(145, 85, 159),
		    new CrossGraphics.Color(45, 168, 143),
		    new CrossGraphics.Color(101, 141, 150),
		    new CrossGraphics.Color(198, 145, 31),
		    new CrossGraphics.Color(200, 145, 143),
		    new CrossGraphics.Color(140, 85, 189),
		    new CrossGraphics.Color(102, 168, 150),
		    new CrossGraphics.Color(45, 64, 198),
		    new CrossGraphics.Color(183, 131, 63),
		    new CrossGraphics.Color(114, 189, 31),
		    new CrossGraphics.Color(200, 221, 31),
		    new CrossGraphics.Color(101, 85, 159),
		    new CrossGraphics.Color(102, 140, 150),
		    new CrossGraphics.Color(45, 168, 198),
		    new CrossGraphics.Color(183, 131, 143)
		};
		peaksComparer = new PeaksComparer();
		frequencyFont = Font.DefaultWithSize(11);
		frequencyValueFont = Font.DefaultWithSize(11).ResizeToFit(132, 16);
    }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ToggleTrigger()
	{
		// Turning the trigger on puts its level halfway between the graph's min and max; turning
		// it off stores NaN in both the user trigger and the frequency trigger.
		var vga = ValueGraph;
		if (vga != null) {
			double center=(vga.MaxValue+vga.MinValue)*.5;
			if (double.IsNaN(_freqTriggerValue))
			    _userTrigger.Level = _freqTriggerValue = center;
			else
			    _userTrigger.Level = _freqTriggerValue = double.NaN;
			// A trigger that is on waits for the signal to rise through its level.
			Trigger = !double.IsNaN(_freqTriggerValue);
			_userTrigger.Event = Trigger ? ScopeTriggerEvent.RisingEdge : ScopeTriggerEvent.None;
			_userTrigger.Reset();
			Triggered = false;
		}
	}

	private struct ScopePeak
	{
		public readonly int Index;
		public readonly float Y;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ScopePeak(int index, float y)
		{
	    	Index = index;
	    	Y = y;
		}
	}

	private class PeaksComparer : IComparer<ScopePeak>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PeaksComparer()
		{
		}

		public int Compare(ScopePeak x, ScopePeak y)
		{
			// Peaks are ordered by height alone, so two peaks of equal Y compare as equal no
			// matter their index.
			return x.Y.CompareTo(y.Y);
		}
	}

	/// <summary>
	/// The spectrum of the samples shown.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void DrawFrequencyTrack(IGraphics g, float thickness, bool drawGraph)
	{
		var tg = _timeGraph;
		uint hend = tg.FirstIndex + tg.NumDisplaySamples;
		DrawFft(g, thickness, hend - Math.Min(tg.NumDisplaySamples, _numSamples), hend);
	}

	/// <summary>
	/// The values shown, as a line across the time graph.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void DrawTimeTrack(IGraphics g, float thickness, bool drawGraph)
	{
		var tg = _timeGraph;
		uint n = Math.Min(tg.NumDisplaySamples, _numSamples);
		if (n == 0 || !drawGraph)
			return;
		g.SetColor(_color);
		g.LineWidth = thickness;
		uint first = tg.FirstIndex + tg.NumDisplaySamples - n;
		float px = tg.X(tg.TimeAt(first)), py = ValueGraph.Y(Values[first]);
		for (uint i = first + 1; i != first + n; i++) {
			float x = tg.X(tg.TimeAt(i)), y = ValueGraph.Y(Values[i]);
			// Samples closer than a unit apart add nothing to the line.
			if (Math.Abs(x - px) < 0.5f && i + 1 != first + n)
				continue;
			g.DrawLine(px, py, x, y);
			px = x;
			py = y;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void DrawTrack(IGraphics g, float thickness, bool drawGraph, bool frequency)
	{
		if (_hidden || _timeGraph == null || ValueGraph == null)
			return;
		if (frequency)
			DrawFrequencyTrack(g, thickness, drawGraph);
		else
			DrawTimeTrack(g, thickness, drawGraph);
	}

	/// <summary>
	/// The power of the samples from hbegin to hend at each frequency, in decibels below the
	/// strongest, from 0 Hz up to half the sample rate; the strongest line gives fftMaxFrequency.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void DrawFft(IGraphics g, float thickness, uint hbegin, uint hend)
	{
		int n = 1;
		while (n * 2 <= (int)(hend - hbegin) && n < 4096)
			n *= 2;
		if (n < 4)
			return;
		hbegin = hend - (uint)n;
		if (fftData == null || fftData.Length != n) {
			fftData = new ComplexData(n);
			fftLastMags = new float[n];
		}
		for (int i = 0; i != n; i++) {
			fftData.Reals[i] = (float)Values[hbegin + (uint)i];
			fftData.Imags[i] = 0;
		}
		Dsp.Fft(fftData, fftSetup, true);
		Dsp.GetMagnitudesSquared(fftData, fftLastMags);
		int half = n / 2, peak = 1;
		for (int i = 2; i < half; i++)
			if (fftLastMags[i] > fftLastMags[peak])
				peak = i;
		var db = new float[half];
		Dsp.GetDecibelsFromPower(fftLastMags.Take(half).ToArray(), new[] { Math.Max(fftLastMags[peak], 1e-30f) }, db);
		frequencyDt = (_timeGraph.TimeAt(hend - 1) - _timeGraph.TimeAt(hbegin)) / (n - 1);
		fftMaxFrequency = peak / (n * frequencyDt);

		// From 0 dB at the top down to -100 dB at the bottom of the track's graph.
		var vg = ValueGraph;
		g.SetColor(_color);
		g.LineWidth = thickness;
		float left = _timeGraph.Left, width = _timeGraph.Right - _timeGraph.Left;
		float top = vg.Y(vg.MaxValue), height = vg.Y(vg.MinValue) - top;
		for (int i = 1; i < half; i++) {
			float x0 = left + width * (i - 1) / half, x1 = left + width * i / half;
			float y0 = top + height * Math.Min(1, -Math.Max(db[i - 1], -100f) / 100), y1 = top + height * Math.Min(1, -Math.Max(db[i], -100f) / 100);
			g.DrawLine(x0, y0, x1, y1);
		}
		g.DrawAndFillTextLine(FrequencyString, left + 4, top + 4, 0, frequencyValueFont, _color, Color.Clear);
	}

	string FrequencyString => CircuitElm.getUnitText(Frequency, "Hz");
} // HS: ScopeTrack


/// <summary>
/// What a track shows.
/// </summary>
public enum ScopeValueType
{
	None,
	Voltage,
	Current,
	Power,
	Expression
}

/// <summary>
/// Whether a track keeps its values when its scope is closed.
/// </summary>
public enum ScopeTrackRetentionPolicy
{
	Discard,
	Retain
}

} // NS: Circuit
