// Stand-in for Apple's Foundation as Xamarin.iOS names it: the process's information (the system counts as
// the iOS the code asks about, 13) and boxed values.
namespace Foundation
{
	public struct NSOperatingSystemVersion
	{
		public nint Major;
	}

	public class NSProcessInfo : NSObject
	{
		public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion { Major = 13 };
	}

	public class NSValue : NSObject
	{
	}
}
