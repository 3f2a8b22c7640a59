/*
 * Picks one of EditInfo.ValueChoices from a one-column picker three default rows tall. The data
 * source reports the choice count and this editor supplies the titles. Each selection runs one
 * complete begin, edit and end cycle with the chosen string. UpdateUI moves the picker to the row
 * whose text matches the current value.
 */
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

		public ChoiceEditor (EditInfo editInfo, double width) : base (editInfo, width, DefaultHeight * 3, true)
		{
			picker = new UIPickerView {
				DataSource = new ChoiceDataSource (editInfo),
				Delegate = this,
			};
			AddArrangedSubview (picker);
			UpdateUI ();
		}

		[Export ("pickerView:titleForRow:forComponent:")]
		public string GetTitle (UIPickerView pickerView, nint row, nint component)
		{
			// Row indexes ValueChoices directly, so the array must keep the length reported by
			// ChoiceDataSource while the picker shows it.
			return EditInfo.ValueChoices[row];
		}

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
			// IndexOf returns -1 when the current text is not among the choices.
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

		public override nint GetComponentCount (UIPickerView pickerView) => 1;

		public override nint GetRowsInComponent (UIPickerView pickerView, nint component) => editInfo.ValueChoices.Length;
	}
}
