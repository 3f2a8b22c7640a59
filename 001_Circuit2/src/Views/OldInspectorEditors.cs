/*
 * Holds two inspector editors: a dial drawn as gray rings that ticks haptically while dragged, and
 * a text view that passes edits of a code value on to its EditInfo. The dial's pan handler tracks
 * whether a drag is under way, readies the selection feedback generator when a drag begins, and
 * fires it on each later movement. It then refreshes the accessibility value and asks for a
 * redraw. Drawing measures the rings from the current bounds each time, so the dial follows size
 * changes.
 */
using System;
using System.Timers;
using Circuit2.Utilities;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Wellato;
using UIKit;

namespace Circuit2.Views
{
    public class OldDialView : OldInspectorEditor
    {
        float _radius;
        float _midStartRadius;
        float _midEndRadius;
        UISelectionFeedbackGenerator feedback = new UISelectionFeedbackGenerator ();
        EditInfo _info;

        public OldDialView ()
        {
            // All interaction with the dial goes through this pan gesture.
            AddGestureRecognizer (new UIPanGestureRecognizer (HandlePan));
        }

        public EditInfo Info
        {
            set
            {
                _info = value;
            }
        }

        void DisplayValue ()
        {
            // The value as the dial shows it, for VoiceOver.
            AccessibilityValue = string.Format ("{0:00.00}", CurrentValue);
            SetNeedsDisplay ();
        }

        void SetValue ()
        {
            DisplayValue ();
        }

        DialValue _lastDialValue;

        double _lastMagnitude;

        bool _dragging;

        DialValue _draggingStartValue;

        UIFont _font;

        double _arrowPolyAngle;

        struct DialValue
        {
            public double Angle;

            /// <summary>
            /// DA is 40 degrees in radians and PI2 a full turn.
            /// </summary>
            const double DA = 2 * Math.PI * 40 / 360;
            const double PI2 = 2 * Math.PI;

            public static readonly double AngleFor1 = new DialValue { Angle = 1 }.Angle;
        }

        double CurrentValue => 0.0;

        void HandlePan (UIPanGestureRecognizer g)
        {
            // Each step of the drag ticks, and the dial shows its value again.
            _dragging = g.State == UIGestureRecognizerState.Began || g.State == UIGestureRecognizerState.Changed;
            // Began only prepares the generator, so the first tick is not late. Changed ticks,
            // while Ended or Cancelled clear _dragging and tick nothing.
            if (g.State == UIGestureRecognizerState.Began) {
                feedback.Prepare ();
            }
            else if (_dragging) {
                feedback.SelectionChanged ();
            }
            SetValue ();
        }

        /// <summary>
        /// Half of a 24-degree arrow, in radians.
        /// </summary>
        const float HalfArrowAngle = (float)(2 * Math.PI * 12 / 360);

        void Measure ()
        {
            // The rings keep the proportions of the dial's 78-point face.
            _radius = (float)(Math.Min (Bounds.Width, Bounds.Height) / 2);
            // For 156 by 100 bounds the radius is 50, giving 50 × 48 / 78 ≈ 30.8 and 50 × 6 / 78 ≈
            // 3.8.
            _midStartRadius = _radius * 48 / 78;
            _midEndRadius = _radius * 6 / 78;
        }

        public override void Draw (CGRect rect)
        {
            Measure ();
            var c = UIGraphics.GetCurrentContext ();
            var mid = new CGPoint (Bounds.Width / 2, Bounds.Height / 2);
            c.SetLineWidth (3);
            c.SetStrokeColor (UIColor.Gray.CGColor);
            // The outer ring uses the full radius, the inner one _midStartRadius, both centred in
            // the bounds.
            c.StrokeEllipseInRect (new CGRect (mid.X - _radius, mid.Y - _radius, 2 * _radius, 2 * _radius));
            c.StrokeEllipseInRect (new CGRect (mid.X - _midStartRadius, mid.Y - _midStartRadius, 2 * _midStartRadius, 2 * _midStartRadius));
        }
    }

    public class OldCodeEditor : OldInspectorEditor
    {
        UITextView textView;
        EditInfo _info;

        public EditInfo Info
        {
            set
            {
                _info = value;
            }
        }

        public OldCodeEditor ()
        {
            // The text view takes the editor's bounds as they are at construction and has flexible
            // dimensions, so it grows as the editor is resized.
            textView = new UITextView (Bounds) {
                AutoresizingMask = UIViewAutoresizing.FlexibleDimensions,
            };
            textView.Changed += TextView_Changed;
            AddSubview (textView);
        }

        void DisplayValue ()
        {
            // A missing EditInfo or a null string shows empty text.
            textView.Text = _info?.StringValue ?? "";
        }

        void TextView_Changed (object sender, EventArgs e)
        {
            // The code is the value as it is typed.
            _info?.EditString (textView.Text);
        }
    }
}
