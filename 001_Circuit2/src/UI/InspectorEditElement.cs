/*
 * Editable inspector rows. A base tracks whether an editor was shown, and a text row mirrors
 * EditInfo.Value as 3D text, with bool, number, code and color variants built on it. The text row
 * rebuilds its SCNText only when the value's string changes, and centres the text vertically on
 * layout. Hittable follows EditInfo.CanEdit in each class, so rows that cannot be edited take no
 * touches. The bool row flips the stored value when tapped.
 */
using Circuit2.Utilities;

using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Foundation;
using UIKit;
using SceneKit;

using Circuit2.Elements;
using CoreGraphics;

namespace Circuit2.UI
{
    public abstract partial class InspectorEditElement : InspectorLabelledElement
    {
        public const string ValueFontName = "Menlo-Bold";

        /// <summary>
        /// Built once from ValueFontName at ValueHeight, which the labelled base's static
        /// constructor has set before this runs.
        /// </summary>
        protected static readonly UIFont ValueFont;

        //
        // Start to show the editor if the touch was down/tapped or if dragged
        //
        protected bool PresentFromTouchPoint;

        /// <summary>
        /// Set by OnTapped and cleared by OnDown and Dismiss; while true, TouchEnded passes on a
        /// touch even when it ends outside the cell.
        /// </summary>
        bool presentedEditor;
        bool down;

        protected readonly string initialStringValue;

        public override bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get { return EditInfo.CanEdit; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected InspectorEditElement (InspectorElement inspector, EditInfo editInfo) : base (inspector, editInfo, UITextAlignment.Left)
        {
            // The value's text as it was when the row was created.
            initialStringValue = editInfo.StringValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static InspectorEditElement ()
        {
            ValueFont = UIFont.FromName (ValueFontName, ValueHeight);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnDown ()
        {
            // Starts a new touch cycle: the editor flag is cleared and first responder is
            // requested.
            presentedEditor = false;
            DemandFirstResponder ();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TouchEnded (TouchEvent touch)
        {
            // A touch that ends outside the cell is dropped unless an editor was shown or
            // MacroEditor is presenting.
            if (HitTouch (touch) || presentedEditor || MacroEditor.IsPresenting) {
                base.TouchEnded (touch);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnTapped (TouchEvent touch)
        {
            presentedEditor = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Dismiss ()
        {
            base.Dismiss ();
            // The base fade runs first; the flag is cleared after it.
            presentedEditor = false;
        }
    }

    public partial class InspectorEditTextElement : InspectorEditElement
    {
        string presentedValue;
        readonly SCNText text;
        readonly SCNNode valueNode;

        public override bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get { return EditInfo.CanEdit; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorEditTextElement (InspectorElement inspector, EditInfo editInfo) : base (inspector, editInfo)
        {
            // presentedValue starts null, so even an empty value sets this text on the first
            // update.
            text = SCNText.Create (new NSString (""), 0);
            valueNode = AddValueNode (text, ValueFont, UIColor.Blue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void LayoutCell ()
        {
            base.LayoutCell ();

            // Example: with a row Height of 2, LabelHeight 1 and LabelValueMargin 0, the value
            // sits at Frame.Y + 0.5; x and z keep the offsets given when the node was added.
            valueNode.Position = new SCNVector3 (valueNode.Position.X, (float)(Frame.Y + (Height - LabelHeight) / 2 - LabelValueMargin / 2), valueNode.Position.Z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateCell ()
        {
            base.UpdateCell ();
            // A null value shows as an empty string.
            var value = EditInfo.Value?.ToString () ?? "";
            if (presentedValue != value) {
                presentedValue = value;
                text.String = new NSString (value);
            }
        }
    }

    public partial class InspectorEditBoolElement : InspectorEditTextElement
    {
        public override bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get { return EditInfo.CanEdit; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorEditBoolElement (InspectorElement inspector, EditInfo editInfo) : base (inspector, editInfo)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnTapped (TouchEvent touch)
        {
            // Only a bool value is flipped; for any other value the tap has no effect.
            if (EditInfo.Value is bool) {
                EditInfo.Value = !(bool)EditInfo.Value;
            }
        }
    }

    public partial class InspectorEditNumberElement : InspectorEditTextElement
    {
        public override bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get { return EditInfo.CanEdit; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorEditNumberElement (InspectorElement inspector, EditInfo editInfo) : base (inspector, editInfo)
        {
        }
    }

    public partial class InspectorEditCodeElement : InspectorEditTextElement
    {
        public override bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get { return EditInfo.CanEdit; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorEditCodeElement (InspectorElement inspector, EditInfo editInfo) : base (inspector, editInfo)
        {
        }
    }

    public partial class InspectorEditColorElement : InspectorEditTextElement
    {
        public override bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get { return EditInfo.CanEdit; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorEditColorElement (InspectorElement inspector, EditInfo editInfo) : base (inspector, editInfo)
        {
        }
    }
}
