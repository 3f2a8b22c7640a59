/*
 * Builds an inspector for one target object: one editor per EditInfo found on it, stacked
 * vertically, centered and 15 points apart inside the scroll view. When the target raises
 * PropertyChanged, its EditInfo set is found again. The editors are rebuilt only if the ordered
 * list of pretty names changed, so plain value changes are left to each editor's own ValueUpdated
 * handling. Old editors are unbound before removal so their subscriptions are dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Circuit2.Utilities;
using Foundation;
using UIKit;

namespace Circuit2.UI
{
	public class StackInspectorViewController : ScrollViewController
	{
		readonly object target;
		readonly INotifyPropertyChanged targetn;
		readonly EditContext context;
		readonly double editWidth;

		EditInfo[] editInfos;

		IEnumerable<InspectorEditor> Editors {
			get {
				// The cast expects every arranged subview to be an InspectorEditor, which holds
				// because only CreateUI adds subviews.
				return stack.ArrangedSubviews.Cast<InspectorEditor> ();
			}
		}

		readonly UIStackView stack;

		public StackInspectorViewController (object target, EditContext context, double width)
		{
			this.target = target;
			targetn = target as INotifyPropertyChanged;
			this.context = context;
			editInfos = EditInfo.Find (target).ToArray ();
			editWidth = width;

			stack = new UIStackView {
				Alignment = UIStackViewAlignment.Center,
				Axis = UILayoutConstraintAxis.Vertical,
				Spacing = 15,
			};

			if (targetn != null) {
				targetn.PropertyChanged += HandleTargetPropertyChanged;
			}
		}

		void CreateUI ()
		{
			if (Editors.Any ()) {
				UnbindEditors ();
			}

			// Both calls are needed. RemoveArrangedSubview only stops the stack from arranging the
			// view, while RemoveFromSuperview takes it out of the view tree.
			foreach (var subview in stack.ArrangedSubviews) {
				stack.RemoveArrangedSubview (subview);
				subview.RemoveFromSuperview ();
			}

			foreach (var editInfo in editInfos) {
				stack.AddArrangedSubview (editInfo.CreateEditor (context, newWidth: editWidth));
			}
		}

		void HandleTargetPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			var ne = EditInfo.Find (target).ToArray ();
			// Names are compared in order, so any changed, added, removed or reordered property
			// triggers a rebuild, for example going from [A, B] to [A, C].
			if (!ne.Select (x => x.PrettyName).SequenceEqual (editInfos.Select (x => x.PrettyName))) {
				editInfos = ne;
				CreateUI ();
			}
		}

		void Unbind ()
		{
			if (targetn != null) {
				targetn.PropertyChanged -= HandleTargetPropertyChanged;
			}
			UnbindEditors ();
		}

		void UnbindEditors () {
			foreach (var editor in Editors) {
				editor.Unbind ();
			}
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			ScrollView.AddSubview (stack);
			// Editors are first built here, after the stack has joined the scroll view.
			CreateUI ();
		}
	}
}
