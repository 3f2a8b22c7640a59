// Stand-in for CLanguage.Editor, the maker's C code editor library, which can't be had here.
// Written from this program's calls only: theming the highlighter does nothing visible.
namespace CLanguage.Editor
{
	public class SyntaxHightlighter
	{
		public SyntaxHightlighter (bool dark) { }
	}
}

namespace CLanguage.Editor
{
	/// <summary>The code editor view: it keeps its text and tells its handlers when a user edits it.</summary>
	public class CEditor : UIKit.UIView
	{
		public string Text { get; set; } = "";

		public event System.EventHandler TextChanged;

		/// <summary>What a user's typing does: the text changes and the handlers hear of it.</summary>
		public void Type (string text)
		{
			Text = text;
			TextChanged?.Invoke (this, System.EventArgs.Empty);
		}
	}
}
