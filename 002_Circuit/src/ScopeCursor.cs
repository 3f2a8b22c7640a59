/*
 * ScopeCursor reads every track at one sample index and draws a row of boxes at the top of the
 * graph. The first box holds a dot; when the history mask is nonzero, one box per track follows
 * with its colour, a trigger mark and its value. Update must run before Draw, because it sizes the
 * boxes to the tracks and fills each with its track and the value at the index. DrawBox lays the
 * boxes out left to right by summing the widths of those before. ScopeCursorBox holds one track's
 * reading.
 */
using System.Drawing;

using CrossGraphics;

using Color = CrossGraphics.Color;
using Font = CrossGraphics.Font;

namespace Circuit
{
    public class ScopeCursorBox
    {
        public ScopeTrack Track;
        public double Value;
        public double TrackValue;
        public float DesiredY;
        public bool Dragging;

        public float Top { get; }
        public float Bottom { get; }

        public bool FlexiblePosition { get; }

        public ScopeCursorBox()
        {
        }
    }

    public class ScopeCursor
    {
        /// <summary>
        /// Bit mask with one bit per track. A nonzero mask draws the track boxes, and each set bit
        /// shrinks the box height further.
        /// </summary>
        uint _history;
        uint _index;

        static readonly ScopeCursorBox[] noScopeCursorBoxes = new ScopeCursorBox[0];
        ScopeCursorBox[] _boxes = new ScopeCursorBox[0];

        Color _color = new Color(255, 64, 64);

        Color _triggerIconColor = new Color(64, 255, 64);
        Color _boxBackColor = new Color(255, 255, 255);
        Color _textColor = new Color(10, 10, 10);

        static Font LabelFont = Font.SystemFont(20);

        const float pad = 4;

        public const float BoxHeight = 22;
        const float marg = 8f;

        const int TriggerIconWidth = 10;

        public uint TimeIndex { get { return _index; } }

        int drawBoxCount;

        public void Update(ScopeTrack[] tracks, uint nowIndex, uint history)
        {
            _history = history;
            _index = nowIndex;

            // The boxes are kept while the track count is unchanged, so a box keeps its Dragging
            // state; a new count rebuilds them all.
            if (_boxes.Length != tracks.Length)
                _boxes = new ScopeCursorBox[tracks.Length];
            for (var i = 0; i != tracks.Length; i++) {
                var track = tracks[i];
                if (_boxes[i] == null) {
                    _boxes[i] = new ScopeCursorBox() {
                        Dragging = false,
                    };
                }
                var t = _boxes[i];
                t.Track = track;
                t.TrackValue = track.Values[TimeIndex];
                // The screen height of the track's value at the cursor.
                t.DesiredY = track.Position(t.TrackValue);
            }
        }

        public void Draw(IGraphics g, RectangleF frame, TimeGraph times, bool paused)
        {
            var fm = g.MeasureString("N", LabelFont);
            DrawBox(g, frame, 0, 0, fm);

            if (_history != 0) {
                for (var i = 0; i != _boxes.Length; i++)
                    DrawBox(g, frame, i + 1, i + 1, fm);
            }
        }

        float BoxWidth(IGraphics g, int i, IFontMetrics fm)
        {
            var text = i == 0 ? string.Empty : _boxes[i - 1].Track.Values[TimeIndex].VoltageString();
            var sz = g.MeasureString(text, LabelFont);
            // The same width formula DrawBox uses: padding, a square as wide as the font height
            // for the dot or colour mark, the text, and 10 more pixels. Slot 0 has no text.
            return pad + fm.Height + (pad * 2) + sz.Width + (pad * 2) + 10;
        }

        void DrawBox(IGraphics g, RectangleF frame, int i, float x, IFontMetrics fm)
        {
            var text = i == 0 ? string.Empty : _boxes[i - 1].Track.Values[TimeIndex].VoltageString();
            var sz = g.MeasureString(text, LabelFont);

            var w = pad + fm.Height + (pad * 2) + sz.Width + (pad * 2) + 10;

            // x arrives as a slot number and is turned into a pixel offset by summing the widths
            // of the boxes before it, so boxes with different widths tile evenly.
            var offset = 0f;
            for (var j = 0; j < (int)x; j++)
                offset += BoxWidth(g, j, fm) + marg;
            x = offset;
            x += frame.Left;

            var rect = new RectangleF(x, frame.Top + TimeGraph.ControlPanelHeight, w, BoxHeight);

            // Calculate number of graphs to cram inside.
            var nc = 4;
            for (var j = 0; j != _boxes.Length; j++) {
                if ((_history & (1u << j)) != 0)
                    nc++;
            }

            // Boxes stay 22 pixels high until nc of them no longer fit in 80. With 4 plus one set
            // bit, 5·22 = 110 > 80, so each box becomes 16 pixels high.
            const float max = (BoxHeight - 2) * 4;

            if ((rect.Height * nc) > max)
                rect.Height = max / nc;

            g.DrawAndFillRoundedRectangle(_boxBackColor, _color, rect, 3f);

            if (i == 0) {
                fm = g.MeasureString("●", LabelFont);
                var dotY = rect.Top + (rect.Height / 2) + (fm.Height / 2) - fm.Descent;
                g.DrawAndFillTextLine("●", rect.Left + pad, dotY, float.MaxValue, LabelFont, _color, Color.White);
            }

            if (i != 0)
                sz = g.MeasureString(text, LabelFont);
            var y = rect.Top + (rect.Height / 2) + (sz.Height / 2) - sz.Descent;
            g.DrawAndFillTextLine(text, (rect.Left + w) - sz.Width - pad, y, float.MaxValue, LabelFont, _textColor, Color.Clear);

            if (i != 0) {
                // The track's colour mark, filled green inside when the track triggers.
                g.DrawAndFillRectangle(_boxes[i - 1].Track._color, Color.White, new RectangleF(rect.Left + 4, rect.Top + 4, TriggerIconWidth, rect.Height - 8));
                if (_boxes[i - 1].Track.Trigger)
                    g.DrawAndFillRectangle(new Color(64, 255, 64), Color.White, new RectangleF(rect.Left + 5, rect.Top + 5, TriggerIconWidth - 2, rect.Height - 10));
            }
        }
    }
}
