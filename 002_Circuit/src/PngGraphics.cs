/*
 * Paints a circuit picture into an in-memory Skia bitmap and encodes it as PNG. The constructor
 * sizes the bitmap in pixels and scales the canvas, so the inherited drawing calls work in picture
 * units. Each of the overrides builds its own paint and path for a single shape and disposes them
 * straight after. A caller draws first, then calls WritePng, then disposes the object; after
 * Dispose the canvas and bitmap can't be used.
 */
using System;
using System.Drawing;
using System.IO;
using CrossGraphics;
using SkiaSharp;

using Color = CrossGraphics.Color;
using Font = CrossGraphics.Font;

namespace Circuit
{
	/// <summary>
	/// Draws by painting a raster image with Skia, and writes it out as a PNG.
	/// </summary>
	public class PngGraphics : ExportGraphics, IDisposable
	{
		readonly SKBitmap _bitmap;
		readonly SKCanvas _canvas;

		/// <param name="scale">Pixels for each picture unit.</param>
		public PngGraphics (int width, int height, double scale)
		{
			// Pixel sides are rounded up and kept at least 1, because Skia can't make an empty
			// bitmap; width 101 at scale 1.5 gives 151.5, so 152 pixels, and width 0 gives 1.
			_bitmap = new SKBitmap (Math.Max (1, (int)Math.Ceiling (width * scale)), Math.Max (1, (int)Math.Ceiling (height * scale)));
			_canvas = new SKCanvas (_bitmap);
			// Areas left unpainted stay transparent in the PNG.
			_canvas.Clear (SKColors.Transparent);
			// Every later coordinate is multiplied by scale, so pen widths and font sizes grow
			// with the picture.
			Scale (scale, scale);
		}

		public int PixelWidth => _bitmap.Width;
		public int PixelHeight => _bitmap.Height;

		static SKColor K (Color c) => new SKColor ((byte)c.R, (byte)c.G, (byte)c.B, (byte)c.A);

		SKPaint StrokePaint () => new SKPaint {
			Color = K (StrokeColor),
			IsAntialias = true,
			Style = SKPaintStyle.Stroke,
			StrokeWidth = PenWidth,
			StrokeCap = LineCap == CrossGraphics.LineCap.Butt ? SKStrokeCap.Butt : LineCap == CrossGraphics.LineCap.Square ? SKStrokeCap.Square : SKStrokeCap.Round,
			StrokeJoin = SKStrokeJoin.Round,
		};

		SKPaint FillPaint (Color c) => new SKPaint { Color = K (c), IsAntialias = true, Style = SKPaintStyle.Fill };

		static SKPath Path (PointF[] points, bool closed)
		{
			var path = new SKPath ();
			path.MoveTo (points[0].X, points[0].Y);
			for (int i = 1; i < points.Length; i++)
				path.LineTo (points[i].X, points[i].Y);
			if (closed)
				path.Close ();
			return path;
		}

		protected override void StrokePath (PointF[] points, bool closed)
		{
			// A path needs a start and at least one more point, so a single point draws nothing.
			if (points.Length < 2)
				return;
			using (var paint = StrokePaint ())
			using (var path = Path (points, closed))
				_canvas.DrawPath (path, paint);
		}

		protected override void FillPath (PointF[] points)
		{
			// Fewer than three points enclose no area.
			if (points.Length < 3)
				return;
			using (var paint = FillPaint (FillColor))
			using (var path = Path (points, true))
				_canvas.DrawPath (path, paint);
		}

		protected override void Ellipse (PointF center, float rx, float ry, bool fill)
		{
			using (var paint = fill ? FillPaint (FillColor) : StrokePaint ())
				_canvas.DrawOval (center.X, center.Y, rx, ry, paint);
		}

		protected override void Arc (PointF center, float radius, float start, float sweep)
		{
			using (var paint = StrokePaint ())
			using (var path = new SKPath ()) {
				// The arc lies on the circle's bounding square; start and sweep are in degrees.
				path.AddArc (new SKRect (center.X - radius, center.Y - radius, center.X + radius, center.Y + radius), start, sweep);
				_canvas.DrawPath (path, paint);
			}
		}

		static SKFont SkFont (Font font, float size)
		{
			bool mono = (font.Traits & CrossGraphics.Text.FontTrait.Monospace) != 0;
			bool bold = (font.Traits & CrossGraphics.Text.FontTrait.Bold) != 0;
			var face = SKTypeface.FromFamilyName (mono ? "monospace" : "sans-serif", bold ? SKFontStyle.Bold : SKFontStyle.Normal);
			return new SKFont (face, size);
		}

		protected override void DrawText (string s, PointF origin, float size, Font font, Color color)
		{
			if (s.Length == 0)
				return;
			using (var f = SkFont (font, size))
			using (var paint = FillPaint (color))
				_canvas.DrawText (s, origin.X, origin.Y, f, paint);
		}

		/// <summary>
		/// Skia's measure of the text, in picture units.
		/// </summary>
		protected override IFontMetrics Measure (string s, Font font)
		{
			using (var f = SkFont (font, (float)font.Size))
				return new Metrics (f.MeasureText (s), -f.Metrics.Ascent, f.Metrics.Descent);
		}

		class Metrics : IFontMetrics
		{
			public Metrics (float width, float ascent, float descent)
			{
				Width = width;
				Ascent = ascent;
				Descent = descent;
			}

			public float Width { get; }
			public float Height => Ascent + Descent;
			public float Ascent { get; }
			public float Descent { get; }
		}

		public void WritePng (Stream stream)
		{
			// Pending drawing must reach the bitmap before it is snapshotted.
			_canvas.Flush ();
			using (var image = SKImage.FromBitmap (_bitmap))
			using (var data = image.Encode (SKEncodedImageFormat.Png, 100))
				data.SaveTo (stream);
		}

		public void Dispose ()
		{
			// The canvas draws into the bitmap, so it is released first.
			_canvas.Dispose ();
			_bitmap.Dispose ();
		}
	}
}
