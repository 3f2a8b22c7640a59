/*
 * Lets code read the colour of any object that has one.
 */
using UIKit;

namespace Circuit2.Elements
{
	public interface IHasColor
	{
		UIColor Color { get; }
	}
}
