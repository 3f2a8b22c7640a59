using System.Drawing;

using CrossGraphics;

using Color = CrossGraphics.Color;
using Font = CrossGraphics.Font;

namespace Circuit
{
	public class ValueGraph
	{
		public const int MinLines = 2;
		public const int MaxLines = 20;

        double _minValue;
        double _maxValue;

        static Font _font;
		static float _lineFontHeight;

		float _height;

		double _pixelsPerValue;

		float _top;

		double _majorSkip;

        double _minLine;

        static readonly Color minorLineColor;
        static readonly Color majorLineColor;

		public ValueGraph(Scope scope, TrackValues values)
		{
		}

		public double MaxValue { get => _maxValue; set => _maxValue = value; }
		public double MinValue { get => _minValue; set => _minValue = value; }

		/// <summary>
		/// The value at the middle of the graph.
		/// </summary>
		public double Center { get; set; }

		public void Setup(double minValue, double maxValue, RectangleF frame)
		{
		}

		public void Draw(IGraphics g, TimeGraph time)
		{
			const float left = 75;
			const float top = 50;
			const int adj = -4;

			for (var i = 0; i < MaxLines; ++i) {
				// Line i is placed i * _pixelsPerValue below _top.
				var v = _top + _pixelsPerValue * i;

				// The label inverts the line position back to a value. It uses _height as the
				// span.
				var lt = Strings.Shorten(_height - (v - _top) / _pixelsPerValue + _minValue);
				var sizeW = g.MeasureString(lt, _font);
				const string one = "1";
				var size1 = g.MeasureString(one, _font);

				// A label of exactly "1" is centred using the height of "1" plus half the line
				// font height. All other labels are offset by their own full half-height.
				if (lt == one)
					g.DrawAndFillTextLine(lt, left - 2, (float)(top + adj + v - size1.Height / 2 + _lineFontHeight / 2) - sizeW.Ascent, 0, _font, Color.White, Color.Clear);
				else
					g.DrawAndFillTextLine(lt, left - 2, (float)(top + adj + v + sizeW.Height / 2) - sizeW.Ascent, 0, _font, Color.White, Color.Clear);
			}
		}
	}
}
