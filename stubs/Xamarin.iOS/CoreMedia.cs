// Stand-in for Apple's CoreMedia as Xamarin.iOS names it: the app imports the namespace; media time is
// all it holds.
namespace CoreMedia
{
	public struct CMTime
	{
		public long Value;
		public int TimeScale;

		public double Seconds => TimeScale == 0 ? 0 : (double) Value / TimeScale;
	}
}
