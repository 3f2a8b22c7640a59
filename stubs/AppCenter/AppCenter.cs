// Stand-in for Microsoft.AppCenter, an analytics and crash-reporting service that can't be had here.
// Nothing is sent or kept anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		public static void TrackEvent (string name, IDictionary<string, string> properties = null) { }
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		public static void TrackError (Exception exception, IDictionary<string, string> properties = null) { }
	}
}
