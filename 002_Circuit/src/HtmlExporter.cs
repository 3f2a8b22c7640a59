using CirSimLib;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Circuit
{
	/// <summary>
	/// Export view over the SVG exporter; HTML output reuses the SVG body without the XML
	/// declaration and doctype.
	/// </summary>
	class HtmlExporter: SvgExporter
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public HtmlExporter ()
		{
		}

		#region Export

		[MethodImpl (MethodImplOptions.NoInlining)]
		void Export (CirSim circuit, IEnumerable<CircuitElm> elms, TextWriter writer)
		{
			using (var stream = new System.Text.UTF8Encoding (true).GetEncoder ().AsStream (writer)) {
				// Passes includeXmlAndDoctype false so the SVG can sit inside an HTML page.
				ExportSvg (circuit, elms, writer, includeXmlAndDoctype: false);
			}
		}

		#endregion

	}
}
