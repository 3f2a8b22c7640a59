using System;

namespace Circuit2.UI
{
	/// <summary>
	/// EventArgs subclass for drawing notifications.
	/// </summary>
	public class DrawingEventArgs : EventArgs
	{
	}
}
