using System.Collections.Generic;
using System.IO;
using CrossGraphics;
using System.Threading.Tasks;

namespace Circuit {
    /// <summary>
    /// Base class for exporting images
    /// </summary>
    public abstract partial class Exporter {
        string _DisplayName, _FileExtension;

        /// <summary>
        /// Gets all of the instances of this type.
        /// </summary>
        /// <value>The instances.</value>
        public static IEnumerable<Exporter> AllInstances {
            get {
                // Walks the flag values 1, 2 and 4, and stops once doubling reaches 8. Any new
                // format needs a power-of-two value below the limit.
                for (int i = 1; i != 8; i *= 2) {
                    Exporter exp = FromFormat(i);
                    yield return exp;
                }
            }
        }

        /// <summary>
        /// Exports the circuit
        /// </summary>
        public abstract Task ExportAsync(CirSim circuit, IEnumerable<CircuitElm> elms, Stream stream);

        /// <summary>
        /// Sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName {
            get => _DisplayName;
            set {
                if (_DisplayName == value)
                    return;

                _DisplayName = value;
            }
        }

        /// <summary>
        /// Sets the file extension.
        /// </summary>
        /// <value>The file extension.</value>
        public string FileExtension {
            get => _FileExtension;
            set {
                if (_FileExtension == value)
                    return;

                _FileExtension = value;
            }
        }

        /// <summary>
        /// Draws the circuit
        /// </summary>
        /// <param name="circuit">The circuit.</param>
        /// <param name="g">The g.</param>
        protected void DrawCircuit(CirSim circuit, IEnumerable<CircuitElm> elms, IGraphics g) {
            // Bounds are computed before drawing so the graphics are sized and positioned for the
            // whole circuit.
            circuit.CalcBounds();
            CommandManager.Default.PositionPopup(g, true);

            // PostDrawList is drawn first, so DrawList elements end up painted over it.
            foreach (CircuitElm elm in circuit.PostDrawList)
                elm.Draw(g);
            foreach (CircuitElm elm in circuit.DrawList)
                elm.Draw(g);
        }
    }
}
