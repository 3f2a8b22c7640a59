using System;
using System.ComponentModel;
using Circuit2.Utilities;
using CoreGraphics;
using EasyLayout;
using UIKit;

namespace Circuit2.Views
{
	/// <summary>
	/// Base class for inspector rows. OnTargetPropertyChanged and OnSelected do nothing here unless
	/// a subclass overrides them.
	/// </summary>
	public abstract class InspectorCell : UITableViewCell
	{
		public string? Name
		{
			set
			{
			}
		}

		public int MemberDepth
		{
			set
			{
			}
		}

		public nfloat Height
		{
			set
			{
			}
		}

		public virtual void OnTargetPropertyChanged(OldInspectorViewController controller, object? sender, PropertyChangedEventArgs e)
		{
		}

		public virtual void OnSelected(OldInspectorViewController controller)
		{
		}
	}
}
