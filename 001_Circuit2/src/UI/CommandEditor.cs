using System;

using UIKit;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public class CommandEditor : InspectorEditor
	{
		readonly UIButton button;

		/// <summary>
		/// Each tap commits directly without a begin or end edit session.
		/// </summary>
		void HandleButton (object sender, EventArgs e)
		{
			EditInfo.Commit ();
		}

		public override void Unbind ()
		{
			base.Unbind ();
			button.TouchUpInside -= HandleButton;
		}
	}
}
