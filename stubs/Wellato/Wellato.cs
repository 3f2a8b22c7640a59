// Stand-in for the Wellato app helpers, a library that can't be had here. Written from this program's
// calls only.
namespace Wellato.App
{
	/// <summary>Would ask the user, now and then, to rate the app; the app only creates it.</summary>
	public class ReviewNagging
	{
	}
}

namespace Wellato.UI
{
	/// <summary>A kind of file a picker offers: its extensions (with the dot).</summary>
	public class FilePickerFilter
	{
		public FilePickerFilter (string name, params string[] extensions) { Extensions = extensions; }

		public string[] Extensions { get; }
	}
}
