/*
 * A round dial that turns a pan gesture into a value between MinValue and MaxValue, at 40 degrees
 * (2π/9) per unit, offset by 90 degrees. DialValue converts between a value and an angle.
 * BeginDragging snapshots the current value as an angle. ContinueDragging derives a new angle from
 * the finger position, keeps it continuous across full turns and writes the clamped Value.
 * EditingBegan, Edited and EditingEnded bracket each drag, with Edited raised once per move. Draw
 * renders rings, an arc that shrinks as the value grows, a highlight stroke, a center dot, ticks
 * for small values and the value text.
 */
using System;
using System.Linq;

using UIKit;
using CoreGraphics;
using Foundation;
using NGraphics;
using ObjCRuntime;

namespace Circuit2.UI
{
	public class DialView : UIView
	{
		/// <summary>
		/// Ring radius in points, plus the two thresholds Draw uses to size the center dot.
		/// </summary>
		float _radius = 78;
		float _midStartRadius = 48;
		float _midEndRadius = 6;

		/// <summary>
		/// Plays haptic selection ticks while dragging.
		/// </summary>
		UISelectionFeedbackGenerator feedback;

		/// <summary>
		/// Angle of the last drag sample that passed the magnitude threshold. It is used to detect
		/// full-turn jumps and tenth-of-turn crossings.
		/// </summary>
		DialValue _lastDialValue;
		double _lastMagnitude = 0;

		public event EventHandler EditingBegan;
		public event EventHandler Edited;
		public event EventHandler EditingEnded;

		public double MinValue { set; get; } = 0;
		public double MaxValue { set; get; } = 4.5;
		public double MaxRadius { set; get; } = 22;

		public DialView (CGRect frame) : base (frame)
		{
			feedback = new UISelectionFeedbackGenerator ();
			AddGestureRecognizer (new UIPanGestureRecognizer (HandlePan));
		}

		public override bool CanBecomeFirstResponder => true;

		double _value = 4.5;

		/// <summary>
		/// Clamps into MinValue to MaxValue, so with the defaults 5 becomes 4.5 and -1 becomes 0.
		/// It then refreshes the spoken value and requests a redraw.
		/// </summary>
		public double Value {
			set {
				_value = Math.Max (Math.Min (value, MaxValue), MinValue);
				DisplayValue ();
				SetNeedsDisplay ();
			}
			get {
				return _value;
			}
		}

		/// <summary>
		/// Two integer digits and two decimals, so 3.2 reads as "03.20".
		/// </summary>
		void DisplayValue ()
		{
			// The value as the dial shows it, for VoiceOver.
			AccessibilityValue = string.Format ("{0:00.00}", Value);
		}

		void SetValue ()
		{
			DisplayValue ();
		}

		bool _dragging = false;
		DialValue _draggingStartValue;
		double _dragX;
		double _dragY;
		double _dragValue;

		/// <summary>
		/// Began, Changed, Cancelled and Ended are handled. Other states are ignored.
		/// </summary>
		void HandlePan (UIPanGestureRecognizer g)
		{
			var loc = g.LocationInView (this);
			switch (g.State) {
			case UIGestureRecognizerState.Began:
				BeginDragging (loc);
				break;
			case UIGestureRecognizerState.Changed:
				ContinueDragging (loc);
				break;
			case UIGestureRecognizerState.Cancelled:
			case UIGestureRecognizerState.Ended:
				EndDragging ();
				break;
			}
		}

		/// <summary>
		/// Both snapshots start at the current value's angle, so a value of 4.5 gives 4.5 * 40 + 90
		/// = 270 degrees.
		/// </summary>
		void BeginDragging (CGPoint loc)
		{
			_dragging = true;
			_dragX = loc.X;
			_dragY = loc.Y;
			_dragValue = Value;
			_draggingStartValue = new DialValue (this);
			_lastDialValue = new DialValue (this); 
			_lastMagnitude = 0;

			if (EditingBegan != null) {
				EditingBegan (this, EventArgs.Empty);
			}


			// Prepare readies the generator so the first selection tick plays without delay.
			feedback.Prepare ();
		}

		void ContinueDragging (CGPoint loc)
		{
			var magnitudeThresh = 0.5;

			var pt = new CGPoint (loc.X, loc.Y);
			// Horizontal offset of the start point from the view center. LocX is 78 * cos(angle),
			// so at 90 degrees it is 0 and ddx is minus half the width.
			var ddx = _draggingStartValue.LocX - this.Frame.Width / 2;

			// When that offset is larger than 88 points and the finger is moving right, the anchor
			// moves to the current touch. The start angle is then re-derived from the slope since
			// the last anchor and shifted into 0 to 2π, or set to 5π/2 when the value is 0.
			if (Math.Abs (ddx) > 88 && loc.X >= _dragX) {
				var r = Math.Atan ((_dragY - pt.Y) / (pt.X - _dragX));
				_dragX = pt.X;
				_dragY = pt.Y;
				_dragValue = r;
				if (Value == 0) {
					_dragValue = 5 * Math.PI / 2;
				}
				if (_dragValue < 0) {
					_dragValue += 2 * Math.PI;
				}
				_draggingStartValue.Angle = _dragValue;
				ddx = _draggingStartValue.LocX - this.Frame.Width / 2;
			}

			// d is the finger position relative to the view center, negated. It is built from the
			// start point on the ring plus the drag since the anchor, scaled by ddx / 88. Its
			// angle becomes the new dial angle and its length the distance from the center.
			var d = new CGPoint(
				        -(_draggingStartValue.LocX + ddx * (pt.X - _dragX) / 88 - this.Frame.Width / 2),
				        -(_draggingStartValue.LocY + + ddx * (pt.Y - _dragY) / 88 - this.Frame.Height / 2)
			        );
			// Built without an owner, so only Angle and Mag can be read. LocX and LocY need the
			// owner.
			var dialValue = new DialValue (Math.Atan2 (d.Y, -d.X));
			var magnitude = Math.Sqrt (d.X * d.X + d.Y * d.Y);

			// atan2 jumps by a full turn at its seam. A change of more than 0.7 turn (252 degrees)
			// is taken as that jump, and both angles are shifted back so the value moves smoothly.
			if (dialValue.Angle - _lastDialValue.Angle > Math.PI * 2 * 0.70) {
				_draggingStartValue.Angle -= Math.PI * 2;
				dialValue.Angle -= Math.PI * 2;
			}
			if (dialValue.Angle - _lastDialValue.Angle < -Math.PI * 2 * 0.70) {
				_draggingStartValue.Angle += Math.PI * 2;
				dialValue.Angle += Math.PI * 2;
			}

			var magThresh = 0.8;
			var magLo = 0.7;
			var magHi = 1.2;
			// Beyond 1.2 * 78 = 93.6 points from the center, the threshold for recording a sample
			// rises from 0.5 to 0.8.
			if (magnitude > _radius * magHi) {
				magnitudeThresh = magThresh;
			}

			var slow = 1.0;

			var currentValueMag = _draggingStartValue.Mag;
			// With slow at 1 this equals dialValue.Mag, which is (angle - 90°) / 40°. An angle of
			// 180 degrees gives 2.25.
			var valueMag = currentValueMag + (dialValue.Mag - _draggingStartValue.Mag) * slow;

			var newValue = valueMag;
			newValue = Math.Max (0, newValue);
			if (MaxValue > 0) {
				newValue = Math.Min (MaxValue, newValue);
			}

			// A finger within 0.7 * 78 = 54.6 points of the center snaps the value to 0.
			if (magnitude < _radius * magLo) {
				newValue = 0.0;
			}

			Value = newValue;
			SetValue ();
			SetNeedsDisplay ();

			if (magnitude > magnitudeThresh) {
				_lastMagnitude = 0;
				// Angles become fractions of a turn and are split into tenths. A haptic tick plays
				// when the tenth changes, so 0.34 and 0.41 turns fall in tenths 3 and 4. This
				// happens only when MaxValue is 4.5.
				var a = _lastDialValue.Angle / Math.PI / 2;
				var b = dialValue.Angle / Math.PI / 2;
				var ai = Math.Floor ((a % 1) / 0.1);
				var bi = Math.Floor ((b % 1) / 0.1);
				if (Math.Abs (ai - bi) != 0) {
					if (MaxValue == 4.5) {
						feedback.SelectionChanged ();
					}
				}
				_lastDialValue = dialValue;
			}
			else {
				_lastMagnitude = magnitude;
			}

			// Raised on every pan change, even when the value did not move.
			if (Edited != null) {
				Edited (this, EventArgs.Empty);
			}
		}

		void EndDragging ()
		{
			_dragging = false;

			if (EditingEnded != null) {
				EditingEnded (this, EventArgs.Empty);
			}
		}

		#region Drawing

		const float HalfArrowAngle = (float)(Math.PI/15);

		double _arrowPolyAngle = 0;

		UIFont _font;

		/// <summary>
		/// Value and angle are related by Angle = v * DA + π/2 and Mag = (Angle - π/2) / DA, with
		/// DA = 40 degrees.
		/// </summary>
		struct DialValue
		{
			public double Angle;

			const double DA = Math.PI*2/9;
			const double PI2 = Math.PI*2;

			public double LocX {
				get {
					return _owner._radius * Math.Cos (Angle);
				}
			}

			/// <summary>
			/// LocY is taken as the non-negative root, so it is never below zero whatever the
			/// angle.
			/// </summary>
			public double LocY {
				get {
					return Math.Sqrt (_owner._radius*_owner._radius - LocX*LocX);
				}
			}

			public double Mag {
				get {
					var n = Angle - Math.PI/2;
					return n/DA;
				}
			}

			public static readonly double AngleFor1 = DA/PI2;

			readonly DialView _owner;

			public DialValue(double angle)
			{
				_owner = null;
				Angle = angle;
			}

			public DialValue (DialView owner) : this ()
			{
				_owner = owner;
				var v = owner.Value;
				Angle = v*DA+Math.PI/2;
			}
		}

		public override void Draw (CGRect rect)
		{
			const double DA = Math.PI*2/9;
			const double PI2 = Math.PI*2;
			
			double v = Value;
			var center = new CGPoint (Frame.Width / 2, Frame.Height / 2);
			
			var radius = _radius;
			var tickColorWidth = 3f * _radius / 40;
			// tickSize grows with the square of the value. With MaxValue 4.5, v = 2.25 gives 0.25
			// * 78 = 19.5 and v = 4.5 gives 78.
			double tickSize = Math.Pow (v, 2) / (MaxValue * MaxValue) * _radius;

			var tickRadius = radius + 4;
			var tickStart = new CGPoint (tickRadius * Math.Cos (Math.PI / 2), tickRadius * Math.Sin (Math.PI / 2));

			var bounds = Frame;

			var c = UIGraphics.GetCurrentContext ();

			const float line_width = 3.0f;
			c.SetLineWidth (line_width);
			c.SetFillColor (UIColor.Clear.CGColor);
			c.FillRect (rect);
			CGPath path;

			UIColor colorFill;
			UIColor colorStroke;

			var dvalue = new DialValue (this);
			// Above 15 the highlight collapses to the 90-degree point. A zero value hides the
			// fill. Otherwise the highlight runs to the value's angle.
			if (tickSize > 15) {
				_arrowPolyAngle = Math.PI / 2;
				colorFill = UIColor.White;
				colorStroke = UIColor.Gray;
			}
			else if (v == 0) {
				colorFill = UIColor.Clear;
				colorStroke = UIColor.Clear;
				_arrowPolyAngle = Math.PI * 2;
			}
			else {
				const double maxIncreasingTickSize = 18.0;
				if (tickSize >= 0 && tickSize < maxIncreasingTickSize) {
					tickSize = Math.Min (tickSize, maxIncreasingTickSize);
				}
				else {
					tickSize = maxIncreasingTickSize + (tickSize - maxIncreasingTickSize) * (tickSize - maxIncreasingTickSize) / 18;
				}
				colorFill = UIColor.White;
				colorStroke = UIColor.LightGray;
				_arrowPolyAngle = dvalue.Angle;
			}

			// A wide translucent stroke on radius 82, from the 90-degree point to _arrowPolyAngle.
			// The 90-degree point is the bottom, because y grows downward.
			var tickPath = new CGPath ();
			tickPath.MoveToPoint (bounds.Width / 2 + tickStart.X, bounds.Height / 2 + tickStart.Y);
			tickPath.AddLineToPoint (bounds.Width / 2 + (nfloat)(tickRadius * Math.Cos (_arrowPolyAngle)), bounds.Height / 2 + (nfloat)(tickRadius * Math.Sin (_arrowPolyAngle)));
			c.SetLineWidth (28.0f);
			c.SetStrokeColor (UIColor.FromRGBA (0.68f, 0.85f, 0.9f, 0.5f).CGColor);
			c.AddPath (tickPath);
			c.StrokePath ();
			c.SetLineWidth (line_width);

			c.SetStrokeColor (colorStroke.CGColor);

			path = new CGPath ();
			var r = radius - tickColorWidth;
			// The arc ends DA * v short of a full turn, so v = 2.25 ends 90 degrees short and v =
			// 0 gives a full circle.
			path.AddArc (center.X, center.Y, r, (nfloat)(0 + Math.PI / 2), (nfloat)(PI2 - DA * v + Math.PI / 2), true);
			c.AddPath (path);
			c.ClosePath ();
			c.StrokePath ();

			c.SetStrokeColor (UIColor.FromHSBA (0.875f, 0.7f, 1.0f, 1.0f).CGColor);

			path = new CGPath ();
			// Two full rings, one at the dial radius and one 3 points outside it.
			path.AddArc (center.X, center.Y, radius, (nfloat)(0 + Math.PI / 2), (nfloat)(PI2 + Math.PI / 2), true);
			c.AddPath (path);
			c.ClosePath ();
			c.StrokePath ();

			c.SetStrokeColor (UIColor.FromHSBA (0.875f, 0.6f, 1.0f, 1.0f).CGColor);

			path = new CGPath ();
			path.AddArc (center.X, center.Y, radius + 3, (nfloat)(0 + Math.PI / 2), (nfloat)(PI2 + Math.PI / 2), true);
			c.AddPath (path);
			c.ClosePath ();
			c.StrokePath ();

			c.SetFillColor (UIColor.Clear.CGColor);

			// The center dot radius starts at half of tickSize and is capped at 6 below 48. For
			// example, tickSize 19.5 gives 9.75, which is drawn as 6.
			var midRadius = tickSize / 2;
			if (midRadius >= _radius) {
				midRadius = _radius;
			}
			if (midRadius >= _midStartRadius) {
				var frac = (midRadius - _midStartRadius) / (_radius - _midStartRadius);
				frac = Math.Min (1, Math.Max (0, frac));
				midRadius = frac * _radius;
			}
			else {
				midRadius = Math.Min (midRadius, _midEndRadius);
			}

			c.SetFillColor (colorFill.CGColor);
			c.FillEllipseInRect (new CGRect (center.X - midRadius, center.Y - midRadius, midRadius * 2, midRadius * 2));
			c.SetStrokeColor (UIColor.LightGray.CGColor);
			c.StrokeEllipseInRect (new CGRect (center.X - midRadius, center.Y - midRadius, midRadius * 2, midRadius * 2));

			// Draw ticks

			const double tickS = 3.3;
			// One tick pair per half unit, rounded. For v = 1.2, 2.4 + 0.5 truncates to 2.
			var numTicks = (int)(v / 0.5 + 0.5);

			// Ticks appear only while tickSize is below 15. Each pair is mirrored about the
			// vertical axis, and the pairs grow more saturated as i rises.
			if (tickSize < 15) {
				for (var i = 0; i < numTicks; i++) {
					var angle1 = DA * i;
					var x1 = bounds.Width / 2 + _radius - 3 + tickS * Math.Cos (angle1 + Math.PI / 2);
					var y1 = bounds.Height / 2 + _radius - 3 + tickS * Math.Sin (angle1 + Math.PI / 2);
					var angle2 = DA * i + DA / 2;
					var x2 = bounds.Width / 2 + (radius - tickColorWidth) * Math.Cos (angle2 + Math.PI / 2);
					var y2 = bounds.Height / 2 + (radius - tickColorWidth) * Math.Sin (angle2 + Math.PI / 2);
					var frac = i / 10.0;

					var x3 = bounds.Width / 2 + _radius - 3 + tickS * Math.Cos (PI2 - angle1 + Math.PI / 2);
					var y3 = bounds.Height / 2 + _radius - 3 + tickS * Math.Sin (PI2 - angle1 + Math.PI / 2);
					var x4 = bounds.Width / 2 + (radius - tickColorWidth) * Math.Cos (PI2 - angle2 + Math.PI / 2);
					var y4 = bounds.Height / 2 + (radius - tickColorWidth) * Math.Sin (PI2 - angle2 + Math.PI / 2);

					c.SetStrokeColor ((UIColor.FromHSBA (0.875f, (float)frac, 1.0f, 1.0f)).CGColor);

					path = new CGPath ();
					path.MoveToPoint (new CGPoint (x1, y1));
					path.AddLineToPoint (new CGPoint (x2, y2));
					c.AddPath (path);
					c.ClosePath ();
					c.StrokePath ();

					c.SetStrokeColor ((UIColor.FromHSBA (0.875f, (float)frac, 1.0f, 1.0f)).CGColor);

					path = new CGPath ();
					path.MoveToPoint (new CGPoint (x3, y3));
					path.AddLineToPoint (new CGPoint (x4, y4));
					c.AddPath (path);
					c.ClosePath ();
					c.StrokePath ();
				}
			}

			// The value text goes at y 32, just below the "Vdc" label at y 20.
			var s = string.Format ("{0:00.00}", v);
			var attrs = new UIStringAttributes ();
			attrs.Font = _font;
			attrs.ParagraphStyle = new NSMutableParagraphStyle {
				LineBreakMode = UILineBreakMode.Clip,
				Alignment = UITextAlignment.Center,
			};
			attrs.ForegroundColor = UIColor.Black;

			if (!string.IsNullOrEmpty (s))
				(new NSString (s)).DrawString (new CGRect (0, 32, Frame.Width, 23), attrs);
			s = string.Format ("Vdc");
			(new NSString (s)).DrawString (new CGRect (0, 20, Frame.Width, 23), attrs);
		}

		#endregion
	}
}
