/*
 * Edits a text value in a text view two default rows tall, read-only when EditInfo.CanEdit is
 * false. Text is loaded from StringValue, and each change that parses schedules a throttled commit
 * through ContinueEditing.
 */
using System;

using UIKit;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public class MultiLineTextEditor : InspectorEditor
	{
		string committedValue;
		readonly UITextView text;

		public MultiLineTextEditor (EditInfo editInfo, double width) : base (editInfo, width, DefaultHeight * 2, true)
		{
			text = new UITextView {
				Font = ValueFont,
				Editable = editInfo.CanEdit,
			};
			text.Changed += HandleTextEdited;
			AddArrangedSubview (text);
			UpdateUI ();
		}

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			committedValue = EditInfo.StringValue;
			text.Text = committedValue;
		}

		void HandleTextEdited (object s, EventArgs e)
		{
			var t = text.Text;
			var parsed = EditInfo.EditString (t);
			if (parsed) {
				ContinueEditing ();
			}
		}
	}
}
