// Stand-in for Microsoft.AppCenter, an analytics and crash-reporting service that can't be had here.
// Nothing is sent anywhere: events and errors are kept in memory for the process's life.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		public static bool Configured { get; private set; }

		public static void Start (string appSecret, params Type[] services) => Configured = true;
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		public static List<string> TrackedEvents { get; } = new List<string> ();

		public static void TrackEvent (string name, IDictionary<string, string> properties = null)
		{
			lock (TrackedEvents)
				TrackedEvents.Add (name);
		}
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		public static List<Exception> TrackedErrors { get; } = new List<Exception> ();

		public static void TrackError (Exception exception, IDictionary<string, string> properties = null)
		{
			lock (TrackedErrors)
				TrackedErrors.Add (exception);
		}
	}
}
