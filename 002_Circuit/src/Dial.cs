/*
 * Draws a round dial that edits one numeric entry of a circuit element. Setting Info picks the
 * element, a scale and a starting angle. A touch on the center toggles the pin. A touch inside the
 * ring snaps the pointer toward it and starts a drag. While dragging, each timer tick writes
 * CurrentValue into the entry, passes the entry to the element and asks the circuit for a new
 * analysis. Draw lays the dial out at a fixed size on every call and prints the entry's name and
 * value to its right.
 */
using CrossGraphics;
using System;
using System.Drawing;
using Color = CrossGraphics.Color;
using Font = CrossGraphics.Font;

namespace Circuit
{
	public class Dial : CanvasContent
	{
		PointF _center;
		float _radius;
		/// <summary>
		/// Radii set by Measure. The mid disc of radius _midStartRadius and the inner back disc of
		/// radius _midEndRadius are drawn over the outer disc.
		/// </summary>
		float _midStartRadius;
		float _midEndRadius;

		/// <summary>
		/// A touch within this radius of the center toggles the pin instead of turning the dial.
		/// </summary>
		const float PinRadius = 18;
		bool _isPinned;

		CircuitElm _element;
		EditInfo _info;

		/// <summary>
		/// Holds the pointer angle in radians. DA is one of nine equal sectors of a full turn.
		/// </summary>
		struct DialValue
		{
			public double Angle;

			const double DA = Math.PI * 2 / 9;
			const double PI2 = Math.PI * 2;

			/// <summary>
			/// One sector of turn for each tenfold of the value.
			/// </summary>
			public static readonly double AngleFor1 = DA / Math.Log (10);
		}

		DialValue _lastDialValue;
		/// <summary>
		/// A power of ten near a third of the entry's larger bound, which scales the angle-to-value
		/// mapping.
		/// </summary>
		double _lastMagnitude;

		public event EventHandler EditElementClicked;

		/// <summary>
		/// Set when the range spans at least three magnitudes. In that case CurrentValue keeps the
		/// entry's own value, and the text uses SI prefixes.
		/// </summary>
		bool _largeChanges;
		bool _dragging;

		Color _highlightColor;
		Color _backColor;
		Color _midColor;
		Color _arrowColor;
		Color _pinColor;
		Color _clearColor = System.Drawing.Color.Transparent.ToXFColor ();

		Theme _theme;

		Font _font;
		Font _valfont;
		Font _nameFont;

		double _arrowPolyAngle;
		Polygon _arrowPoly;
		/// <summary>
		/// Half the angular width, in radians, of the highlight arc drawn around the pointer while
		/// dragging.
		/// </summary>
		const float HalfArrowAngle = 0.20943952f;

		public bool IsPinned {
			set {
				if (_isPinned != value) {
					_isPinned = value;
				}
			}
		}

		public Dial ()
		{
			_highlightColor = Theme.Dial.Highlight.ToXFColor ();
			_backColor = Theme.Dial.Back.ToXFColor ();
			_midColor = Theme.Dial.Mid.ToXFColor ();
			_arrowColor = Theme.Dial.Arrow.ToXFColor ();
			_pinColor = Theme.Dial.Pin.ToXFColor ();

			_font = new Font ("arial", 40);
			_valfont = new Font ("arial", 20);
			_nameFont = new Font ("arial", 40);

			// Each tick during a drag pushes the value into the element, so the circuit follows
			// the dial.
			TimerTick += (sender, e) => {
				if (_dragging) {
					SetValue ();
				}
			};
		}

		public EditInfo Info {
			set {
				// The dial turns the value of the element the entry belongs to.
				_element = value.Element;
				_info = value;

				var min = _info.FixedMin;
				var max = _info.FixedMax;
				var c = Math.Max (Math.Abs (min), Math.Abs (max));
				// With FixedMin 90 and FixedMax 100, c is 100, 0.3c is 30 and the magnitude is 10.
				// A zero c falls back to 1, so no log of zero is taken.
				_lastMagnitude = c > 0 ? Math.Pow (10, Math.Floor (Math.Log (c * 0.3, 10))) : 1;
				// Continuing the example, a span of 10 over 10 is 1, which is under 3, so the
				// angle sets the value. With FixedMin 0 and FixedMax 1000, the span is 10
				// magnitudes of 100, so the entry's own value is used.
				_largeChanges = Math.Abs (max - min) / _lastMagnitude >= 3;

				var sector = 0;
				switch (_info.Name) {
				case "Resistance":
					sector = 0;
					break;
				case "Capacitance":
					sector = 1;
					break;
				}
				// Each of the nine sectors covers 2π/9; a capacitance starts in sector 1, any
				// other entry in sector 0.
				_lastDialValue = new DialValue () { Angle = sector * (Math.PI * 2) / 9 };

				DisplayValue ();
			}
		}

		public string Caption { get; }

		/// <summary>
		/// The two Text objects are created once, and after that only their font and string change.
		/// </summary>
		void DisplayValue ()
		{
			if (Text == null) {
				Text = new Text (_font, _info.Name);
			} else {
				Text.Font = _font;
				Text.String = _info.Name;
			}

			if (ValueText == null) {
				ValueText = new Text (_valfont, CurrentValueDisplayText);
			} else {
				ValueText.Font = _valfont;
				ValueText.String = CurrentValueDisplayText;
			}
		}

		void BeginEditing ()
		{
			if (!_isPinned) {
				_dragging = true;
			}
		}

		void EndEditing ()
		{
			_dragging = false;
		}

		/// <summary>
		/// Writes the value into the entry and hands the entry to the element as edit index 0. The
		/// circuit is flagged for a new analysis before the text is refreshed.
		/// </summary>
		void SetValue ()
		{
			_info.Value = CurrentValue;
			_element.setEditValue (0, _info);
			_element.Circuit.SetNeedsAnalysis ();
			DisplayValue ();
		}

		double CurrentValue {
			get {
				double ret = _info.Value;
				if (!_largeChanges) {
					// The value grows exponentially with the angle:
					// exp(Angle/_lastMagnitude/AngleFor1) = 10^(Angle/(DA·_lastMagnitude)). With a
					// magnitude of 1, each sector multiplies the value by ten. The result is then
					// rounded to hundredths.
					ret = System.Math.Exp (_lastDialValue.Angle / _lastMagnitude * (1.0 / DialValue.AngleFor1));
					ret = System.Math.Round (ret * 100) / 100;
				}

				return ret;
			}
		}

		string CurrentValueDisplayText {
			get {
				string unitname = _info.UnitText;

				if (_largeChanges && CurrentValue > 0) {
					string[] siPrefix = { "p", "n", "µ", "m", "", "k", "M", "G", "T" };
					// Picks the prefix by powers of 1000, with the empty prefix at index 4. For
					// 4700, floor(1.22) + 4 = 5, which gives "k".
					int index = (int)Math.Floor (Math.Log (CurrentValue, 1000)) + 4;
					// The place of the second significant digit in the prefix's units: 0.1 for 4700.
					var scale = Math.Pow (10, (Math.Floor (Math.Log (CurrentValue, 10)) - 1) - 3 * (Math.Floor (Math.Log (CurrentValue, 1000))));

					// Converts to the prefix's units: 4700 / 1000 = 4.7.
					var val = CurrentValue / Math.Pow (1000, index - 4);

					if (_info.Name == "Inductance" || _info.Name == "Resistance" || _info.Name == "Capacitance") {
						// These quantities are shown to two significant digits.
						val = Math.Round (val / scale) * scale;
					}

					// The value is always printed with two decimals, so 4.7 shows as "4.70 k"
					// followed by the unit.
					string printableResultValue = String.Format ("{0:f2} {1}{2}", val, siPrefix [index], unitname);

					return printableResultValue;
				} else {
					string printableResultValue = String.Format ("{0:f2} {1}", CurrentValue, unitname);
					return printableResultValue;
				}
			}
		}

		#region TouchableView
		public override void TouchesBegan (CanvasTouch[] touches, CanvasKeys keys)
		{
			var point = touches [0].Location;

			var dx = point.X - _center.X;
			var dy = point.Y - _center.Y;

			if (dx * dx + dy * dy <= PinRadius * PinRadius) {
				TogglePin ();
			} else if (dx * dx + dy * dy <= _radius * _radius) {
				if (_dragging) {
					EndEditing ();
				} else {
					var angleGap = _lastDialValue.Angle - Math.Atan2 (dy, dx);
					var alpha = 10;
					// C# % keeps the sign, so the gap lies in (-2π, 2π) and the loop runs only for
					// a negative gap. Angle 1.0 with a touch at 1.1 gives a gap of -0.1, and
					// exp(-0.05) ≈ 0.95 > 0.85, so the gap becomes 0 and the pointer stays put. A
					// gap of -1.0 instead gets 2π added.
					for (angleGap = angleGap % (2 * Math.PI); angleGap < 0; angleGap += 2 * Math.PI) {
						if (angleGap < Math.PI * 0.5 && Math.Exp (-alpha / 2 * angleGap * angleGap) > 0.85) {
							angleGap = 0;
						}
					}
					// Any gap left over moves the pointer onto the touch angle, give or take whole
					// turns.
					_lastDialValue.Angle -= angleGap;
					BeginEditing ();
				}
			}
		}

		/// <summary>
		/// Ends the editing when the drag is over.
		/// </summary>
		/// <param name="touches">Touches.</param>
		public override void TouchesEnded (CanvasTouch[] touches)
		{
			EndEditing ();
		}

		/// <summary>
		/// Ends the dragging when the touch is lost.
		/// </summary>
		public override void TouchesCancelled (CanvasTouch[] touches)
		{
			EndEditing ();
		}
		#endregion

		#region UI
		void TogglePin ()
		{
			// Pinning during a drag ends the drag. BeginEditing also ignores touches while pinned,
			// so a pinned dial keeps its value.
			IsPinned = !_isPinned;
			if (_isPinned && _dragging)
				EndEditing ();
		}
		#endregion

		#region Theme
		public Theme Theme {
			set {
				if (_theme != value) {
					_theme = value;
					RefreshColors ();
				}
			}
		}

		void RefreshColors ()
		{
			IsDirty = true;
		}
		#endregion

		#region Drawing

		/// <summary>
		/// Fixed 200 by 200 layout, redone on every Draw.
		/// </summary>
		void Measure ()
		{
			Bounds = new RectangleF (0, 0, 200, 200);

			_center = Bounds.Center ();

			_radius = 80.0f;
			_midStartRadius = 60.0f;
			_midEndRadius = 40.0f;
		}

		public override void Draw (IGraphics g)
		{
			if (_info == null) {
				return;
			}

			Measure ();
			PointF center = _center;

			double minX = center.X - _radius;
			// The frame extends 10 units plus the caption's width past the dial, covering the text
			// drawn to the right.
			var iwidth = (_radius * 2) + 10f + Text.Width;

			Frame = new RectangleF (
				(float)minX,
				_center.Y - _radius,
				iwidth,
				_radius * 2
				);

			if (_dragging) {
				var from = _lastDialValue.Angle - HalfArrowAngle;
				var to = _lastDialValue.Angle + HalfArrowAngle;
				// An arc centred between the outer and mid radii, as thick as the gap between
				// them, lights up the ring around the pointer.
				g.DrawFullCircle (_center.X, _center.Y, (_radius + _midStartRadius) / 2, from, to, _highlightColor, _radius - _midStartRadius);
			}

			// The discs are drawn largest first, so each smaller one covers the middle of the one
			// before it.
			g.FillColor = _backColor;
			g.DrawOval (_center.X, _center.Y, _radius);

			g.FillColor = _midColor;
			g.DrawOval (_center.X, _center.Y, _midStartRadius);

			g.FillColor = _backColor;
			g.DrawOval (_center.X, _center.Y, _midEndRadius);

			g.FillColor = _pinColor;
			g.DrawOval (_center.X, _center.Y, PinRadius);

			if (_isPinned) {
				g.StrokeColor = _clearColor;
				g.StrokeThickness = 2;
				g.MoveTo (_center.X - PinRadius / 2, _center.Y - PinRadius / 2);
				g.LineTo (_center.X + PinRadius / 2, _center.Y + PinRadius / 2);
				g.MoveTo (_center.X - PinRadius / 2, _center.Y + PinRadius / 2);
				g.LineTo (_center.X + PinRadius / 2, _center.Y - PinRadius / 2);
				g.StrokePath ();
			}

			// The arrow is four points: a tip on the outer radius at the dial angle, base points
			// on the mid and inner radii π/18 behind it, and a fourth point on the mid radius π/10
			// past that base angle.
			_arrowPolyAngle = _lastDialValue.Angle - Math.PI / 18;
			if (_arrowPoly == null)
				_arrowPoly = new Polygon ();

			_arrowPoly.reset ();
			_arrowPoly.addPoint (_center.X + (int)(_midStartRadius * Math.Cos (_arrowPolyAngle)), _center.Y - (int)(_midStartRadius * Math.Sin (_arrowPolyAngle)));
			_arrowPoly.addPoint (_center.X + (int)(_radius * Math.Cos (_lastDialValue.Angle)), _center.Y - (int)(_radius * Math.Sin (_lastDialValue.Angle)));
			_arrowPoly.addPoint (_center.X + (int)(_midEndRadius * Math.Cos (_arrowPolyAngle)), _center.Y - (int)(_midEndRadius * Math.Sin (_arrowPolyAngle)));
			_arrowPoly.addPoint (_center.X + (int)(_midStartRadius * Math.Cos (_arrowPolyAngle + Math.PI / 10)), _center.Y - (int)(_midStartRadius * Math.Sin (_arrowPolyAngle + Math.PI / 10)));

			g.FillColor = _arrowColor;
			g.FillPolygon (_arrowPoly);

			var valueMeasure = g.StringSize (ValueText);
			var captionMeasure = g.StringSize (Text);

			// Reads _theme, so Theme must be set before the first Draw after Info is set.
			g.FillColor = _theme.LabelText.ToXFColor ();

			g.DrawString (Text, center.X + _radius + 5, _center.Y - captionMeasure.Height);
			g.DrawString (ValueText, center.X + _radius + 5, _center.Y);
		}
		#endregion
	}
}
