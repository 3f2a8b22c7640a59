/*
 * Writes a circuit's drawing as SVG. ExportAsync makes a standalone file with an XML declaration
 * and doctype, while ExportSvg lets HtmlExporter embed the same drawing in a TextWriter without
 * them. Both go through Export, which sizes the document with PictureBounds and draws onto an
 * SvgGraphics with DrawPicture.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Runtime.CompilerServices;
using CrossGraphics;
using System.Threading.Tasks;

namespace Circuit
{
	/// <summary>
	/// Exports circuits in SVG format.
	/// </summary>
	public class SvgExporter: Exporter
	{
		#region Exporting

		[MethodImpl (MethodImplOptions.NoInlining)]
		public SvgExporter ()
		{
			DisplayName = "SVG";
			FileExtension = "svg";
		}

		public override Task ExportAsync (CirSim circuit, IEnumerable<CircuitElm> elms, Stream stream)
		{
			Export (circuit, elms, stream, true);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Writes the drawing to the stream as UTF-8, sized to the circuit.
		/// </summary>
		protected void Export (CirSim circuit, IEnumerable<CircuitElm> elms, Stream stream, bool includeXmlAndDoctype)
		{
			var box = PictureBounds (circuit);
			// UTF-8 without a byte order mark. leaveOpen keeps the caller's stream usable after
			// the writer is disposed, which also flushes it.
			using (var writer = new StreamWriter (stream, new UTF8Encoding (false), 4096, leaveOpen: true)) {
				var g = new SvgGraphics (writer);
				g.BeginDocument (box.Width, box.Height, includeXmlAndDoctype);
				DrawPicture (circuit, elms, g, box);
				g.EndDocument ();
			}
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void ExportSvg (CirSim circuit, IEnumerable<CircuitElm> elms, TextWriter writer, bool includeXmlAndDoctype)
		{
			using (var stream = new System.Text.UTF8Encoding (includeXmlAndDoctype).GetEncoder ().AsStream (writer)) {
				Export (circuit, elms, stream, includeXmlAndDoctype);
			}
		}

		#endregion




	}
}
