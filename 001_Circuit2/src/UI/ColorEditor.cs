/*
 * Edits a color value with a text field above a 260-point color picker. The picker is loaded from
 * the value's text. Its begin, change and end events drive the base editor's edit session, so
 * drags commit on a throttle and the final color is written when the touch ends.
 */
using System;

using UIKit;
using NGraphics;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public class ColorEditor : InspectorEditorWithTextField
	{
		readonly ColorPicker picker;

		public ColorEditor (EditInfo editInfo, double width) : base (editInfo, width, DefaultHeight + 260)
		{
			picker = new ColorPicker (new CoreGraphics.CGRect (0, 0, width, 260), editAlpha: true);
			AddArrangedSubview (picker);
			UpdateUI ();
			picker.EditingBegan += HandlePickerEditingBegan;
			picker.Edited += HandlePickerEdited;
			picker.EditingEnded += HandlePickerEditingEnded;
		}

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			var color = Colors.White;
			// Empty or unparseable text shows white.
			if (Color.TryParse (EditInfo.StringValue, out var parsed)) {
				color = parsed;
			}
			picker.SelectedColor = color;
		}

		void HandlePickerEditingBegan (object s, EventArgs e)
		{
			BeginEditing ();
		}

		void HandlePickerEdited (object s, EventArgs e)
		{
			var c = picker.SelectedColor.ToUIColor ();
			// The color's string form goes through Csv.Serialize before being handed to
			// EditString.
			var str = Csv.Serialize (c.ToString ());
			EditInfo.EditString (str);
			ContinueEditing ();
		}

		void HandlePickerEditingEnded (object s, EventArgs e)
		{
			var c = picker.SelectedColor.ToUIColor ();
			var str = Csv.Serialize (c.ToString ());
			EditInfo.EditString (str);
			EndEditing ();
		}
	}
}
