/*
 * Shows a button titled with the value's pretty name, with no title row. A tap commits the
 * EditInfo directly, without any begin or end edit.
 */
using System;

using UIKit;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public class CommandEditor : InspectorEditor
	{
		readonly UIButton button;

		public CommandEditor (EditInfo editInfo, double width) : base (editInfo, width, DefaultHeight, false)
		{
			button = UIButton.FromType (UIButtonType.System);
			button.SetTitle (editInfo.PrettyName, UIControlState.Normal);
			button.TouchUpInside += HandleButton;
			AddArrangedSubview (button);
		}

		void HandleButton (object sender, EventArgs e)
		{
			EditInfo.Commit ();
		}

		public override void Unbind ()
		{
			base.Unbind ();
			// Detaches the tap handler, so the button no longer commits after unbinding.
			button.TouchUpInside -= HandleButton;
		}
	}
}
