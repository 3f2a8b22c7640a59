using System;
using CoreGraphics;
using UIKit;

namespace Circuit2.UI
{
	/// <summary>
	/// EventArgs subclass for drawing notifications.
	/// </summary>
	public class DrawingEventArgs : EventArgs
	{
		/// <summary>
		/// The whole view's size, and the part of it to draw again.
		/// </summary>
		public CGSize Size { get; }

		public CGRect DirtyRect { get; }

		/// <summary>
		/// Draws into the view's current graphics context.
		/// </summary>
		public NGraphics.ICanvas Context { get; }

		public DrawingEventArgs (CGSize size, CGRect dirtyRect)
		{
			Size = size;
			DirtyRect = dirtyRect;
			Context = new NGraphics.CGContextCanvas (UIGraphics.GetCurrentContext ());
		}
	}
}
