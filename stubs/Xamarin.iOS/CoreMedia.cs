// Stand-in for Apple's CoreMedia as Xamarin.iOS names it: the app imports the namespace and calls nothing
// in it, so it holds one empty type for the namespace to exist.
namespace CoreMedia
{
	public struct CMTime
	{
	}
}
