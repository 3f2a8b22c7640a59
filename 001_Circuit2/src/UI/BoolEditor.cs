using System;
using UIKit;

namespace Circuit2.UI
{
	public class BoolEditor : InspectorEditor
	{
		readonly UISwitch checkbox;

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			// Anything not parsing as a boolean shows as off.
			checkbox.On = bool.TryParse (EditInfo.StringValue, out var on) && on;
		}

		/// <summary>
		/// A toggle is a whole edit session: begin, set, end.
		/// </summary>
		void HandleCheckboxChanged (object s, EventArgs e)
		{
			BeginEditing ();
			EditInfo.EditString (checkbox.On.ToString ());
			EndEditing ();
		}
	}
}
