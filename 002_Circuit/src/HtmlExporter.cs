/*
 * Writes a circuit as an HTML page whose body is the SVG drawing. ExportAsync writes the doctype
 * and head to the caller's stream, hands its writer to SvgExporter.ExportSvg for the picture, then
 * closes the page. The work is synchronous, and the returned task is already complete.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace Circuit
{
	class HtmlExporter: SvgExporter
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public HtmlExporter ()
		{
			DisplayName = "HTML";
			FileExtension = "html";
		}

		/// <summary>
		/// A page that holds the drawing.
		/// </summary>
		public override Task ExportAsync (CirSim circuit, IEnumerable<CircuitElm> elms, Stream stream)
		{
			using (var writer = new StreamWriter (stream, new UTF8Encoding (false), 4096, leaveOpen: true)) {
				writer.WriteLine ("<!DOCTYPE html>");
				writer.WriteLine ("<html><head><meta charset=\"utf-8\"><title>" + System.Net.WebUtility.HtmlEncode (circuit.Name ?? "Circuit") + "</title></head><body>");
				// Flushed so the page head reaches the stream before the SVG is written.
				writer.Flush ();
				Export (circuit, elms, writer);
				writer.WriteLine ("</body></html>");
			}
			return Task.CompletedTask;
		}

		#region Export

		[MethodImpl (MethodImplOptions.NoInlining)]
		void Export (CirSim circuit, IEnumerable<CircuitElm> elms, TextWriter writer)
		{
			using (var stream = new System.Text.UTF8Encoding (true).GetEncoder ().AsStream (writer)) {
				// The SVG is written without the XML declaration and doctype, since it sits inside
				// the HTML body.
				ExportSvg (circuit, elms, writer, includeXmlAndDoctype: false);
			}
		}

		#endregion

	}
}
