using System.Collections.Generic;
using System.IO;
using CrossGraphics;
using System.Threading.Tasks;

namespace Circuit
{
    /// <summary>
    /// Exporter class for PNG exporting
    /// </summary>
    /// <seealso cref="Circuit.Exporter" />
    class PngExporter : Exporter
    {
        /// <summary>
        /// Parameterless so AllInstances can create it from a format value.
        /// </summary>
        public PngExporter() {
            DisplayName = "PNG";
            FileExtension = "png";
        }

        /// <summary>
        /// Pixels for each circuit unit.
        /// </summary>
        public double Scale = 2;

        /// <summary>
        /// Exports the circuit asynchronously.
        /// </summary>
        /// <param name="circuit">The circuit.</param>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public override async Task ExportAsync(CirSim circuit, IEnumerable<CircuitElm> elms, Stream stream) {
            var box = PictureBounds(circuit);
            using (var g = new PngGraphics(box.Width, box.Height, Scale)) {
                DrawPicture(circuit, elms, g, box);
                g.WritePng(stream);
            }
        }
    }
}
