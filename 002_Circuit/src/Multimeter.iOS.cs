/*
 * Draws a panel of readings for one circuit element on an iOS canvas and lets a touch switch a
 * reading's scope track. Update takes the element's meter lines that contain '=', notes which of
 * them a scope track already shows and asks for a redraw. Draw measures the fonts, paints the
 * background and each row, and records each row's rectangle as a hit region. TouchesBegan tests
 * those regions, so touches do nothing until a Draw has run, and a toggle reads the scope marks
 * again before the next redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CrossGraphics;
using UIKit;

namespace Circuit {
    public class Multimeter : CanvasContent {
        public Color BackColor = Colors.Black;
        public Color TextColor = Colors.White;
        public Color BrightColor = Colors.White;
        readonly Font ButtonFont;
        readonly Font ValFont;
        readonly Font UnitsFont;
        /// <summary>
        /// Regular and bold label fonts at 1.4 times the system size, then regular and bold at the
        /// system size; index 0 labels the rows and index 1 draws the title.
        /// </summary>
        readonly Font[] _labelFonts;

        Font LabelFont {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _labelFonts[0];
        }

        public float VerticalPadding {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _verticalPadding = value; SetNeedsDisplay(); }
        }
        /// <summary>
        /// Space above and below each line of text; it counts twice in every row height.
        /// </summary>
        float _verticalPadding = 4;

        /// <summary>
        /// fontScale multiplies every font size.
        /// </summary>
        public Multimeter (float fontScale = 1) {
			_labelFonts = new Font [] {
				new Font(FontFamily.SystemFontOfSize(
					UIFont.SystemFontSize * 1.4f * fontScale, FontWeight.Regular)),
				new Font(FontFamily.SystemFontOfSize(
					UIFont.SystemFontSize * 1.4f * fontScale, FontWeight.Bold)),
				new Font(FontFamily.SystemFontOfSize(
					UIFont.SystemFontSize * 1f * fontScale, FontWeight.Regular)),
				new Font(FontFamily.SystemFontOfSize(
					UIFont.SystemFontSize * 1f * fontScale, FontWeight.Bold)),
			};
			// Values are bold at twice the system size, the largest text in a row.
			ValFont = new Font (FontFamily.SystemFontOfSize (UIFont.SystemFontSize * 2 * fontScale, FontWeight.Bold));
			UnitsFont = new Font (FontFamily.SystemFontOfSize (UIFont.SystemFontSize * 1 * fontScale, FontWeight.Bold));
			ButtonFont = new Font (FontFamily.SystemFontOfSize (UIFont.ButtonFontSize * fontScale));
            _fontScale = fontScale;
            Sizeable = false;
		}
		float _fontScale;

        float _valFontHeight;
        float _labelFontHeight;
		float _unitsFontHeight;

		string[] _infos;
        int _infoCount;
        /// <summary>
        /// One entry per reading: Retain when a scope track shows it and null otherwise. Draw marks
        /// only the rows whose entry is set.
        /// </summary>
        ScopeTrackRetentionPolicy?[] _scopeStates;
        Color[] _scopeColor;
		Color[] _brightScopeColor;
		float _lineHeight;
		/// <summary>
		/// Set by each Update, so the next Draw measures "mW" in the units font once and uses that
		/// width for the unit column of every row.
		/// </summary>
		bool _needsUnitsWidth;
		float _unitsWidth;
        /// <summary>
        /// Height all rows need, worked out in Draw.
        /// </summary>
        float _desiredHeight;
        public float DesiredHeight { get => _desiredHeight; }

        /// <summary>
        /// Handlers get the element and the value index (0, 1 or 2) of the touched row.
        /// </summary>
        Action<CircuitElm, int> _toggleScopeValue;
        CircuitElm _element;

        bool _fullRowSelect;
        bool _roundedBackground;

        public event Action<CircuitElm, int> ToggleScopeValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { _toggleScopeValue += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { _toggleScopeValue -= value; }
        }

        public bool Sizeable { get; }

        public string Title { get; private set; }

        public CircuitElm Element
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _element = value; Update(); }
        }

        public bool FullRowSelect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _fullRowSelect = value; SetNeedsDisplay(); }
        }

        /// <summary>
        /// Row rectangles from the last Draw, in reading order; Draw replaces the list each time.
        /// </summary>
        List<HitRegion> _hitRegions;
        class HitRegion {
            public int InfoIndex;
            public System.Drawing.RectangleF Frame;
        }

        public bool RoundedBackground
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _roundedBackground = value; SetNeedsDisplay(); }
        }
        float _revWidth;

        readonly object _graphicEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TouchesBegan(CanvasTouch[] touches, CanvasKeys keys)
        {
            // Each touch is tested on its own.
            foreach (var t in touches)
            {
                TouchesBegan(t.Location);
            }
        }

        /// <summary>
        /// A touch on a row of a value the scope can show toggles it there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void TouchesBegan(System.Drawing.PointF loc) {
            // With no element or no Draw yet, there are no rows to hit.
            if (_element == null || _hitRegions == null)
                return;
            foreach (var r in _hitRegions) {
                // Only voltage, current and power rows react, and the first row that contains the
                // point ends the search.
                if (r.Frame.Contains(loc) && ValueIndex(_infos[r.InfoIndex]) >= 0) {
                    _toggleScopeValue?.Invoke(_element, ValueIndex(_infos[r.InfoIndex]));
                    // The marks are read again after the handler runs, so the redraw shows any
                    // track change the handler made.
                    UpdateScopeState();
                    SetNeedsDisplay();
                    return;
                }
            }
        }

        /// <summary>
        /// The value of the element a reading shows, as a scope track takes it (0 voltage, 1
        /// current, 2 power), or -1 when it shows another.
        /// </summary>
        static int ValueIndex(string info) {
            // The name is the trimmed text before the first '='. For example, "I = 2 mA" gives "I"
            // and index 1, while a null reading gives an empty name and -1.
            var name = info == null ? "" : info.Split('=')[0].Trim();
            return name == "Vd" || name == "V" ? 0 : name == "I" ? 1 : name == "P" ? 2 : -1;
        }

        /// <summary>
        /// When set, each Draw calls Update first, so values stay current without separate Update
        /// calls.
        /// </summary>
        bool _updateOnDraw;

        public bool UpdateOnDraw
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _updateOnDraw = value; }
        }


        bool _drawElementTitle;

        public bool DrawElementTitle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _drawElementTitle = value; SetNeedsDisplay(); }
        }

        /// <summary>
        /// Overrides the element's description as the title; when null, Update uses
        /// LocalizedDescriptionText.
        /// </summary>
        string etitle;

        public string ElementTitle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { etitle = value; Update(); }
        }

        const string ReversePolarityTitle = "Reverse Polarity";

        /// <summary>
        /// The element's title, then a row for each reading: its name, its number large and its
        /// unit, and the colour of the scope track that shows it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Draw (IGraphics c) {
            if (_updateOnDraw)
                Update ();
            var b = Bounds;
            // Heights come from sample glyphs on every Draw. Row height is the taller of value and
            // label plus padding on both sides, so 24 and 17 with padding 4 give 32.
            _valFontHeight = c.MeasureString ("0", ValFont).Height;
            _labelFontHeight = c.MeasureString ("M", LabelFont).Height;
            _unitsFontHeight = c.MeasureString ("M", UnitsFont).Height;
            _lineHeight = Math.Max (_valFontHeight, _labelFontHeight) + 2 * _verticalPadding;
            if (_needsUnitsWidth) {
                _unitsWidth = c.MeasureString ("mW", UnitsFont).Width;
                _needsUnitsWidth = false;
            }
            // A drawn title takes one more row. For example, three readings and a title at row
            // height 32 give 128.
            var rows = _infoCount + (_drawElementTitle ? 1 : 0);
            _desiredHeight = rows * _lineHeight;
            // The background covers at least the desired height, even past the bounds when they
            // are shorter.
            var back = new System.Drawing.RectangleF (b.X, b.Y, b.Width, Math.Max (b.Height, _desiredHeight));
            if (_roundedBackground)
                c.DrawAndFillRoundedRectangle (BackColor, BackColor, back, 8);
            else
                c.DrawAndFillRectangle (BackColor, BackColor, back);
            _hitRegions = new List<HitRegion> ();
            var y = b.Y;
            if (_drawElementTitle) {
                c.DrawAndFillTextLine (Title ?? "", b.X + 8, y + _verticalPadding, b.Width - 16, _labelFonts[1], BrightColor, Color.Clear);
                y += _lineHeight;
            }
            for (int i = 0; i != _infoCount; i++) {
                // "P = 1.5 mW" splits into label "P", value "1.5" and unit "mW" at the last space;
                // a value with no space keeps all its text and gets an empty unit.
                var parts = _infos[i].Split ('=');
                var label = parts[0].Trim ();
                var value = parts.Length > 1 ? parts[1].Trim () : "";
                var unit = "";
                int sp = value.LastIndexOf (' ');
                if (sp > 0) {
                    unit = value.Substring (sp + 1);
                    value = value.Substring (0, sp);
                }
                var row = new System.Drawing.RectangleF (b.X, y, b.Width, _lineHeight);
                // A reading with a track gets a mark in its colour: a strip 6 wide at the left, or
                // the whole row drawn with a copy of the colour at alpha 64 when FullRowSelect is
                // set.
                if (_scopeStates != null && _scopeStates[i] != null) {
                    var mark = _fullRowSelect ? row : new System.Drawing.RectangleF (b.X, y, 6, _lineHeight);
                    c.DrawAndFillRectangle (_scopeColor[i], _fullRowSelect ? _scopeColor[i].WithAlpha (64) : _scopeColor[i], mark);
                }
                c.DrawAndFillTextLine (label, b.X + 12, y + _verticalPadding, 0, LabelFont, TextColor, Color.Clear);
                // Values are right-aligned and end 6 points before a unit column that is
                // _unitsWidth wide and sits 12 from the right edge, so numbers line up from row to
                // row.
                var vw = c.MeasureString (value, ValFont).Width;
                c.DrawAndFillTextLine (value, b.Right - 12 - _unitsWidth - 6 - vw, y + _verticalPadding, 0, ValFont, BrightColor, Color.Clear);
                // The unit is moved down by the difference of the two font heights, so its bottom
                // lines up with the value's.
                c.DrawAndFillTextLine (unit, b.Right - 12 - _unitsWidth, y + _verticalPadding + _valFontHeight - _unitsFontHeight, 0, UnitsFont, TextColor, Color.Clear);
                // The hit region is the full row, whatever the mark style.
                _hitRegions.Add (new HitRegion { InfoIndex = i, Frame = row });
                y += _lineHeight;
            }
        }

        /// <summary>
        /// Which readings a scope of the circuit shows, and in what colour.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateScopeState () {
            // The arrays are rebuilt on each call at the current reading count, so their indexes
            // match _infos.
            _scopeStates = new ScopeTrackRetentionPolicy?[_infoCount];
            _scopeColor = new Color[_infoCount];
            _brightScopeColor = new Color[_infoCount];
            // Tracks of every scope in the element's circuit; with no element or no circuit the
            // list is empty and no row gets a mark.
            var tracks = _element?.Circuit?.Scopes.SelectMany (s => s.Plots).ToList () ?? new List<ScopeTrack> ();
            for (int i = 0; i != _infoCount; i++) {
                var k = ValueIndex (_infos[i]);
                // The first track that reads this same element at this row's value index is taken.
                var t = tracks.FirstOrDefault (x => x.Expression is ElementValueExpression e && e.Element == _element && e.ValueIndex == k);
                if (t == null)
                    continue;
                _scopeStates[i] = ScopeTrackRetentionPolicy.Retain;
                _scopeColor[i] = t._color;
                // An opaque copy of the track colour.
                _brightScopeColor[i] = t._color.WithAlpha (255);
            }
		}

		/// <summary>
		/// Reads the element's readings again: the meter lines it gives, each "name = value unit".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Update () {
			// An explicit ElementTitle takes precedence over the element's description.
			Title = etitle ?? _element?.LocalizedDescriptionText;
			// Only non-null lines that contain '=' count as readings; with no element there are
			// none.
			_infos = _element == null ? new string[0] : _element.MeterInfos.Where (s => s != null && s.Contains ('=')).ToArray ();
			_infoCount = _infos.Length;
			_needsUnitsWidth = true;
			UpdateScopeState ();
			SetNeedsDisplay ();
		}
	}
}
