using System;

namespace Circuit2.UI
{
	/// <summary>
	/// EventArgs subclass for touch notifications.
	/// </summary>
	public class TouchEventArgs : EventArgs
	{
	}
}
