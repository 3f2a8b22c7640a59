// Stand-in for Apple's MobileCoreServices as Xamarin.iOS names it: the uniform type identifiers.
namespace MobileCoreServices
{
	public static class UTType
	{
		public const string XML = "public.xml";
	}
}
