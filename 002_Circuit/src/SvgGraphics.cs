/*
 * Writes each drawn shape to a text writer as an SVG element. BeginDocument must come before any
 * drawing, and EndDocument after it, to open and close the svg root. Colours and stroke settings
 * are read from the inherited state at the moment of each call. Every number goes through N, so
 * the output doesn't change with the current culture.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using CrossGraphics;

using Color = CrossGraphics.Color;
using Font = CrossGraphics.Font;

namespace Circuit
{
	/// <summary>
	/// Draws by writing an SVG document: one element for each shape, in the order drawn.
	/// </summary>
	public class SvgGraphics : ExportGraphics
	{
		readonly TextWriter _w;

		public SvgGraphics (TextWriter writer)
		{
			_w = writer;
		}

		/// <summary>
		/// Rounding to two places keeps the file short; the invariant culture makes the decimal
		/// mark a dot even where the locale uses a comma.
		/// </summary>
		static string N (double v) => Math.Round (v, 2).ToString (CultureInfo.InvariantCulture);

		string Paint (string attribute, Color c) =>
			c.A == 0 ? attribute + "=\"none\"" : attribute + "=\"rgb(" + c.R + "," + c.G + "," + c.B + ")\"" + (c.A == 255 ? "" : " " + attribute + "-opacity=\"" + N (c.A / 255.0) + "\"");

		string Stroke => Paint ("stroke", StrokeColor) + " stroke-width=\"" + N (PenWidth) + "\" stroke-linecap=\"" + (LineCap == CrossGraphics.LineCap.Butt ? "butt" : LineCap == CrossGraphics.LineCap.Square ? "square" : "round") + "\" stroke-linejoin=\"round\"";

		/// <summary>
		/// The document's start: its size and the picture units it spans. The XML declaration and
		/// doctype are for a file of its own, not for a page that holds the drawing.
		/// </summary>
		public void BeginDocument (double width, double height, bool includeXmlAndDoctype)
		{
			if (includeXmlAndDoctype) {
				_w.WriteLine ("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>");
				_w.WriteLine ("<!DOCTYPE svg PUBLIC \"-//W3C//DTD SVG 1.1//EN\" \"http://www.w3.org/Graphics/SVG/1.1/DTD/svg11.dtd\">");
			}
			// The viewBox matches width and height, so one picture unit is one SVG unit.
			_w.WriteLine ("<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"" + N (width) + "\" height=\"" + N (height) + "\" viewBox=\"0 0 " + N (width) + " " + N (height) + "\">");
		}

		public void EndDocument ()
		{
			_w.WriteLine ("</svg>");
			// The writer is flushed but not closed; it stays the caller's to close.
			_w.Flush ();
		}

		static string Points (PointF[] points) => string.Join (" ", points.Select (p => N (p.X) + "," + N (p.Y)));

		protected override void StrokePath (PointF[] points, bool closed)
		{
			if (points.Length < 2)
				return;
			_w.WriteLine ("<" + (closed ? "polygon" : "polyline") + " points=\"" + Points (points) + "\" fill=\"none\" " + Stroke + "/>");
		}

		protected override void FillPath (PointF[] points)
		{
			if (points.Length < 3)
				return;
			_w.WriteLine ("<polygon points=\"" + Points (points) + "\" " + Paint ("fill", FillColor) + " stroke=\"none\"/>");
		}

		protected override void Ellipse (PointF center, float rx, float ry, bool fill)
		{
			_w.WriteLine ("<ellipse cx=\"" + N (center.X) + "\" cy=\"" + N (center.Y) + "\" rx=\"" + N (rx) + "\" ry=\"" + N (ry) + "\" " +
				(fill ? Paint ("fill", FillColor) + " stroke=\"none\"" : "fill=\"none\" " + Stroke) + "/>");
		}

		protected override void Arc (PointF center, float radius, float start, float sweep)
		{
			double a0 = start * Math.PI / 180, a1 = (start + sweep) * Math.PI / 180;
			// An SVG arc is written by its end points: a radius of 10 at (0,0) with start 0 and
			// sweep 90 gives "M 10 0 A 10 10 0 0 1 0 10". The large-arc flag is set only when the
			// sweep passes 180.
			_w.WriteLine ("<path d=\"M " + N (center.X + radius * Math.Cos (a0)) + " " + N (center.Y + radius * Math.Sin (a0)) +
				" A " + N (radius) + " " + N (radius) + " 0 " + (sweep > 180 ? 1 : 0) + " 1 " +
				N (center.X + radius * Math.Cos (a1)) + " " + N (center.Y + radius * Math.Sin (a1)) + "\" fill=\"none\" " + Stroke + "/>");
		}

		protected override void DrawText (string s, PointF origin, float size, Font font, Color color)
		{
			if (s.Length == 0)
				return;
			bool mono = (font.Traits & CrossGraphics.Text.FontTrait.Monospace) != 0;
			bool bold = (font.Traits & CrossGraphics.Text.FontTrait.Bold) != 0;
			_w.WriteLine ("<text x=\"" + N (origin.X) + "\" y=\"" + N (origin.Y) + "\" font-family=\"" + (mono ? "monospace" : "sans-serif") + "\" font-size=\"" + N (size) + "\"" +
				(bold ? " font-weight=\"bold\"" : "") + " " + Paint ("fill", color) + ">" + WebUtility.HtmlEncode (s) + "</text>");
		}
	}
}
