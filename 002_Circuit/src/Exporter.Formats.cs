using System.IO;
using System.Text;

namespace Circuit {
    /// <summary>
    /// The formats by their flag values, and what they share: the picture's size and the
    /// circuit's colours.
    /// </summary>
    public abstract partial class Exporter {
        /// <summary>
        /// Space around the circuit, in circuit units.
        /// </summary>
        protected const int Margin = 16;

        /// <summary>
        /// The exporter of a format: 1 SVG, 2 HTML, 4 PNG; null for any other value.
        /// </summary>
        public static Exporter FromFormat(int format) {
            switch (format) {
                case 1: return new SvgExporter();
                case 2: return new HtmlExporter();
                case 4: return new PngExporter();
            }
            return null;
        }

        /// <summary>
        /// The circuit's box with the margin about it; its bounds are worked out first.
        /// </summary>
        protected static System.Drawing.Rectangle PictureBounds(CirSim circuit) {
            circuit.CalcBounds();
            var box = circuit.CircuitBoundingBox;
            box.Inflate(Margin, Margin);
            return box;
        }

        /// <summary>
        /// The theme's background over the picture, and the circuit moved into it; then the
        /// circuit as DrawCircuit draws it.
        /// </summary>
        protected void DrawPicture(CirSim circuit, System.Collections.Generic.IEnumerable<CircuitElm> elms, CrossGraphics.IGraphics g, System.Drawing.Rectangle box) {
            circuit.PrepareDrawing(g);
            g.FillColor = circuit.DrawingTheme.BackgroundColor;
            g.FillRect(0, 0, box.Width, box.Height);
            g.Translate(-box.X, -box.Y);
            DrawCircuit(circuit, elms, g);
        }
    }
}
