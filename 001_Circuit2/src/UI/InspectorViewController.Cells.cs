using CoreGraphics;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public partial class InspectorViewController
	{
		abstract partial class InspectorCell
		{
			/// <summary>
			/// A label right of the name that shows the value, and shows it again as it changes.
			/// </summary>
			protected UILabel AddValueLabel(UIFont font)
			{
				var label = new UILabel
				{
					TextColor = UIColor.White,
					Font = font,
					Frame = new CGRect(nameLabel.Frame.Right + 8, 0, 0, Frame.Height),
					Text = editInfo.StringValue,
				};
				AddSubview(label);
				editInfo.ValueUpdated += (s, e) => label.Text = editInfo.StringValue;
				return label;
			}
		}

		/// <summary>
		/// A value beside its name.
		/// </summary>
		partial class ValueCell
		{
			public ValueCell(EditInfo editInfo, double scale) : base(editInfo, scale)
			{
				valueLabel = AddValueLabel(ControlPanel.LabelFont);
			}
		}

		/// <summary>
		/// Text beside its name, in the editor's font.
		/// </summary>
		partial class EditorCell
		{
			public EditorCell(EditInfo editInfo, double scale) : base(editInfo, scale)
			{
				valueLabel = AddValueLabel(UIFont.FromName(EditorFontName, ControlPanel.LabelFont.PointSize));
			}
		}
	}
}
