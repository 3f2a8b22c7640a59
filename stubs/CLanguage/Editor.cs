// Stand-in for CLanguage.Editor, the maker's C code editor library, which can't be had here.
// Written from this program's calls only: theming the highlighter does nothing visible.
namespace CLanguage.Editor
{
	public class SyntaxHightlighter
	{
		public SyntaxHightlighter (bool dark) { Dark = dark; }

		public bool Dark { get; }
	}
}
