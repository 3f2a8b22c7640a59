using System;

using UIKit;
using NGraphics;

namespace Circuit2.UI
{
	public class ColorEditor : InspectorEditorWithTextField
	{
		readonly ColorPicker picker;

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			var color = Colors.White;
			// An unparseable stored color falls back to white.
			if (Color.TryParse (EditInfo.StringValue, out var parsed)) {
				color = parsed;
			}
			picker.SelectedColor = color;
		}

		void HandlePickerEditingBegan (object s, EventArgs e)
		{
			BeginEditing ();
		}

		/// <summary>
		/// Each drag step stores the color as a CSV-escaped string and schedules a throttled
		/// commit.
		/// </summary>
		void HandlePickerEdited (object s, EventArgs e)
		{
			var c = picker.SelectedColor.ToUIColor ();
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
