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

		static ValueGraph()
		{
			_font = Font.SmallFont;
			_lineFontHeight = (float)_font.Size;
			minorLineColor = new Color(0x30, 0x30, 0x60);
			majorLineColor = new Color(0x50, 0x50, 0x90);
		}

		public ValueGraph(Scope scope, TrackValues values)
		{
		}

		public double MaxValue { get => _maxValue; set => _maxValue = value; }
		public double MinValue { get => _minValue; set => _minValue = value; }

		/// <summary>
		/// The value at the middle of the graph.
		/// </summary>
		public double Center { get; set; }

		/// <summary>
		/// Fits the range of values to the frame: the lines stand a whole value apart, from the
		/// range's whole top down, and a flat range opens to one value each way.
		/// </summary>
		public void Setup(double minValue, double maxValue, RectangleF frame)
		{
			if (maxValue - minValue < 1e-12) {
				minValue -= 1;
				maxValue += 1;
			}
			_minValue = minValue;
			_maxValue = maxValue;
			_height = (float)(maxValue - minValue);
			_top = frame.Top;
			_pixelsPerValue = frame.Height / (maxValue - minValue);
			_majorSkip = 1;
			_minLine = System.Math.Ceiling(minValue);
			Center = (minValue + maxValue) / 2;
		}

		/// <summary>
		/// Where a value stands down the graph.
		/// </summary>
		public float Y(double value) => (float)(_top + (_maxValue - value) * _pixelsPerValue);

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
