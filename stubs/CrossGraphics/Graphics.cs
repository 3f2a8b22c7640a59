// Stand-in for CrossGraphics (the maker's 2D drawing library), which can't be had here.
// Written from this program's calls only. Nothing is drawn by this stand-in: a host supplies an
// IGraphics. The value types (fonts, polygons, metrics) keep what they are given.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CrossGraphics
{
	public enum LineCap { Butt, Round, Square }

	public enum ClosePath { Open }

	public enum FillMode { Solid }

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

		// What the instruments and editing modes call, in terms of the primitives above.

		void SetStroke (Color c, float width)
		{
			StrokeColor = c;
			LineWidth = width;
		}

		void SetFillStroke (Color fill, Color stroke, float width)
		{
			FillColor = fill;
			StrokeColor = stroke;
			LineWidth = width;
		}

		float StrokeThickness { set => LineWidth = value; }

		/// <summary>
		/// The transform circuit units are drawn with; a surface that keeps none has the identity.
		/// </summary>
		System.Numerics.Matrix3x2 CircuitTransform { get => System.Numerics.Matrix3x2.Identity; set { } }

		/// <summary>A filled circle about its centre.</summary>
		void DrawOval (double cx, double cy, double radius) => FillOval (cx - radius, cy - radius, 2 * radius, 2 * radius);

		/// <summary>An arc of the given width and colour along the circle of radius r.</summary>
		void DrawFullCircle (double cx, double cy, double r, double fromAngle, double toAngle, Color color, double thickness)
		{
			StrokeColor = color;
			LineWidth = thickness;
			DrawArc (cx, cy, r, fromAngle, toAngle);
		}

		void MoveTo (double x, double y) => Paths.For (this).MoveTo (x, y);
		void LineTo (double x, double y) => Paths.For (this).LineTo (x, y);

		/// <summary>Draws the lines since the last stroke.</summary>
		void StrokePath ()
		{
			foreach (var (a, b) in Paths.For (this).Take ())
				DrawLine (a.X, a.Y, b.X, b.Y);
		}

		SizeF StringSize (Text text)
		{
			var m = MeasureString (text.String, text.Font);
			return new SizeF (m.Width, m.Height);
		}

		void DrawString (Text text, double x, double y)
		{
			SetFont (text.Font);
			DrawString (text.String, x, y);
		}
	}

	/// <summary>
	/// The lines a surface is given with MoveTo and LineTo until it strokes them.
	/// </summary>
	class Paths
	{
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IGraphics, Paths> all = new System.Runtime.CompilerServices.ConditionalWeakTable<IGraphics, Paths> ();

		public static Paths For (IGraphics g) => all.GetValue (g, _ => new Paths ());

		PointF _at;
		readonly List<(PointF, PointF)> _lines = new List<(PointF, PointF)> ();

		public void MoveTo (double x, double y) => _at = new PointF ((float)x, (float)y);

		public void LineTo (double x, double y)
		{
			var to = new PointF ((float)x, (float)y);
			_lines.Add ((_at, to));
			_at = to;
		}

		public List<(PointF, PointF)> Take ()
		{
			var lines = new List<(PointF, PointF)> (_lines);
			_lines.Clear ();
			return lines;
		}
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

	/// <summary>
	/// A string in a font, as a control shows it.
	/// </summary>
	public class Text
	{
		[Flags]
		public enum FontTrait { None = 0, Bold = 1, Monospace = 4 }

		public Font Font { get; set; }
		public string String { get; set; }

		public Text (Font font, string s)
		{
			Font = font;
			String = s;
		}

		public float Width => new FontMetrics (String, Font).Width;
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

		public void addPoint (int x, int y) => Points.Add (new Point (x, y));

		public void addPoint (double x, double y) => addPoint ((int)Math.Round (x), (int)Math.Round (y));

		public void reset () => Points.Clear ();
	}

	public static class MathExUtil
	{
		public static double atan2 (double y, double x) => Math.Atan2 (y, x);
	}
}
