/*
 * Base for one row of a 3D inspector panel, plus a command row that runs an action when tapped.
 * Each cell is bound to an EditInfo. While presented, each Update call, optionally throttled by a
 * strobe interval, runs UpdateCell, LayoutIfNeeded and AddHitTargetsIfNeeded in that order.
 * UpdateCell sets Frame, and a changed Frame marks layout as needed. LayoutCell then marks hit
 * targets as needed, and the last step rebuilds a single hit box from the frame, so each step
 * works only when the step before changed something.
 */
using Circuit2.Utilities;

using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Foundation;
using UIKit;
using SceneKit;

using System.Reflection;
using Circuit2.Elements;
using CoreGraphics;

namespace Circuit2.UI
{
    public abstract partial class InspectorCellElement : Element
    {
        /// <summary>
        /// The member's index in the inspector's property list; InspectorElement uses it as the
        /// last sort key.
        /// </summary>
        public int MemberDepth
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Assigned by InspectorElement's grouping pass, counting up from 0 across all member
        /// cells.
        /// </summary>
        public int SortOrder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        CGRect frame;
        public CGRect Frame {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return frame; }
            // Only a real change sets needsLayout, so UpdateCell can assign the same frame on
            // every update without forcing a new layout each time.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                if (value != frame) {
                    frame = value;
                    needsLayout = true;
                }
            }
        }

        /// <summary>
        /// Fixed at construction to the inspector's DefaultWidth and the theme's list item height.
        /// </summary>
        public double Width { [MethodImpl(MethodImplOptions.NoInlining)] get; }
        public double Height { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        readonly EditInfo editInfo;
        readonly UITextAlignment alignment;

        public EditInfo EditInfo { [MethodImpl(MethodImplOptions.NoInlining)] get { return editInfo; } }
        public UITextAlignment Alignment { [MethodImpl(MethodImplOptions.NoInlining)] get { return alignment; } }

        bool isPresented;

        /// <summary>
        /// Time between refreshes, in the units of UpdateInfo.Time, taken from an InspectableStrobe
        /// attribute; zero, the default, refreshes on every Update.
        /// </summary>
        protected double UpdateInterval;
        double lastUpdateTime;

        /// <summary>
        /// 3 for a read-only property, 0 otherwise.
        /// </summary>
        protected readonly double downOffset;

        bool needsLayout;
        bool needsHitTargets;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected InspectorCellElement (InspectorElement inspector, EditInfo editInfo, UITextAlignment alignment)
        {
            this.editInfo = editInfo ?? throw new NullReferenceException (nameof(editInfo));
            this.alignment = alignment;
            // Cells without a member take the next number from the shared counter; member cells
            // use the member's hash, so two cells for the same member share an Id.
            Id = editInfo.Member == null ? EditInfo.NextId ++ : editInfo.Member.GetHashCode ();
            Width = InspectorElement.DefaultWidth;
            Height = Theme.Current.DefaultListItemHeight;
            if (EditInfo.Member != null) {
                // A strobe attribute both throttles Update and, for properties, refreshes the cell
                // on every ValueUpdated event, outside that throttle.
                var strobe = EditInfo.Member.GetCustomAttribute<InspectableStrobeAttribute> (inherit: true);
                if (strobe != null) {
                    UpdateInterval = strobe.Interval;
                    var prop = EditInfo.Member as PropertyInfo;
                    if (prop != null) {
                        EditInfo.ValueUpdated += (s, e) => { UpdateCell (); };
                    }
                }
            }
            if (EditInfo.Member is PropertyInfo && !(EditInfo.Member as PropertyInfo).CanWrite) {
                downOffset = 3;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Present (double presentationScale)
        {
            // OnPresented runs while isPresented is still false; Update does nothing until the
            // flag is set.
            OnPresented ();
            isPresented = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Dismiss ()
        {
            // The light is removed first. The fade, the 0.5 move along z and the hide then run one
            // after another, each taking the theme's animation duration. isPresented drops at
            // once, so Update stops while the animation is still playing.
            Node.Light = null;

            var a = new SCNAction[] {
                SCNAction.FadeOut (Theme.Current.DefaultAnimationDuration),
                SCNAction.MoveBy (0, 0, 0.5f, Theme.Current.DefaultAnimationDuration),
                SCNAction.Hide ()
            };
            Node.RunAction (SCNAction.Sequence (a));

            OnDismissed ();
            isPresented = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update (ref UpdateInfo info)
        {
            if (isPresented) {
                if (UpdateInterval > 0) {
                    var now = info.Time;
                    // Example: with an interval of 0.5 and the last refresh at 10.0, a call at
                    // 10.3 returns here and a call at 10.5 refreshes and records 10.5.
                    if (now - lastUpdateTime < UpdateInterval) {
                        return;
                    }
                    lastUpdateTime = now;
                }
                UpdateCell ();
                LayoutIfNeeded ();
                AddHitTargetsIfNeeded ();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateCell ()
        {
            // The cell fills its row.
            Frame = new CGRect (0, 0, Width, Height);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void LayoutCell ()
        {
            // The cell's hit targets follow its frame.
            needsHitTargets = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LayoutIfNeeded ()
        {
            if (needsLayout) {
                // Cleared before LayoutCell, so a frame change made during layout schedules one
                // more pass.
                needsLayout = false;
                LayoutCell ();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddHitTargetsIfNeeded ()
        {
            if (needsHitTargets) {
                needsHitTargets = false;
                // Old boxes are cleared so exactly one remains. Example: a frame of (0, 0, 4, 1)
                // gives a box centred at (2, 0.5, 0) measuring 4 by 1 by 0.1.
                ClearHitBoxes ();
                AddHitBox (new HitBox (new SCNVector3 ((float)Frame.GetMidX (), (float)Frame.GetMidY (), 0), new SCNVector3 ((float)Frame.Width, (float)Frame.Height, 0.1f)));
            }
        }
    }

    public partial class InspectorCommandElement : InspectorCellElement
    {
        readonly EditInfo editInfo;
        /// <summary>
        /// True while the current touch is over the cell.
        /// </summary>
        bool down;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Execute ()
        {
            // Without an action, a tap does nothing.
            if (EditInfo.ExecuteAction != null) {
                EditInfo.ExecuteAction (EditInfo, null, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TouchMoved (TouchEvent touch)
        {
            // Dragging off clears down and dragging back sets it again, so only a touch that ends
            // over the cell counts.
            down = HitTouch (touch);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TouchCancelled (TouchEvent touch)
        {
            down = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TouchEnded (TouchEvent touch)
        {
            // A touch that ends outside the cell cancels even if down was still set.
            if (!HitTouch (touch))
                down = false;
            if (down) {
                down = false;
                Execute ();
            }
        }
    }
}
