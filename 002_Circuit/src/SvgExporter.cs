using CirSimLib;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using SDC;
using System.Runtime.CompilerServices;
using CrossGraphics;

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
		}

		/// <summary>
		/// The includeXmlAndDoctype flag also picks whether the UTF-8 encoder emits a byte order
		/// mark.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void ExportSvg (CirSim circuit, IEnumerable<CircuitElm> elms, TextWriter writer, bool includeXmlAndDoctype)
		{
			using (var stream = new System.Text.UTF8Encoding (includeXmlAndDoctype).GetEncoder ().AsStream (writer)) {
				// Writes through the encoding stream, not the raw writer, so output goes out as
				// UTF-8.
				Export (circuit, elms, stream, true);
			}
		}

		#endregion




	}
}
