/*
 * Checks that a simulated voltage divider draws in each theme's colours and exports as SVG, HTML
 * and PNG. Divided loads the divider and runs one Update, and Export runs the exporter picked by a
 * format number into memory, so each test reads the finished bytes. The format numbers used are 1
 * for SVG, 2 for HTML and 4 for PNG, as the checked output shows.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Circuit;
using Xunit;

namespace Circuit.Tests
{
	public class DrawingTests
	{
		internal const string Divider = "$ 0 1e-6 10 1 50\ng 0 64 0 80 0\nv 0 64 0 0 0 0 40 10 0 0 0.5\nw 0 0 64 0 0\nr 64 0 64 32 0 1000\nr 64 32 64 64 0 2000\nw 64 64 0 64 0\n";

		internal static CirSim Divided ()
		{
			var sim = new CirSim (new NoCircuitRepo ());
			sim.ReadDump (Divider, false);
			sim.Update ();
			return sim;
		}

		internal static byte[] Export (CirSim sim, int format)
		{
			var ms = new MemoryStream ();
			// Wait blocks until the async export is done, so the stream holds every byte before
			// ToArray copies it.
			Exporter.FromFormat (format).ExportAsync (sim, sim.Elements, ms).Wait ();
			return ms.ToArray ();
		}

		[Fact]
		public void ThemeColoursTheBackgroundAndTheElements ()
		{
			var sim = Divided ();
			sim.SetCanvasSize (100, 100);
			// For each theme, the first line drawn must be a polygon from 0,0 filled with that
			// theme's background colour; later lines must stroke the elements.
			foreach (var (name, back) in new[] { ("Black", "rgb(0,0,0)"), ("White", "rgb(255,255,255)") }) {
				sim.ThemeName = name;
				var w = new StringWriter ();
				var g = new SvgGraphics (w);
				sim.DrawBackground (g);
				sim.Draw (g);
				Assert.StartsWith ("<polygon points=\"0,0 ", w.ToString ());
				Assert.Contains ("fill=\"" + back + "\"", w.ToString ().Split ('\n')[0]);
				Assert.Contains ("stroke", w.ToString ());
			}
			// Only "Black" and "White" are tried as themes; a name with no theme throws
			// ArgumentNullException.
			Assert.Throws<System.ArgumentNullException> (() => sim.ThemeName = "Green");
		}

		[Fact]
		public void SvgDrawsTheDividerWhereItStands ()
		{
			var svg = XDocument.Parse (System.Text.Encoding.UTF8.GetString (Export (Divided (), 1))).Root;
			// The elements span 0..64 by 0..80 and the picture is their box with a margin.
			Assert.Equal ("svg", svg.Name.LocalName);
			Assert.True (double.Parse (svg.Attribute ("width").Value) > 64);
			Assert.Contains (svg.Elements (), e => e.Name.LocalName == "text" && e.Value == "2 kΩ");
			Assert.True (svg.Elements ().Count () > 10);
		}

		[Fact]
		public void HtmlHoldsTheDrawingAndPngIsAPicture ()
		{
			var html = System.Text.Encoding.UTF8.GetString (Export (Divided (), 2));
			Assert.StartsWith ("<!DOCTYPE html>", html);
			Assert.Contains ("<svg ", html);
			Assert.DoesNotContain ("<?xml", html);
			var png = Export (Divided (), 4);
			// The first four bytes of a PNG are 0x89 followed by the letters P, N and G.
			Assert.Equal (new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take (4));
			Assert.Equal (new[] { "SVG", "HTML", "PNG" }, Exporter.AllInstances.Select (e => e.DisplayName));
		}
	}
}
