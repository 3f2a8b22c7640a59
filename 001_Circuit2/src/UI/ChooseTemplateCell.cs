/*
 * A collection view cell that shows a template's thumbnail above its title.
 */
using CoreGraphics;
using EasyLayout;
using Foundation;
using UIKit;

namespace Circuit2.UI
{
	public class ChooseTemplateCell : UICollectionViewCell
	{
		readonly UIImageView thumbnail = new UIImageView { ContentMode = UIViewContentMode.ScaleAspectFit, ClipsToBounds = true };
		readonly UILabel title = new UILabel { TextAlignment = UITextAlignment.Center };

		[Export("initWithFrame:")]
		public ChooseTemplateCell(CGRect frame) : base(frame)
		{
			ContentView.AddSubview(thumbnail);
			ContentView.AddSubview(title);
			// The thumbnail spans the full width from the top edge, and the 24-point title row
			// sits below it at the bottom, so the thumbnail's height is whatever the cell has
			// left.
			ContentView.ConstrainLayout(() =>
				thumbnail.Frame.Left == ContentView.Frame.Left &&
				thumbnail.Frame.Right == ContentView.Frame.Right &&
				thumbnail.Frame.Top == ContentView.Frame.Top &&
				title.Frame.Top == thumbnail.Frame.Bottom &&
				title.Frame.Left == ContentView.Frame.Left &&
				title.Frame.Right == ContentView.Frame.Right &&
				title.Frame.Bottom == ContentView.Frame.Bottom &&
				title.Frame.Height == 24);
		}

		public void BindItem(ChooseTemplateItem item)
		{
			title.Text = item.Item.Title;
			// The image is loaded from the path in ThumbnailUrl every time the cell is bound.
			thumbnail.Image = UIImage.FromFile(item.Item.ThumbnailUrl);
		}
	}
}
