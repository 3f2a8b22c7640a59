/*
 * Shows an inspector for any target object in a grouped table over a blur, and refreshes its cells
 * when the target reports a property change. Inspector keeps the target, takes the target's type
 * name as its title, and holds a list of sections. Each section holds a fixed array of cells, and
 * heights add up from cells to sections to the whole inspector. The controller listens to the
 * target's PropertyChanged only while it is on screen and passes each change to every cell on the
 * main thread. Selecting a row of type "File" opens a picker for netlist files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using CoreGraphics;
using UIKit;
using Circuit2;
using System.ComponentModel;

namespace Circuit2.Views
{
    public class OldInspectorViewController : UITableViewController
    {
        Inspector inspector;

        /// <summary>
        /// Prominent blur on iOS 10 and later, Light on earlier systems.
        /// </summary>
        readonly UIBlurEffect blurEffect = UIBlurEffect.FromStyle (UIDevice.CurrentDevice.CheckSystemVersion (10, 0) ? UIBlurEffectStyle.Prominent : UIBlurEffectStyle.Light);

        public object Target { get; }

        public OldInspectorViewController (object target, Circuit2.Utilities.EditContext context)
        {
            Target = target;
        }

        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();

            inspector = new Inspector ();
            // The inspector exists only once the view has loaded, so RowSelected and the
            // property-change handler rely on ViewDidLoad having run.
            inspector.Initialize (Target, null);

            var tableView = new UITableView (CGRect.Empty, UITableViewStyle.Grouped);
            TableView = tableView;

            // Replacing View after assigning TableView takes the table out of the visible
            // hierarchy, so it is added back above the blur view.
            View = new UIView (new CGRect (0, 0, 300, 100));
            View.AddSubview (new UIVisualEffectView (blurEffect) {
                Frame = View.Bounds,
                AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight,
            });
            // The table fills the container and resizes with it, as the blur view does.
            tableView.Frame = View.Bounds;
            tableView.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
            View.AddSubview (tableView);
        }

        public override void ViewDidAppear (bool animated)
        {
            base.ViewDidAppear (animated);

            var propertyChangedTarget = Target as INotifyPropertyChanged;
            if (propertyChangedTarget != null) {
                // This pairs with the removal in ViewDidDisappear, so the target's event does not
                // keep calling a controller that is off screen.
                propertyChangedTarget.PropertyChanged += Target_PropertyChanged;
            }
        }

        public override void ViewDidDisappear (bool animated)
        {
            base.ViewDidDisappear (animated);

            var propertyChangedTarget = Target as INotifyPropertyChanged;
            if (propertyChangedTarget != null) {
                propertyChangedTarget.PropertyChanged -= Target_PropertyChanged;
            }
        }

        public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
        {
            // The index path's section and row map directly onto Sections and Cells; an index
            // outside them throws.
            var cell = inspector.Sections[(int)indexPath.Section].Cells[indexPath.Row];

            // Only "File" rows act on selection; every other row type does nothing.
            switch (cell.RowType) {
            case "File": {
                    var openDialog = new Utilities.FileOpenDialog ();
                    openDialog.Filters.Add (new Wellato.UI.FilePickerFilter ("Netlist Files", ".net", ".txt"));
                    openDialog.ShowDialog (this);
                    break;
                }
            }
        }

        readonly object localPropertyChangedListenerLocker = new object ();

        void Target_PropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            // The lock serializes change events that arrive from different threads; it covers only
            // the check and the queuing, since the cells are updated later on the main thread.
            lock (localPropertyChangedListenerLocker) {
                // Events raised by any other object are ignored.
                if (sender != Target)
                    return;

                InvokeOnMainThread (() => {
                    foreach (var c in inspector.Sections.SelectMany (x => x.Cells)) {
                        c.OnTargetPropertyChanged (this, sender, e);
                    }
                });
            }
        }
    }

    public class Inspector
    {
        object target;
        string title;

        public readonly List<InspectorSection> Sections = new List<InspectorSection> ();

        public string Title
        {
            set { title = value; }
        }

        /// <summary>
        /// Each section's height is already the sum of its cells, e.g. sections with cells 44 + 44
        /// and 30 give 88 + 30 = 118.
        /// </summary>
        public double Height => Sections.Sum (x => x.Height);

        public void Initialize (object target, Utilities.EditContext context)
        {
            this.target = target;

            // The target must not be null, since GetType on null throws.
            Type type = target.GetType ();
            Title = type.Name;
        }
    }

    public partial class InspectorSection
    {
        public readonly string Name;

        public readonly InspectorCell[] Cells;

        public double Height => Cells.Sum (x => x.Height);

        public InspectorSection (IEnumerable<InspectorCell> cells)
        {
            // ToArray copies the cells once, so later changes to the source sequence leave the
            // section unchanged.
            Cells = cells.ToArray ();
        }
    }

    public class OldInspectorEditor : UIView
    {
        public OldInspectorEditor ()
        {
        }

        public OldInspectorEditor (CGRect frame) : base (frame)
        {
        }

        /// <summary>
        /// The base does nothing; subclasses override it to react to the target's changes.
        /// </summary>
        public virtual void OnTargetPropertyChanged (OldInspectorViewController controller, object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
