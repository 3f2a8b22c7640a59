// Stand-in for Apple's Foundation framework as Xamarin.iOS names it (iOS is not on these machines).
// Only the members the program calls. The main run loop, timers and main-thread dispatch work for real;
// user defaults and bookmark data keep their values in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute () { }
		public RegisterAttribute (string name) { Name = name; }
		public string Name { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute () { }
		public ExportAttribute (string selector) { Selector = selector; }
		public string Selector { get; set; }
	}

	public partial class NSObject : IDisposable
	{
		static long nextHandle;

		public IntPtr Handle { get; } = new IntPtr (Interlocked.Increment (ref nextHandle));

		public void InvokeOnMainThread (Action action) => NSRunLoop.Main.Invoke (action);

		public void BeginInvokeOnMainThread (Action action) => NSRunLoop.Main.Post (action);

		public virtual void Dispose () { }

		/// <summary>The object as text, as the debugger shows it.</summary>
		public virtual string Description => GetType ().Name;
	}

	public partial class NSString : NSObject
	{
		readonly string value;

		public NSString (string value) { this.value = value ?? ""; }

		public static implicit operator string (NSString s) => s?.value;

		public static explicit operator NSString (string s) => s == null ? null : new NSString (s);

		public override string ToString () => value;

		public override bool Equals (object obj) => obj is NSString s && s.value == value;

		public override int GetHashCode () => value.GetHashCode ();
	}

	public class NSNumber : NSObject
	{
		public NSNumber (double value) { DoubleValue = value; }

		public NSNumber (bool value) { DoubleValue = value ? 1 : 0; }

		public double DoubleValue { get; }

		public bool BoolValue => DoubleValue != 0;
	}

	public class NSError : NSObject
	{
		public NSError (string description) { LocalizedDescription = description; }

		public string LocalizedDescription { get; }

		public override string ToString () => LocalizedDescription;
	}

	public class NSDictionary : NSObject
	{
	}

	public class NSData : NSObject
	{
		readonly byte[] bytes;

		NSData (byte[] bytes) { this.bytes = bytes; }

		public static NSData FromArray (byte[] bytes) => new NSData ((byte[]) bytes.Clone ());

		public static NSData FromString (string s) => new NSData (System.Text.Encoding.UTF8.GetBytes (s));

		public nuint Length => (nuint) bytes.Length;

		public byte[] ToArray () => (byte[]) bytes.Clone ();

		public bool Save (string file, bool auxiliaryFile, out NSError error)
		{
			error = null;
			try {
				System.IO.File.WriteAllBytes (file, bytes);
				return true;
			}
			catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) {
				error = new NSError (e.Message);
				return false;
			}
		}

		public override string ToString () => System.Text.Encoding.UTF8.GetString (bytes);
	}

	public enum NSUrlBookmarkCreationOptions { MinimalBookmark = 1 << 9 }

	[Flags]
	public enum NSUrlBookmarkResolutionOptions { WithoutUI = 1 << 8, WithoutMounting = 1 << 9 }

	public class NSUrl : NSObject
	{
		public NSUrl (string url) { AbsoluteString = url; }

		NSUrl (string path, bool isDir) { AbsoluteString = new Uri (System.IO.Path.GetFullPath (path)).AbsoluteUri; }

		public static NSUrl FromFilename (string path) => new NSUrl (path, false);

		public static NSUrl CreateFileUrl (string path, bool isDir, NSUrl relativeToUrl) => new NSUrl (path, isDir);

		public string AbsoluteString { get; }

		public bool IsFileUrl => AbsoluteString.StartsWith ("file:", StringComparison.Ordinal);

		public string Path => Uri.TryCreate (AbsoluteString, UriKind.Absolute, out var u) ? (u.IsFile ? u.LocalPath : u.AbsolutePath) : AbsoluteString;

		public string LastPathComponent => System.IO.Path.GetFileName (Path);

		/// <summary>A minimal bookmark here is the URL itself, as UTF-8 bytes.</summary>
		public NSData CreateBookmarkData (NSUrlBookmarkCreationOptions options, string[] resourceValues, NSUrl relativeUrl, out NSError error)
		{
			error = null;
			return NSData.FromString (AbsoluteString);
		}

		public static NSUrl FromBookmarkData (NSData data, NSUrlBookmarkResolutionOptions options, NSUrl relativeToUrl, out bool isStale, out NSError error)
		{
			isStale = false;
			error = null;
			return data == null ? null : new NSUrl (data.ToString ());
		}

		public override string ToString () => AbsoluteString;

		public override bool Equals (object obj) => obj is NSUrl u && u.AbsoluteString == AbsoluteString;

		public override int GetHashCode () => AbsoluteString.GetHashCode ();
	}

	public class NSUserDefaults : NSObject
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object> ();

		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults ();

		public string StringForKey (string key)
		{
			lock (values)
				return values.TryGetValue (key, out var v) ? v as string : null;
		}

		public void SetString (string value, string key)
		{
			lock (values)
				values[key] = value;
		}

		public NSObject ValueForKey (NSString key)
		{
			lock (values)
				return values.TryGetValue (key, out var v) ? v as NSObject ?? new NSString (v.ToString ()) : null;
		}

		public void SetValueForKey (NSObject value, NSString key)
		{
			lock (values)
				values[key] = value is NSString s ? (string) s : value;
		}

		public void RemoveObject (string key)
		{
			lock (values)
				values.Remove (key);
		}

		public NSObject this[string key] {
			get => ValueForKey (new NSString (key));
			set => SetValueForKey (value, new NSString (key));
		}
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle ();

		/// <summary>The app's bundle is the folder the program runs from.</summary>
		public string BundlePath => AppContext.BaseDirectory;
	}

	public class NSLocale : NSObject
	{
		public static string[] PreferredLanguages => new[] { System.Globalization.CultureInfo.CurrentUICulture.Name }.Where (n => n.Length > 0).ToArray ();
	}

	public enum NSRunLoopMode { Default, Common }

	/// <summary>The thread the main loop runs on is the main thread; before the loop runs, any thread is.</summary>
	public class NSThread : NSObject
	{
		public static bool IsMain => NSRunLoop.Main.IsMainOrNone;
	}

	/// <summary>
	/// The main run loop: actions posted to the main thread, timers, and the handlers registered for each
	/// turn (the renderer ticks). <see cref="Run"/> runs it on the calling thread, which becomes the main thread.
	/// </summary>
	public class NSRunLoop : NSObject
	{
		public static NSRunLoop Main { get; } = new NSRunLoop ();

		readonly Queue<Action> actions = new Queue<Action> ();
		readonly List<NSTimer> timers = new List<NSTimer> ();
		readonly List<(TimeSpan interval, Action action, DateTime due)> tickers = new List<(TimeSpan, Action, DateTime)> ();
		Thread thread;
		volatile bool stopping;

		public bool IsMainThread => Thread.CurrentThread == thread;

		/// <summary>On the main thread, or on any while no loop runs.</summary>
		internal bool IsMainOrNone => thread == null || IsMainThread;

		public void AddTimer (NSTimer timer, NSRunLoopMode mode)
		{
			lock (actions) {
				if (!timers.Contains (timer))
					timers.Add (timer);
				Monitor.PulseAll (actions);
			}
		}

		internal void RemoveTimer (NSTimer timer)
		{
			lock (actions)
				timers.Remove (timer);
		}

		public void Post (Action action)
		{
			lock (actions) {
				actions.Enqueue (action);
				Monitor.PulseAll (actions);
			}
		}

		/// <summary>Runs the action on the main thread and waits for it, or runs it now when already there or no loop runs.</summary>
		public void Invoke (Action action)
		{
			if (thread == null || IsMainThread) {
				action ();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				Post (() => {
					try { action (); }
					catch (Exception e) { error = e; }
					finally { done.Set (); }
				});
				done.Wait ();
			}
			if (error != null)
				throw error;
		}

		/// <summary>Calls the action on every turn of the loop, at most once per interval.</summary>
		public void AddTicker (TimeSpan interval, Action action)
		{
			lock (actions)
				tickers.Add ((interval, action, DateTime.UtcNow));
		}

		public void Stop ()
		{
			stopping = true;
			lock (actions)
				Monitor.PulseAll (actions);
		}

		public void Run ()
		{
			thread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext (new MainThreadContext (this));
			while (!stopping)
				RunOnce (TimeSpan.FromMilliseconds (16));
			stopping = false;
			// Stopped, the loop runs no more: what is invoked then runs on its caller's thread.
			thread = null;
		}

		/// <summary>Runs what is due, then waits at most the given time for more work.</summary>
		public void RunOnce (TimeSpan wait)
		{
			Action next;
			while ((next = Dequeue ()) != null)
				next ();
			var now = DateTime.UtcNow;
			NSTimer[] due;
			lock (actions)
				due = timers.Where (t => t.FireDate <= now).ToArray ();
			foreach (var t in due)
				t.Fire ();
			(TimeSpan interval, Action action, DateTime due)[] ticks;
			lock (actions) {
				ticks = tickers.Where (t => t.due <= now).ToArray ();
				for (var i = 0; i < tickers.Count; i++)
					if (tickers[i].due <= now)
						tickers[i] = (tickers[i].interval, tickers[i].action, now + tickers[i].interval);
			}
			foreach (var t in ticks)
				t.action ();
			lock (actions) {
				if (actions.Count == 0 && !stopping) {
					var nextDue = timers.Select (t => t.FireDate).Concat (tickers.Select (t => t.due)).DefaultIfEmpty (now + wait).Min ();
					var ms = Math.Clamp ((nextDue - DateTime.UtcNow).TotalMilliseconds, 0, wait.TotalMilliseconds);
					if (ms > 0)
						Monitor.Wait (actions, TimeSpan.FromMilliseconds (ms));
				}
			}
		}

		Action Dequeue ()
		{
			lock (actions)
				return actions.Count > 0 ? actions.Dequeue () : null;
		}

		sealed class MainThreadContext : SynchronizationContext
		{
			readonly NSRunLoop loop;
			public MainThreadContext (NSRunLoop loop) { this.loop = loop; }
			public override void Post (SendOrPostCallback d, object state) => loop.Post (() => d (state));
			public override void Send (SendOrPostCallback d, object state) => loop.Invoke (() => d (state));
			public override SynchronizationContext CreateCopy () => this;
		}
	}

	public class NSTimer : NSObject
	{
		readonly Action<NSTimer> action;
		readonly double interval;
		readonly bool repeats;

		public NSTimer (DateTime fireDate, double interval, bool repeats, Action<NSTimer> action)
		{
			FireDate = fireDate;
			this.interval = interval;
			this.repeats = repeats;
			this.action = action;
		}

		public DateTime FireDate { get; private set; }

		public bool IsValid { get; private set; } = true;

		public static NSTimer CreateTimer (double seconds, Action<NSTimer> action) =>
			new NSTimer (DateTime.UtcNow.AddSeconds (seconds), seconds, false, action);

		public static NSTimer CreateRepeatingTimer (double seconds, Action<NSTimer> action) =>
			new NSTimer (DateTime.UtcNow.AddSeconds (seconds), seconds, true, action);

		public static NSTimer CreateScheduledTimer (double seconds, Action<NSTimer> action) =>
			Schedule (CreateTimer (seconds, action));

		public static NSTimer CreateScheduledTimer (double seconds, bool repeats, Action<NSTimer> action) =>
			Schedule (repeats ? CreateRepeatingTimer (seconds, action) : CreateTimer (seconds, action));

		public static NSTimer CreateRepeatingScheduledTimer (double seconds, Action<NSTimer> action) =>
			Schedule (CreateRepeatingTimer (seconds, action));

		static NSTimer Schedule (NSTimer t)
		{
			NSRunLoop.Main.AddTimer (t, NSRunLoopMode.Default);
			return t;
		}

		internal void Fire ()
		{
			if (repeats)
				FireDate = DateTime.UtcNow.AddSeconds (Math.Max (interval, 0.001));
			else
				Invalidate ();
			action (this);
		}

		public void Invalidate ()
		{
			IsValid = false;
			NSRunLoop.Main.RemoveTimer (this);
		}
	}

	/// <summary>
	/// Undo and redo stacks of registrations; undoing calls the target's method exported under the
	/// selector, and what it registers meanwhile goes on the redo stack.
	/// </summary>
	public class NSUndoManager : NSObject
	{
		readonly Stack<(NSObject target, ObjCRuntime.Selector selector, NSObject arg, string name)> undos = new Stack<(NSObject, ObjCRuntime.Selector, NSObject, string)> ();
		readonly Stack<(NSObject target, ObjCRuntime.Selector selector, NSObject arg, string name)> redos = new Stack<(NSObject, ObjCRuntime.Selector, NSObject, string)> ();

		public bool IsUndoing { get; private set; }

		public bool IsRedoing { get; private set; }

		public bool CanUndo => undos.Count > 0;

		public bool CanRedo => redos.Count > 0;

		public string UndoActionName => undos.Count > 0 ? undos.Peek ().name ?? "" : "";

		public string RedoActionName => redos.Count > 0 ? redos.Peek ().name ?? "" : "";

		public void RegisterUndoWithTarget (NSObject target, ObjCRuntime.Selector selector, NSObject anObject)
		{
			if (IsUndoing)
				redos.Push ((target, selector, anObject, null));
			else {
				undos.Push ((target, selector, anObject, null));
				if (!IsRedoing)
					redos.Clear ();
			}
		}

		public void SetActionName (string actionName)
		{
			var s = IsUndoing ? redos : undos;
			if (s.Count > 0) {
				var top = s.Pop ();
				s.Push ((top.target, top.selector, top.arg, actionName));
			}
		}

		public void Undo () => Play (undos, true);

		public void Redo () => Play (redos, false);

		void Play (Stack<(NSObject target, ObjCRuntime.Selector selector, NSObject arg, string name)> s, bool undoing)
		{
			if (s.Count == 0)
				return;
			var u = s.Pop ();
			IsUndoing = undoing;
			IsRedoing = !undoing;
			try { Send (u.target, u.selector, u.arg); SetActionName (u.name); }
			finally { IsUndoing = IsRedoing = false; }
		}

		public void RemoveAllActions ()
		{
			undos.Clear ();
			redos.Clear ();
		}
	}

	public class NSAutoreleasePool : NSObject
	{
	}
}
