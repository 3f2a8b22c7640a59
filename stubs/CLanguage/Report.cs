// Stand-in for CLanguage's error report, written from the program's calls: a compiler reports
// each message to a Printer. As in the library, Printer and AbstractMessage are nested in Report.
namespace CLanguage
{
	public class Report
	{
		/// <summary>
		/// Receives the messages of a compilation.
		/// </summary>
		public abstract class Printer
		{
			public abstract void Print (AbstractMessage msg);
		}

		/// <summary>
		/// One message: an error or a warning, with the line it is about (1-based, 0 when none).
		/// </summary>
		public class AbstractMessage
		{
			public AbstractMessage (string messageType, int line, string text)
			{
				MessageType = messageType;
				Line = line;
				Text = text;
			}

			public string MessageType { get; }
			public int Line { get; }
			public string Text { get; }

			public override string ToString () => (Line > 0 ? "line " + Line + ": " : "") + MessageType.ToLowerInvariant () + ": " + Text;
		}
	}
}
