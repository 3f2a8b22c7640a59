using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CrossGraphics;

using Color = CrossGraphics.Color;
using Font = CrossGraphics.Font;

namespace Circuit
{
	/// <summary>
	/// A drawing surface that writes a picture: it keeps the pen (colours, width, font) and the
	/// transform, and turns every call into a few shapes in picture coordinates that a format
	/// writes (SvgGraphics) or paints (PngGraphics).
	/// </summary>
	public abstract class ExportGraphics : IGraphics
	{
		double _scaleX = 1, _scaleY = 1, _offsetX, _offsetY;

		public Color StrokeColor { get; set; } = Color.Black;
		public Color FillColor { get; set; } = Color.Black;

		/// <summary>
		/// One colour for lines and fills alike.
		/// </summary>
		public Color Color {
			get => StrokeColor;
			set { StrokeColor = value; FillColor = value; }
		}

		public Color DefaultFillColor => Color.White;
		public double LineWidth { get; set; } = 1;
		public Font Font { get; set; } = Font.SystemFont (10);
		public LineCap LineCap { get; set; } = LineCap.Round;
		public LineCap LineDash { get; set; } = LineCap.Round;
		public RenderingQuality Rendering { get; set; } = RenderingQuality.Quality;

		/// <summary>
		/// A colour given as the style sets the pen's colour.
		/// </summary>
		public object StrokeStyle {
			get => StrokeColor;
			set { if (value is Color c) StrokeColor = c; }
		}

		public void SetColor (Color c) => Color = c;
		public void SetFont (Font f) => Font = f;
		public void setFont (Font f) => Font = f;
		public Font CreateMonospacedFont (double size) => new Font ("Monospace", size, Text.FontTrait.Monospace);
		public void StrokeWidth (double width) => LineWidth = width;

		/// <summary>
		/// Lines drawn between these two calls share the pen; nothing else changes.
		/// </summary>
		public void beginLineStyle ()
		{
		}

		public void endLineStyle ()
		{
		}

		public void Translate (double dx, double dy)
		{
			_offsetX += _scaleX * dx;
			_offsetY += _scaleY * dy;
		}

		public void Scale (double sx, double sy)
		{
			_scaleX *= sx;
			_scaleY *= sy;
		}

		protected PointF Map (double x, double y) => new PointF ((float)(_scaleX * x + _offsetX), (float)(_scaleY * y + _offsetY));

		protected float MapLength (double l) => (float)(l * Math.Sqrt (Math.Abs (_scaleX * _scaleY)));

		/// <summary>
		/// The pen's width in picture units; a width of zero or less is the thinnest line, one
		/// circuit unit wide.
		/// </summary>
		protected float PenWidth => MapLength (LineWidth > 0 ? LineWidth : 1);

		#region What a format draws, in picture coordinates

		protected abstract void StrokePath (PointF[] points, bool closed);
		protected abstract void FillPath (PointF[] points);
		protected abstract void Ellipse (PointF center, float rx, float ry, bool fill);
		/// <summary>
		/// An arc of the circle about center from the angle start, sweeping sweep degrees
		/// clockwise on the picture (y grows downwards).
		/// </summary>
		protected abstract void Arc (PointF center, float radius, float start, float sweep);
		/// <summary>
		/// A line of text whose baseline starts at origin.
		/// </summary>
		protected abstract void DrawText (string s, PointF origin, float size, Font font, Color color);

		/// <summary>
		/// The width, ascent and descent of a line of text at the given size; formats that can
		/// measure text do better than this estimate.
		/// </summary>
		protected virtual IFontMetrics Measure (string s, Font font) => new FontMetrics (s, font);

		#endregion

		public TextSize MeasureString (string s)
		{
			var m = MeasureString (s, Font);
			return new TextSize (m.Width, m.Height);
		}

		public IFontMetrics MeasureString (string s, Font font) => Measure (s ?? "", font ?? Font);

		public void DrawLine (double x1, double y1, double x2, double y2) => StrokePath (new[] { Map (x1, y1), Map (x2, y2) }, false);

		PointF[] RectPoints (double x, double y, double width, double height) =>
			new[] { Map (x, y), Map (x + width, y), Map (x + width, y + height), Map (x, y + height) };

		public void DrawRect (double x, double y, double width, double height) => StrokePath (RectPoints (x, y, width, height), true);

		public void FillRect (double x, double y, double width, double height) => FillPath (RectPoints (x, y, width, height));

		public void DrawOval (double x, double y, double width, double height) =>
			Ellipse (Map (x + width / 2, y + height / 2), (float)Math.Abs (_scaleX * width / 2), (float)Math.Abs (_scaleY * height / 2), false);

		public void FillOval (double x, double y, double width, double height) =>
			Ellipse (Map (x + width / 2, y + height / 2), (float)Math.Abs (_scaleX * width / 2), (float)Math.Abs (_scaleY * height / 2), true);

		/// <summary>
		/// The shorter arc between two angles in degrees.
		/// </summary>
		public void DrawArc (double cx, double cy, double radius, double startAngle, double endAngle)
		{
			double sweep = ((endAngle - startAngle) % 360 + 360) % 360;
			if (sweep > 180) {
				startAngle = endAngle;
				sweep = 360 - sweep;
			}
			Arc (Map (cx, cy), MapLength (radius), (float)startAngle, (float)sweep);
		}

		PointF[] PolyPoints (IEnumerable<Point> points) => points.Select (p => Map (p.X, p.Y)).ToArray ();

		public void DrawPolygon (Polygon poly) => StrokePath (PolyPoints (poly.Points), true);

		public void DrawPolygon (List<Point> points) => StrokePath (PolyPoints (points), true);

		public void FillPolygon (Polygon poly) => FillPath (PolyPoints (poly.Points));

		public void Fill (Polygon poly) => FillPolygon (poly);

		public void DrawString (string s, double x, double y) => DrawText (s ?? "", Map (x, y), MapLength (Font.Size), Font, StrokeColor);

		public void DrawAndFillRectangle (Color stroke, Color fill, RectangleF rect)
		{
			var pts = RectPoints (rect.X, rect.Y, rect.Width, rect.Height);
			FillColor = fill;
			FillPath (pts);
			StrokeColor = stroke;
			StrokePath (pts, true);
		}

		/// <summary>
		/// A rectangle whose corners are quarter circles of the given radius.
		/// </summary>
		public void DrawAndFillRoundedRectangle (Color stroke, Color fill, RectangleF rect, float radius)
		{
			radius = Math.Max (0, Math.Min (radius, Math.Min (rect.Width, rect.Height) / 2));
			var pts = new List<PointF> ();
			void Corner (double cx, double cy, double from)
			{
				for (int i = 0; i <= 4; i++) {
					double a = (from + i * 22.5) * Math.PI / 180;
					pts.Add (Map (cx + radius * Math.Cos (a), cy + radius * Math.Sin (a)));
				}
			}
			Corner (rect.Right - radius, rect.Top + radius, 270);
			Corner (rect.Right - radius, rect.Bottom - radius, 0);
			Corner (rect.Left + radius, rect.Bottom - radius, 90);
			Corner (rect.Left + radius, rect.Top + radius, 180);
			FillColor = fill;
			FillPath (pts.ToArray ());
			StrokeColor = stroke;
			StrokePath (pts.ToArray (), true);
		}

		/// <summary>
		/// A line of text whose top is at y, on its background colour, cut to maxWidth when that is
		/// positive.
		/// </summary>
		public void DrawAndFillTextLine (string text, float x, float y, float maxWidth, Font font, Color fore, Color back)
		{
			text = text ?? "";
			font = font ?? Font;
			var m = Measure (text, font);
			while (maxWidth > 0 && text.Length > 0 && m.Width > maxWidth) {
				text = text.Substring (0, text.Length - 1);
				m = Measure (text, font);
			}
			if (back.A != 0) {
				FillColor = back;
				FillRect (x, y, m.Width, m.Height);
			}
			DrawText (text, Map (x, y + m.Ascent), MapLength (font.Size), font, fore);
		}
	}
}
