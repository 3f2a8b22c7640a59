using System;
using System.Linq;
using Circuit2.Utilities;
using Foundation;
using UIKit;

namespace Circuit2.UI
{
	public sealed class ChoiceEditor : InspectorEditor, IUIPickerViewDelegate
	{
		readonly UIPickerView picker;

		[Export ("pickerView:didSelectRow:inComponent:")]
		public void Selected (UIPickerView pickerView, nint row, nint component)
		{
			BeginEditing ();
			EditInfo.EditString (EditInfo.ValueChoices[row]);
			EndEditing ();
		}

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			// A stored value not among the choices gives index -1.
			picker.Select (Array.IndexOf (EditInfo.ValueChoices, EditInfo.StringValue), 0, false);
		}
	}

	public class ChoiceDataSource : UIPickerViewDataSource
	{
		readonly EditInfo editInfo;

		public ChoiceDataSource (EditInfo editInfo)
		{
			this.editInfo = editInfo;
		}
	}
}
