// Stand-in for Apple's Metal as Xamarin.iOS names it: there is no GPU here, only the types the program names.
namespace Metal
{
	public interface IMTLDevice
	{
	}
}
