/*
 * Base for editors that show the value as centered monospaced text in a field, above any views a
 * subclass adds through AddEditorView. Each keystroke passes the text to EditString and, when it
 * parses, schedules a throttled commit. Leaving the field writes the text once more, ends the edit
 * and reloads the field from StringValue.
 */
using System;
using Foundation;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public abstract class InspectorEditorWithTextField : InspectorEditor
	{
		string committedText;

		readonly UITextField text;

		protected InspectorEditorWithTextField (EditInfo editInfo, double width, double height) : base (editInfo, width, height, true)
		{
			text = new UITextField {
				Font = ValueFont,
				TextAlignment = UITextAlignment.Center,
				KeyboardType = UIKeyboardType.NumbersAndPunctuation,
			};
			text.EditingChanged += HandleTextEdited;
			text.EditingDidEnd += HandleEditingEnded;
			AddEditorView (text);
		}

		protected void AddEditorView (UIView view)
		{
			// Each editor view is constrained to DefaultWidth by DefaultHeight.
			view.WidthAnchor.ConstraintEqualTo (DefaultWidth).Active = true;
			view.HeightAnchor.ConstraintEqualTo (DefaultHeight).Active = true;
			AddArrangedSubview (view);
		}

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			committedText = EditInfo.StringValue;
			text.Text = committedText;
		}

		void HandleTextEdited (object s, EventArgs e)
		{
			var t = text.Text;
			var parsed = EditInfo.EditString (t);

			// Text that does not parse schedules no commit.
			if (parsed) {
				ContinueEditing ();
			}
		}

		void HandleEditingEnded (object s, EventArgs e)
		{
			var t = text.Text;
			EditInfo.EditString (t);
			EndEditing ();
			// Reloaded after EndEditing, so the field shows the stored text rather than what was
			// typed.
			text.Text = EditInfo.StringValue;
		}
	}
}
