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
        }

        void SetValue ()
        {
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
            /// DA is 40 degrees in radians (2π·40/360 ≈ 0.698).
            /// </summary>
            const double DA = 2 * Math.PI * 40 / 360;
            const double PI2 = 2 * Math.PI;

            /// <summary>
            /// Computed once when the type is first used; with Angle set directly to 1, this is
            /// 1.0.
            /// </summary>
            public static readonly double AngleFor1 = new DialValue { Angle = 1 }.Angle;
        }

        double CurrentValue => 0.0;

        void HandlePan (UIPanGestureRecognizer g)
        {

        }

        /// <summary>
        /// Half the arrow's spread, 12 degrees in radians (≈ 0.209).
        /// </summary>
        const float HalfArrowAngle = (float)(2 * Math.PI * 12 / 360);

        void Measure ()
        {
        }

        public override void Draw (CGRect rect)
        {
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
        }

        void DisplayValue ()
        {
        }

        void TextView_Changed (object sender, EventArgs e)
        {
        }
    }
}
