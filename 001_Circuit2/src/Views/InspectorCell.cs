/*
 * An abstract table cell for one inspector row. It sets the row's label, nesting depth and height,
 * and gives subclasses hooks for when the inspected property changes and when the row is selected.
 */
using System;
using System.ComponentModel;
using Circuit2.Utilities;
using CoreGraphics;
using EasyLayout;
using UIKit;

namespace Circuit2.Views
{
	public abstract class InspectorCell : UITableViewCell
	{
		public string? Name
		{
			set
			{
				TextLabel.Text = value;
			}
		}

		public int MemberDepth
		{
			set
			{
				memberDepth = value;
			}
		}

		public nfloat Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		int memberDepth;
		/// <summary>
		/// Rows start 44 points high, UIKit's standard row height.
		/// </summary>
		nfloat height = 44;

		/// <summary>
		/// What kind of value the row holds ("File" for a file's name).
		/// </summary>
		public string RowType { get; set; }

		public virtual void OnTargetPropertyChanged(OldInspectorViewController controller, object? sender, PropertyChangedEventArgs e)
		{
		}

		public virtual void OnSelected(OldInspectorViewController controller)
		{
		}
	}
}
