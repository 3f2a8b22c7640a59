using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CrossGraphics;
using UIKit;

namespace Circuit {
    /// <summary>
    /// On-screen meter panel that shows readings for the selected circuit element.
    /// </summary>
    public class Multimeter : CanvasContent {
        public Color BackColor = Colors.Black;
        public Color TextColor = Colors.White;
        public Color BrightColor = Colors.White;
        readonly Font ButtonFont;
        readonly Font ValFont;
        readonly Font UnitsFont;
        readonly Font[] _labelFonts;

        /// <summary>
        /// Always resolves to the first entry, the larger regular label font.
        /// </summary>
        Font LabelFont {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _labelFonts[0];
        }

        public float VerticalPadding {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        public Multimeter (float fontScale = 1) {
			// Label fonts come in two sizes, each regular then bold: indexes 0 and 1 at 1.4 times
			// the system size, 2 and 3 at 1 times, all multiplied by fontScale.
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
			// Values are drawn at twice the system font size, bold; units and labels use smaller
			// sizes so the value stands out.
			ValFont = new Font (FontFamily.SystemFontOfSize (UIFont.SystemFontSize * 2 * fontScale, FontWeight.Bold));
			UnitsFont = new Font (FontFamily.SystemFontOfSize (UIFont.SystemFontSize * 1 * fontScale, FontWeight.Bold));
			ButtonFont = new Font (FontFamily.SystemFontOfSize (UIFont.ButtonFontSize * fontScale));
            // Kept so later layout can scale with the same factor the fonts were built with.
            _fontScale = fontScale;
            // The panel is never user-resizable; its size comes from its content.
            Sizeable = false;
		}
		float _fontScale;

        float _valFontHeight;
        float _labelFontHeight;
		float _unitsFontHeight;

		string[] _infos;
        int _infoCount;
        ScopeTrackRetentionPolicy?[] _scopeStates;
        Color[] _scopeColor;
		Color[] _brightScopeColor;
		float _lineHeight;
		bool _needsUnitsWidth;
		float _unitsWidth;
        float _desiredHeight;
        public float DesiredHeight { get => _desiredHeight; }

        Action<CircuitElm, int> _toggleScopeValue;
        CircuitElm _element;

        bool _fullRowSelect;
        bool _roundedBackground;

        public event Action<CircuitElm, int> ToggleScopeValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { }
        }

        public bool Sizeable { get; }

        public string Title { get; }

        public CircuitElm Element
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        public bool FullRowSelect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        List<HitRegion> _hitRegions;
        /// <summary>
        /// Maps a touched area back to the row index in the info list.
        /// </summary>
        class HitRegion {
            public int InfoIndex;
        }

        public bool RoundedBackground
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }
        float _revWidth;

        readonly object _graphicEntity;

        /// <summary>
        /// Each touch is handled on its own by location, so a multi-finger touch is handled once
        /// per finger.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TouchesBegan(CanvasTouch[] touches, CanvasKeys keys)
        {
            foreach (var t in touches)
            {
                TouchesBegan(t.Location);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void TouchesBegan(System.Drawing.PointF loc) {
        }

        bool _updateOnDraw;

        public bool UpdateOnDraw
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }


        bool _drawElementTitle;

        public bool DrawElementTitle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        string etitle;

        public string ElementTitle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        /// <summary>
        /// Label for the row that swaps the sign of the shown readings.
        /// </summary>
        const string ReversePolarityTitle = "Reverse Polarity";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Draw (IGraphics c) {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateScopeState () {
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Update () {
		}
	}
}
