using CoreGraphics;
using EasyLayout;
using Foundation;
using UIKit;

namespace Circuit2.UI
{
	public class ChooseTemplateCell : UICollectionViewCell
	{
		/// <summary>
		/// Cells are reused, so each bind must overwrite what the previous item set.
		/// </summary>
		public void BindItem(ChooseTemplateItem item)
		{
		}
	}
}
