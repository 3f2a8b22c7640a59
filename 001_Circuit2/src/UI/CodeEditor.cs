/*
 * Edits a source-text value in a code editor view six default rows tall, and asks for the full
 * screen in compact layouts. The editor text is loaded from the value's string form, and every
 * text change is handed to EditString.
 */
using System;
using Foundation;
using UIKit;
using CLanguage.Editor;
using CLanguage;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public class CodeEditor : InspectorEditor
	{
		string committedValue;

		readonly CEditor ceditor;

		public CodeEditor (EditInfo editInfo, double width) : base (editInfo, width, DefaultHeight * 6, true)
		{
			WantsFullScreenWhenCompact = true;
			ceditor = new CEditor ();
			ceditor.TextChanged += HandleTextEdited;
			AddArrangedSubview (ceditor);
			UpdateUI ();
		}

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			committedValue = EditInfo.StringValue;
			ceditor.Text = committedValue;
		}

		void HandleTextEdited (object s, EventArgs e)
		{
			var t = ceditor.Text;
			var parsed = EditInfo.EditString (t);
		}
	}
}
