using System;
using UIKit;

namespace Circuit2.UI
{
	/// <summary>
	/// EventArgs subclass for touch notifications.
	/// </summary>
	public class TouchEventArgs : EventArgs
	{
		public UIEvent Event { get; }

		public UITouch Touch { get; }

		/// <summary>
		/// Where the touch is, in its view.
		/// </summary>
		public NGraphics.Point Location { get; }

		public TouchEventArgs (UIEvent evt, UITouch touch)
		{
			Event = evt;
			Touch = touch;
			var p = touch.LocationInView (touch.View);
			Location = new NGraphics.Point (p.X, p.Y);
		}
	}
}
