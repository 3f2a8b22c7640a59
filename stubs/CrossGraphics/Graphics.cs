// Stand-in for CrossGraphics (the maker's 2D drawing library), which can't be had here.
// Written from this program's calls only. Nothing is drawn by this stand-in: a host supplies an
// IGraphics. The value types (fonts, polygons, metrics) keep what they are given.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CrossGraphics
{
	public enum LineCap { Butt, Round, Square }

	public enum ClosePath { Open, Closed }

	public enum FillMode { None, Solid }

	public enum RenderingQuality { Fast, Quality }

	/// <summary>
	/// The drawing surface. The library's own shapes (points, rectangles in circuit units) reach it
	/// through adapters in the library; these are the primitives.
	/// </summary>
	public interface IGraphics
	{
		Color Color { get; set; }
		Color FillColor { get; set; }
		Color StrokeColor { get; set; }
		Color DefaultFillColor { get; }
		double LineWidth { get; set; }
		Font Font { get; set; }
		LineCap LineCap { get; set; }
		LineCap LineDash { get; set; }
		RenderingQuality Rendering { get; set; }
		object StrokeStyle { get; set; }

		void SetColor (Color c);
		void SetFont (Font f);
		void setFont (Font f);
		Font CreateMonospacedFont (double size);
		void beginLineStyle ();
		void endLineStyle ();
		TextSize MeasureString (string s);
		void DrawLine (double x1, double y1, double x2, double y2);
		void DrawRect (double x, double y, double width, double height);
		void FillRect (double x, double y, double width, double height);
		void DrawOval (double x, double y, double width, double height);
		void FillOval (double x, double y, double width, double height);
		void DrawArc (double cx, double cy, double radius, double startAngle, double endAngle);
		void DrawPolygon (Polygon poly);
		void DrawPolygon (List<Point> points);
		void FillPolygon (Polygon poly);
		void Fill (Polygon poly);
		void StrokeWidth (double width);
		void DrawString (string s, double x, double y);
		IFontMetrics MeasureString (string s, Font font);
		void DrawAndFillRectangle (Color stroke, Color fill, RectangleF rect);
		void DrawAndFillRoundedRectangle (Color stroke, Color fill, RectangleF rect, float radius);
		void DrawAndFillTextLine (string text, float x, float y, float maxWidth, Font font, Color fore, Color back);
		void Translate (double dx, double dy);
		void Scale (double sx, double sy);
	}

	/// <summary>
	/// The extent of a line of text in the current font: its width x and height y.
	/// </summary>
	public struct TextSize
	{
		public float x, y;

		public TextSize (float width, float height)
		{
			x = width;
			y = height;
		}
	}

	public interface IFontMetrics
	{
		float Width { get; }
		float Height { get; }
		float Ascent { get; }
		float Descent { get; }
	}

	/// <summary>
	/// Metrics estimated from the font size: a glyph is taken as 0.6 of the size wide.
	/// </summary>
	public class FontMetrics : IFontMetrics
	{
		public FontMetrics (string s, Font font)
		{
			var size = (float)(font?.Size ?? Font.SystemFontSize);
			Width = (s?.Length ?? 0) * size * 0.6f;
			Ascent = size * 0.8f;
			Descent = size * 0.2f;
			Height = Ascent + Descent;
		}

		public float Width { get; }
		public float Height { get; }
		public float Ascent { get; }
		public float Descent { get; }
	}

	public static class Text
	{
		[Flags]
		public enum FontTrait { None = 0, Bold = 1, Italic = 2, Monospace = 4 }
	}

	public enum FontWeight { Regular, Bold }

	/// <summary>
	/// A family of the system's fonts at a size and weight, from which a Font is made.
	/// </summary>
	public class FontFamily
	{
		public double Size { get; }
		public FontWeight Weight { get; }

		FontFamily (double size, FontWeight weight)
		{
			Size = size;
			Weight = weight;
		}

		public static FontFamily SystemFontOfSize (double size, FontWeight weight = FontWeight.Regular) => new FontFamily (size, weight);
	}

	public class Font
	{
		public const double SystemFontSize = 14;
		public const double ButtonFontSize = 15;

		public string FamilyName { get; }
		public double Size { get; }
		public Text.FontTrait Traits { get; }

		public Font (string familyName, double size, Text.FontTrait traits = Text.FontTrait.None)
		{
			FamilyName = familyName;
			Size = size;
			Traits = traits;
		}

		public Font (FontFamily family)
			: this ("System", family.Size, family.Weight == FontWeight.Bold ? Text.FontTrait.Bold : Text.FontTrait.None)
		{
		}

		public static Font DefaultWithSize (double size) => new Font ("System", size);
		public static Font SystemFont (double size) => new Font ("System", size);
		public static Font SmallFont => new Font ("System", 10);
		public static Font Monospace => new Font ("Monospace", SystemFontSize, Text.FontTrait.Monospace);

		public Font WithTrait (Text.FontTrait trait) => new Font (FamilyName, Size, Traits | trait);

		/// <summary>
		/// The largest size, at most this one, at which a line of text one glyph high fits the box.
		/// </summary>
		public Font ResizeToFit (double width, double height) => new Font (FamilyName, Math.Min (Size, Math.Min (width, height)), Traits);
	}

	public class Polygon
	{
		public readonly List<Point> Points = new List<Point> ();

		public Polygon ()
		{
		}

		public Polygon (int[] xs, int[] ys, int count)
		{
			for (var i = 0; i < count; i++)
				addPoint (xs[i], ys[i]);
		}

		public int Length => Points.Count;
		public int Count => Points.Count;

		public void addPoint (int x, int y) => Points.Add (new Point (x, y));

		public void reset () => Points.Clear ();
	}

	public static class MathExUtil
	{
		public static double atan2 (double y, double x) => Math.Atan2 (y, x);
	}
}
