using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Circuit
{
	/// <summary>
	/// Very simple -- but perhaps platform-specific-- logging strategy.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// Pending text is buffered until a whole line is written.
		/// </summary>
		static string _pendingEntry;
		static string _pendingType;

		/// <summary>
		/// Optional hooks for event and error tracking; null means they are skipped.
		/// </summary>
		public static LoggerExtras Logger;

		// add a log call with the same message or exception more than
		// once in a row and it will only call Debug.WriteLine the first
		// time (this avoids infinite recursion)
		static string lastEx;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Write (object bits)
		{
			_pendingEntry += bits;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void WriteLine (object line)
		{
			var text = _pendingEntry + line;
			_pendingEntry = null;
			Debug.WriteLine (text);
		}

		/// <summary>
		/// Helper function that wraps String.Format
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="args">Arguments.</param>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void WriteLine (string format, params object[] args)
		{
			WriteLine ((object)string.Format (format, args));
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void WriteLine ()
		{
			WriteLine ((object)"");
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Error (string line)
		{
			// The same error twice in a row is written once.
			if (line == lastEx)
				return;
			lastEx = line;
			WriteLine ((object)("ERROR: " + line));
		}

		/// <summary>
		/// Helper function that wraps String.Format
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="args">Arguments.</param>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Error (string format, params object[] args)
		{
			Error (string.Format (format, args));
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Error (string context, Exception ex)
		{
			Error (context + ": " + ex);
			Logger?.TrackError?.Invoke (ex, new Dictionary<string, string> { ["Context"] = context });
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Error (Exception ex)
		{
			Error (ex.ToString ());
			Logger?.TrackError?.Invoke (ex, null);
		}

		public class LoggerExtras
		{
			public Action<string, Dictionary<string, string>> TrackEvent;
			public Action<Exception, Dictionary<string, string>> TrackError;
		}

		/// <summary>
		/// Gates every Analytics overload so nothing is sent unless enabled.
		/// </summary>
		public static bool AnalyticsEnabled;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Analytics (string name)
		{
			if (AnalyticsEnabled)
				Logger?.TrackEvent?.Invoke (name, null);
		}

		/// <summary>
		/// Tuple form lets callers pass key and value pairs inline without building AnalyticDetail
		/// values.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Analytics (string name, params (string Key, string Value)[] details)
		{
			Analytics (name, Array.ConvertAll (details, d => new AnalyticDetail (d.Key, d.Value)));
		}

		/// <summary>
		/// Centralize a common Analytics pattern to simplify callsites.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Analytics (string name, params AnalyticDetail[] details)
		{
			if (!AnalyticsEnabled)
				return;
			var props = new Dictionary<string, string> ();
			foreach (var d in details)
				props[d.Key] = d.Value;
			Logger?.TrackEvent?.Invoke (name, props);
		}

		public struct AnalyticDetail
		{
			public readonly string Key;
			public readonly string Value;

			[MethodImpl (MethodImplOptions.NoInlining)]
			public AnalyticDetail (string key, string value)
			{
				this.Key = key;
				this.Value = value;
			}
		}

		/// <summary>
		/// Very simple execution and performance analysis tool.
		/// </summary>
		public class PerfCounter
		{
			public readonly string Path;

			List<double> _durs;

			[MethodImpl (MethodImplOptions.NoInlining)]
			public PerfCounter (string path)
			{
				Path = path;
				_durs = new List<double> ();
			}

			/// <summary>
			/// Marks the start of a run, in milliseconds of the process's clock.
			/// </summary>
			[MethodImpl (MethodImplOptions.NoInlining)]
			public void Begin ()
			{
				_durs.Add (Stopwatch.GetTimestamp () * 1000.0 / Stopwatch.Frequency);
			}
		}

		/// <summary>
		/// Counters keyed by path so the same path reuses one counter.
		/// </summary>
		static Dictionary<string, PerfCounter> _counters;
	}
}
