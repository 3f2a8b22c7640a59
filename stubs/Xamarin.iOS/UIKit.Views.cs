// Stand-in for Apple's UIKit as Xamarin.iOS names it (iOS is not on these machines): the views and
// controllers of the app's screens. Nothing is drawn; the views keep their state, collection views ask their
// data source for cells, and a tap on an item selects it and tells the controller, as iOS does.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace Foundation
{
	public class NSIndexPath : NSObject
	{
		public nint Section { get; private set; }

		public nint Row { get; private set; }

		public nint Item => Row;

		public static NSIndexPath FromRowSection (nint row, nint section) => new NSIndexPath { Row = row, Section = section };

		public static NSIndexPath FromItemSection (nint item, nint section) => FromRowSection (item, section);

		public override bool Equals (object obj) => obj is NSIndexPath p && p.Row == Row && p.Section == Section;

		public override int GetHashCode () => HashCode.Combine (Row, Section);
	}
}

namespace UIKit
{
	[Flags]
	public enum UIRectEdge { Bottom = 4, All = 15 }

	public enum UITextAlignment { Left, Center, Right }

	public enum UIViewContentMode { ScaleAspectFit }

	public partial class UIView
	{
		readonly List<NSLayoutConstraint> constraints = new List<NSLayoutConstraint> ();

		public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

		public UIViewContentMode ContentMode { get; set; }

		public bool ClipsToBounds { get; set; }

		public void AddConstraint (NSLayoutConstraint constraint) => constraints.Add (constraint);

		public void AddConstraints (NSLayoutConstraint[] constraints) => this.constraints.AddRange (constraints);

		/// <summary>
		/// A small layout engine: each active equality the view holds about an edge, the size or the
		/// centre of one of its descendants sets it from the view's bounds, a constant, or another
		/// view's frame (placed earlier); what a view's constraints leave open keeps its value.
		/// </summary>
		protected void ApplyConstraints ()
		{
			// Only constraints whose relation is Equal are applied in this stub, and there are no
			// priorities, whereas UIKit's Auto Layout also meets less-than-or-equal and
			// greater-than-or-equal constraints.
			var active = constraints.Where (c => c.Active && c.Relation == NSLayoutRelation.Equal && c.FirstItem is UIView v && v != this).ToArray ();
			if (active.Length == 0)
				return;
			for (var pass = 0; pass < 2; pass++) {
				foreach (var group in active.GroupBy (c => (UIView) c.FirstItem)) {
					var view = group.Key;
					var r = RectIn (view);
					nfloat? left = null, right = null, width = null, centerX = null, top = null, bottom = null, height = null, centerY = null;
					foreach (var c in group) {
						nfloat v = c.Constant;
						if (c.SecondItem is UIView other)
							v += c.Multiplier * Attribute (other == this ? Bounds : RectIn (other), c.SecondAttribute);
						switch (c.FirstAttribute) {
						case NSLayoutAttribute.Left: case NSLayoutAttribute.Leading: left = v; break;
						case NSLayoutAttribute.Right: case NSLayoutAttribute.Trailing: right = v; break;
						case NSLayoutAttribute.Width: width = v; break;
						case NSLayoutAttribute.CenterX: centerX = v; break;
						case NSLayoutAttribute.Top: top = v; break;
						case NSLayoutAttribute.Bottom: bottom = v; break;
						case NSLayoutAttribute.Height: height = v; break;
						case NSLayoutAttribute.CenterY: centerY = v; break;
						}
					}
					var (x, w) = Solve (r.X, r.Width, left, right, width, centerX);
					var (y, h) = Solve (r.Y, r.Height, top, bottom, height, centerY);
					var origin = view.Superview == this || view.Superview == null ? new CGPoint (x, y) : view.Superview.ConvertPointFromView (new CGPoint (x, y), this);
					view.Frame = new CGRect (origin, new CGSize (w, h));
				}
			}
		}

		CGRect RectIn (UIView view) =>
			view.Superview == this || view.Superview == null ? view.Frame : new CGRect (view.Superview.ConvertPointToView (view.Frame.Location, this), view.Frame.Size);

		static nfloat Attribute (CGRect r, NSLayoutAttribute a) => a switch {
			NSLayoutAttribute.Left or NSLayoutAttribute.Leading => r.Left,
			NSLayoutAttribute.Right or NSLayoutAttribute.Trailing => r.Right,
			NSLayoutAttribute.Top => r.Top,
			NSLayoutAttribute.Bottom => r.Bottom,
			NSLayoutAttribute.Width => r.Width,
			NSLayoutAttribute.Height => r.Height,
			NSLayoutAttribute.CenterX => r.GetMidX (),
			NSLayoutAttribute.CenterY => r.GetMidY (),
			_ => 0,
		};

		static (nfloat, nfloat) Solve (nfloat pos, nfloat size, nfloat? start, nfloat? end, nfloat? length, nfloat? center)
		{
			if (length.HasValue)
				size = length.Value;
			else if (start.HasValue && end.HasValue)
				size = end.Value - start.Value;
			else if (center.HasValue && (start.HasValue || end.HasValue))
				size = 2 * Math.Abs (center.Value - (start ?? end).Value);
			if (start.HasValue)
				pos = start.Value;
			else if (end.HasValue)
				pos = end.Value - size;
			else if (center.HasValue)
				pos = center.Value - size / 2;
			return (pos, size);
		}
	}

	public partial class UIViewController
	{
		public UIRectEdge EdgesForExtendedLayout { get; set; } = UIRectEdge.All;
	}

	public enum NSLayoutRelation { LessThanOrEqual = -1, Equal = 0, GreaterThanOrEqual = 1 }

	public enum NSLayoutAttribute { NoAttribute, Left, Right, Top, Bottom, Leading, Trailing, Width, Height, CenterX, CenterY }

	/// <summary>A constraint keeps what it says; the view that holds it places its descendants by it (ApplyConstraints).</summary>
	public class NSLayoutConstraint : NSObject
	{
		public static NSLayoutConstraint Create (NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, NSObject view2, NSLayoutAttribute attribute2, nfloat multiplier, nfloat constant) =>
			new NSLayoutConstraint { FirstItem = view1, FirstAttribute = attribute1, Relation = relation, SecondItem = view2, SecondAttribute = attribute2, Multiplier = multiplier, Constant = constant };

		public NSObject FirstItem { get; private set; }

		public NSLayoutAttribute FirstAttribute { get; private set; }

		public NSLayoutRelation Relation { get; private set; }

		public NSObject SecondItem { get; private set; }

		public NSLayoutAttribute SecondAttribute { get; private set; }

		public nfloat Multiplier { get; private set; }

		public nfloat Constant { get; set; }

		public bool Active { get; set; }
	}

	public class UILabel : UIView
	{
		public UILabel () { }

		public string Text { get; set; }

		public UIColor TextColor { get; set; }

		public UIFont Font { get; set; }

		public UITextAlignment TextAlignment { get; set; }
	}

	public class UIImageView : UIView
	{
		public UIImageView () { }

		public UIImage Image { get; set; }
	}

	public class UICollectionViewLayout : NSObject
	{
	}

	public class UICollectionViewFlowLayout : UICollectionViewLayout
	{
		public CGSize ItemSize { get; set; } = new CGSize (50, 50);

		public UIEdgeInsets SectionInset { get; set; }
	}

	public struct UIEdgeInsets
	{
		public nfloat Top;

		/// <summary>
		/// Only the top inset is kept in this stub; the left, bottom and right arguments are
		/// dropped, whereas UIKit's UIEdgeInsets keeps all four.
		/// </summary>
		public UIEdgeInsets (nfloat top, nfloat left, nfloat bottom, nfloat right) { Top = top; }

		public static readonly UIEdgeInsets Zero;
	}

	public class UICollectionReusableView : UIView
	{
		public UICollectionReusableView () { }

		public UICollectionReusableView (CGRect frame) : base (frame) { }
	}

	public class UICollectionViewCell : UICollectionReusableView
	{
		public UICollectionViewCell () { ContentView = new UIView (); AddSubview (ContentView); }

		public UICollectionViewCell (CGRect frame) : base (frame) { ContentView = new UIView (Bounds); AddSubview (ContentView); }

		public UIView ContentView { get; }

		public bool Selected { get; set; }
	}

	public class UICollectionViewDataSource : NSObject
	{
		public virtual nint NumberOfSections (UICollectionView collectionView) => 1;

		public virtual nint GetItemsCount (UICollectionView collectionView, nint section) => 0;

		public virtual UICollectionViewCell GetCell (UICollectionView collectionView, NSIndexPath indexPath) => null;
	}

	/// <summary>
	/// Asks its data source for a cell of each item when it loads its data; a tap on an item selects it and
	/// tells the controller that owns the view.
	/// </summary>
	public class UICollectionView : UIView
	{
		readonly Dictionary<string, Type> cellTypes = new Dictionary<string, Type> ();
		readonly List<NSIndexPath> selected = new List<NSIndexPath> ();
		readonly Dictionary<NSIndexPath, UICollectionViewCell> cells = new Dictionary<NSIndexPath, UICollectionViewCell> ();

		/// <summary>
		/// The layout argument is ignored in this stub, so no layout places or sizes the cells,
		/// unlike UIKit, where the collection view keeps the layout and lays out its cells by it.
		/// </summary>
		public UICollectionView (CGRect frame, UICollectionViewLayout layout) : base (frame) { }

		public UICollectionViewDataSource DataSource { get; set; }

		public bool AllowsSelection { get; set; } = true;

		internal UICollectionViewController Controller;

		public NSIndexPath[] IndexPathsForSelectedItems => selected.ToArray ();

		public void RegisterClassForCell (Type cellType, string reuseIdentifier) => cellTypes[reuseIdentifier] = cellType;

		public UICollectionReusableView DequeueReusableCell (string reuseIdentifier, NSIndexPath indexPath)
		{
			// Every call makes a new cell of the registered type with a fixed 50 by 50 frame,
			// whereas UIKit reuses cells that have gone off screen and sizes them as the layout
			// says.
			return (UICollectionViewCell) Activator.CreateInstance (cellTypes[reuseIdentifier], new CGRect (0, 0, 50, 50));
		}

		public nint NumberOfSections () => DataSource?.NumberOfSections (this) ?? 0;

		public nint NumberOfItemsInSection (nint section) => DataSource?.GetItemsCount (this, section) ?? 0;

		/// <summary>The cell shown for the item, made by the data source when the data was loaded.</summary>
		public UICollectionViewCell CellForItem (NSIndexPath indexPath)
		{
			if (cells.Count == 0)
				ReloadData ();
			return cells.TryGetValue (indexPath, out var c) ? c : null;
		}

		public void ReloadData ()
		{
			foreach (var c in cells.Values)
				c.RemoveFromSuperview ();
			cells.Clear ();
			for (nint s = 0; s < NumberOfSections (); s++)
				for (nint i = 0; i < NumberOfItemsInSection (s); i++) {
					var path = NSIndexPath.FromItemSection (i, s);
					var cell = DataSource.GetCell (this, path);
					cells[path] = cell;
					AddSubview (cell);
				}
		}

		public void SelectItem (NSIndexPath indexPath, bool animated, int scrollPosition)
		{
			if (!selected.Contains (indexPath))
				selected.Add (indexPath);
			if (CellForItem (indexPath) is UICollectionViewCell c)
				c.Selected = true;
		}

		/// <summary>What a tap on the item does: it becomes the selection and the controller hears of it.</summary>
		public void TapItem (NSIndexPath indexPath)
		{
			if (!AllowsSelection)
				return;
			selected.Clear ();
			SelectItem (indexPath, true, 0);
			Controller?.ItemSelected (this, indexPath);
		}
	}

	public class UICollectionViewController : UIViewController
	{
		public UICollectionViewController (UICollectionViewLayout layout)
		{
			CollectionView = new UICollectionView (UIScreen.MainScreen.Bounds, layout);
		}

		UICollectionView collectionView;

		public UICollectionView CollectionView {
			get => collectionView;
			set {
				collectionView = value;
				if (value != null)
					value.Controller = this;
			}
		}

		public override void LoadView () => View = CollectionView;

		public virtual void ItemSelected (UICollectionView collectionView, NSIndexPath indexPath) { }
	}

	public enum UITableViewStyle { Grouped }

	/// <summary>A list of rows; the controller that owns it hears of a row the user selects.</summary>
	public class UITableView : UIView
	{
		public UITableView (CGRect frame, UITableViewStyle style) : base (frame) { }
	}

	public class UITableViewCell : UIView
	{
		public UILabel TextLabel { get; } = new UILabel ();
	}

	public class UITableViewController : UIViewController
	{
		public UITableView TableView { get; set; }

		public virtual void RowSelected (UITableView tableView, NSIndexPath indexPath) { }
	}
}
