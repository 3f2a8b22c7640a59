// Stand-in for Apple's MobileCoreServices as Xamarin.iOS names it: the uniform type identifiers.
namespace MobileCoreServices
{
	public static class UTType
	{
		public const string XML = "public.xml";
		public const string PlainText = "public.plain-text";
		public const string Image = "public.image";
		public const string Data = "public.data";
	}
}
