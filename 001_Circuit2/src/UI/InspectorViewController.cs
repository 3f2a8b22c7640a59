/*
 * Lists the editable members of the elements selected in the editor's circuit as a column of
 * cells. OnSelectionChanged copies the circuit's selection and rebuilds the cells: one per edit
 * info found for each element, an editor cell for string members and a value cell otherwise. The
 * cells are stacked by sort order, member depth and name. A repeating main-loop timer from Start
 * refreshes every cell until Stop. The editor is held weakly, so Circuit reads null once it is
 * gone.
 */
using System;
using System.Linq;
using Circuit2.Elements;
using Circuit2.Views;
using CoreGraphics;
using Foundation;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.UI
{
	public partial class InspectorViewController : UIViewController
	{
		NSTimer timer;

		readonly WeakReference<EditorViewController> controller;
		/// <summary>
		/// Reads the editor's displayed layout as a circuit, or null when the editor has been
		/// collected.
		/// </summary>
		public Elements.Circuit Circuit => controller.TryGetTarget(out var editor) ? (Elements.Circuit) editor.DisplayedSurface.Layout : null;

		public InspectorViewController(EditorViewController controller)
		{
			this.controller = new WeakReference<EditorViewController>(controller);
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			View.BackgroundColor = new UIColor(0.125f, 1);

			Title = "Inspector";
		}

		public void Start()
		{
			timer = NSTimer.CreateRepeatingTimer(1 / 24.0, (t) => UpdateInfo());
			NSRunLoop.Main.AddTimer(timer, NSRunLoopMode.Common);
		}

		public void Stop()
		{
			timer.Invalidate();
			timer = null;
		}

		public void OnSelectionChanged()
		{
			// With no circuit the previous selection stays, and the cells are rebuilt from it.
			if(Circuit != null)
			{
				selectedElements = Circuit.SelectedElements;
			}
			RebuildUI();
		}

		void UpdateInfo()
		{
			if (inspectorCells != null)
			{
				foreach(var cell in inspectorCells)
				{
					cell.UpdateUI();
				}
			}
		}

		Element[] selectedElements;
		InspectorCell[] inspectorCells;

		void RebuildUI()
		{
			// A null selection yields no cells; an element with no edit info adds none.
			var editInfo = selectedElements != null ? selectedElements.SelectMany((arg) => EditInfo.Find(arg)).ToArray() : new EditInfo[0];
			var scale = (double) UIScreen.MainScreen.Scale;

			ClearUI(true);

			inspectorCells = editInfo.Select(
				(arg) => arg.Type == typeof(string) ? (InspectorCell) new EditorCell(arg, scale) : new ValueCell(arg, scale)).ToArray();

			foreach (var cell in inspectorCells)
			{
				View.AddSubview(cell);
			}

			UpdateUI();
		}

		void ClearUI(bool animated)
		{
			if (inspectorCells is null)
				return;

			foreach (var cell in inspectorCells)
			{
				cell.RemoveFromSuperview();
			}

			inspectorCells = null;
		}

		void UpdateUI()
		{
			// No selection asks for one, several give a shared title, and exactly one shows that
			// element's name.
			this.Title = selectedElements == null || selectedElements.Length == 0 ? "Select One Part" : selectedElements.Length != 1 ? "Multiple Parts Selected" : selectedElements[0].Name;

			if (inspectorCells == null)
				return;

			foreach (var cell in inspectorCells)
			{
				cell.UpdateUI();
			}

			// Ties in sort order fall to member depth, then to the localized name.
			var sorted = inspectorCells.OrderBy((cell) => cell.SortOrder).ThenBy((cell) => cell.MemberDepth).ThenBy((cell) => cell.LocalizedName).ToArray();

			UIView.Animate(0.125f, () =>
			{
				// Cells stack from just below the safe area at full width, each at its own height:
				// two 44-point cells put the second at top + 44.
				var top = View.SafeAreaInsets.Top;

				foreach(var sort in sorted)
				{
					sort.Frame = new CGRect(0, top, View.Bounds.Width, sort.Frame.Height);
					top += sort.Frame.Height;
				}
			});
		}
		
		abstract partial class InspectorCell : UIView
		{
			protected readonly EditInfo editInfo;
			protected readonly UILabel nameLabel;

			int desiredHeight;

			public EditInfo EditInfo => editInfo;
			public int SortOrder => editInfo.SortOrder;
			public int MemberDepth => editInfo.MemberDepth;
			public string LocalizedName => editInfo.LocalizedName;

			/// <summary>
			/// Setting it resizes the frame's height, keeping its location and width.
			/// </summary>
			public int DesiredHeight
			{
				set
				{
					desiredHeight = value;
					Frame = new CGRect(Frame.Location, new CGSize(Frame.Width, value));
				}
            }

			protected InspectorCell(EditInfo editInfo, double scale, double height = 44)
			{
				Scale = scale;

				this.editInfo = editInfo;

				nameLabel = new UILabel
				{
					Text = editInfo.LocalizedName + ":",
					TextColor = new UIColor(0.875f, 1.0f),
					Font = ControlPanel.LabelFont,
					TextAlignment = UITextAlignment.Right
				};

				// The label is as wide as its text and 44 points times the screen scale tall.
				nameLabel.Frame = new CGRect(0, 0, nameLabel.IntrinsicContentSize.Width, 44 * scale);

				AddSubview(nameLabel);

				DesiredHeight = (int) height;
			}

			public double Scale { get; }

			public virtual void UpdateUI()
			{
				var visible = EditInfo.EvaluateAvailability();
				Superview?.SendSubviewToBack(this);

				// Unavailable cells dim to 0.375 and stop taking touches; the animation runs only
				// when the alpha actually changes.
				var v = visible ? 1 : 0.375f;

				if(v != Alpha)
				{
					UIView.Animate(0.25, () => {
						Alpha = v;
						UserInteractionEnabled = visible;
					});
				}
				else
				{
					UserInteractionEnabled = visible;
				}
			}
		}
		
		partial class ValueCell : InspectorCell
		{
			protected readonly UILabel valueLabel;

			string lastText;

			public override void UpdateUI()
			{
				base.UpdateUI();
				// The value label is resized, to its text's width and the cell's height, only when
				// its text has changed since the last refresh.
				if(lastText != valueLabel.Text)
				{
					lastText = valueLabel.Text;
					valueLabel.Frame = new CGRect(valueLabel.Frame.X, 0, valueLabel.IntrinsicContentSize.Width, Frame.Height);
				}
			}
		}

		partial class EditorCell : InspectorCell
		{
			protected readonly UILabel valueLabel;

			public const string EditorFontName = "Menlo-Bold";

			string lastText;

			public override void UpdateUI()
			{
				base.UpdateUI();
				if(lastText != valueLabel.Text)
				{
					lastText = valueLabel.Text;
					valueLabel.Frame = new CGRect(valueLabel.Frame.X, 0, valueLabel.IntrinsicContentSize.Width, Frame.Height);
				}
			}
		}
	}
}
