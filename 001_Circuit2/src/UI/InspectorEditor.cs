/*
 * Base for the inspector's property editors: a stack view of fixed width and height bound to one
 * EditInfo, with an optional 26-point title row. Subclasses call BeginEditing when a gesture
 * starts, ContinueEditing on each change and EndEditing when it finishes. ContinueEditing cancels
 * any pending commit and schedules a new one 1/8 second later, so a commit runs only once changes
 * pause. While editing, ValueUpdated notifications are ignored so outside updates cannot overwrite
 * the user's change; otherwise UpdateUI reloads the view. Unbind releases the ValueUpdated
 * subscription.
 */
using System;
using System.Diagnostics;
using CLanguage.Editor;
using Circuit2.Utilities;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace Circuit2.UI
{
	public abstract class InspectorEditor : UIStackView
	{
		public static nfloat DefaultWidth = 270;
		protected static nfloat DefaultHeight = 44;
		public const string ValueFontName = "Menlo";
		protected static readonly UIFont ValueFont = UIFont.FromName (ValueFontName, 15);

		bool _wantsFullScreenWhenCompact = false;
		public bool WantsFullScreenWhenCompact {
			get {
				return _wantsFullScreenWhenCompact;
			}
			protected set {
				_wantsFullScreenWhenCompact = value;
			}
		}

		public EditInfo EditInfo { get; }

		public string ShortTitle => EditInfo.ShortTitle;

		/// <summary>
		/// On a compact screen an editor that wants it takes the whole screen, others part of it.
		/// </summary>
		public CompactPartialScreenSize CompactPreferredSizeClass => WantsFullScreenWhenCompact ? CompactPartialScreenSize.Full : CompactPartialScreenSize.Partial;
		protected bool IsEditing => editing;

		static readonly Selector commitEditSel = new Selector ("commitEdit");
		protected const double CommitThrottleSeconds = 1.0 / 8;
		readonly Stopwatch stopwatch;
		double lastCommitTime;
		bool editing;
		static readonly int titleHeight = 26;
		protected InspectorEditor (EditInfo editInfo, double width, double height, bool includeTitle) : base()
		{
			var title = editInfo.PrettyName;
			// A null or empty pretty name drops the title row, and its 26 points are not added to
			// the height.
			if (string.IsNullOrEmpty (title)) {
				includeTitle = false;
			}
			// For example, height 44 with a title becomes a fixed 70 points.
			var finalHeight = height + (includeTitle ? titleHeight : 0);
			WidthAnchor.ConstraintEqualTo ((nfloat)width).Active = true;
			HeightAnchor.ConstraintEqualTo ((nfloat)finalHeight).Active = true;
			// This subscription is released only by Unbind.
			editInfo.ValueUpdated += HandleValueUpdated;
			EditInfo = editInfo;
			if (includeTitle) {
				const double inset = 0;
				titleLabel = new TitleLabel (width - inset - inset, inset) {
					Text = title,
				};
				AddArrangedSubview (titleLabel);
			}
			stopwatch = new Stopwatch ();
			stopwatch.Start ();
		}

		public virtual void Unbind ()
		{
			EditInfo.ValueUpdated -= HandleValueUpdated;
		}

		void HandleValueUpdated (object sender, EventArgs e)
		{
			if (!editing) {
				UpdateUI ();
			}
		}

		protected void BeginEditing ()
		{
			if (!editing) {
				editing = true;
				// Drops any commit still scheduled from an earlier session before
				// EditInfo.BeginEdit runs.
				NSObject.CancelPreviousPerformRequest (this, commitEditSel, null);
				EditInfo.BeginEdit ();
			}
		}

		protected void ContinueEditing ()
		{
			// Changes made outside a BeginEditing and EndEditing session schedule nothing.
			if (!editing) {
				return;
			}
			NSObject.CancelPreviousPerformRequest (this, commitEditSel, null);
			// Changes at 0 s and 0.1 s each reschedule, so the commit runs once at about 0.225 s.
			PerformSelector (commitEditSel, null, CommitThrottleSeconds);
		}

		/// <summary>
		/// Exported under the selector name that ContinueEditing schedules, so the delayed perform
		/// can reach it.
		/// </summary>
		[Export("commitEdit")]
		protected void CommitEdit ()
		{
			EditInfo.Commit ();
		}

		protected void EndEditing ()
		{
			if (!editing) {
				return;
			}
			// The pending throttled commit is cancelled, and finishing the edit is left to
			// EditInfo.EndEdit.
			NSObject.CancelPreviousPerformRequest (this, commitEditSel, null);
			editing = false;
			EditInfo.EndEdit ();
		}

		bool pendingCommit = false;

		UILabel titleLabel;

		protected virtual void UpdateUI ()
		{
			if (titleLabel != null) {
				titleLabel.Text = EditInfo.PrettyName;
			}
		}

		class TitleLabel : UILabel
		{
			readonly nfloat width;

			public TitleLabel (double width, double inset)
			{
				this.width = (nfloat)width;
				Font = UIFont.SystemFontOfSize (UIFont.SmallSystemFontSize);
				TextAlignment = UITextAlignment.Center;
				ClipsToBounds = true;
				HeightAnchor.ConstraintEqualTo ((nfloat)titleHeight).Active = true;
				SetContentHuggingPriority (249, UILayoutConstraintAxis.Vertical);
			}
		}
	}

	public enum CompactPartialScreenSize
	{
		Partial,
		Full,
	}
}
