using CoreGraphics;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public partial class InspectorViewController
	{
		/// <summary>
		/// A value beside its name.
		/// </summary>
		partial class ValueCell
		{
			public ValueCell(EditInfo editInfo, double scale) : base(editInfo, scale)
			{
				valueLabel = new UILabel
				{
					TextColor = UIColor.White,
					Font = ControlPanel.LabelFont,
					Frame = new CGRect(nameLabel.Frame.Right + 8, 0, 0, Frame.Height),
				};
				AddSubview(valueLabel);
				ShowValue();
				editInfo.ValueUpdated += (s, e) => ShowValue();
			}

			void ShowValue() => valueLabel.Text = editInfo.StringValue;
		}

		/// <summary>
		/// Text beside its name, in the editor's font.
		/// </summary>
		partial class EditorCell
		{
			public EditorCell(EditInfo editInfo, double scale) : base(editInfo, scale)
			{
				valueLabel = new UILabel
				{
					TextColor = UIColor.White,
					Font = UIFont.FromName(EditorFontName, ControlPanel.LabelFont.PointSize),
					Frame = new CGRect(nameLabel.Frame.Right + 8, 0, 0, Frame.Height),
				};
				AddSubview(valueLabel);
				ShowValue();
				editInfo.ValueUpdated += (s, e) => ShowValue();
			}

			void ShowValue() => valueLabel.Text = editInfo.StringValue;
		}
	}
}
