/*
 * A row whose value view is redrawn when the inspected property changes and takes the keyboard
 * when the row is selected. A change that arrives during editing ends the edit.
 */
using Circuit2.Utilities;
using CoreGraphics;
using UIKit;

namespace Circuit2.Views
{
	public partial class InspectorPropertyValueCell : InspectorCell
	{
		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
		}

		public override void OnSelected(OldInspectorViewController controller)
		{
			// Without a value view there is nothing to edit, so selecting the row does nothing.
			if (valueView != null)
			{
				BeginEditing();
			}
		}

		public override void OnTargetPropertyChanged(OldInspectorViewController controller, object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			ShowValue();
			if (IsEditing)
			{
				EndEditing();
			}
		}

		/// <summary>
		/// The view that shows the value; it takes the keys while the value is edited.
		/// </summary>
		protected UIView valueView;

		protected bool IsEditing { get; private set; }

		private void ShowValue()
		{
			valueView?.SetNeedsDisplay();
		}

		protected virtual void BeginEditing()
		{
			// IsEditing follows whether the view actually became first responder, so a view that
			// refuses leaves the row not editing.
			IsEditing = valueView.BecomeFirstResponder();
		}

		protected virtual void EndEditing()
		{
			valueView?.ResignFirstResponder();
			IsEditing = false;
		}
	}
}
