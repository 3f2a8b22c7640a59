/*
 * Edits a boolean value with a switch. The switch is set from the value's text form, and each
 * toggle runs one complete begin, edit and end cycle.
 */
using System;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public class BoolEditor : InspectorEditor
	{
		readonly UISwitch checkbox;

		public BoolEditor (EditInfo editInfo, double width) : base (editInfo, width, DefaultHeight, true)
		{
			checkbox = new UISwitch ();
			checkbox.ValueChanged += HandleCheckboxChanged;
			AddArrangedSubview (checkbox);
			UpdateUI ();
		}

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			// Text that does not parse as a boolean, including null or empty text, leaves the
			// switch off.
			checkbox.On = bool.TryParse (EditInfo.StringValue, out var on) && on;
		}

		void HandleCheckboxChanged (object s, EventArgs e)
		{
			BeginEditing ();
			EditInfo.EditString (checkbox.On.ToString ());
			EndEditing ();
		}
	}
}
