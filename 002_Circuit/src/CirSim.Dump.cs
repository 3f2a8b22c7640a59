using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Circuit
{
    /// <summary>
    /// Writing the circuit as a dump, and reading dumps of other circuits as subcircuits.
    /// </summary>
    public partial class CirSim
    {
        /// <summary>
        /// The circuit as text: the "$" options line, then one line for each element (all of them,
        /// or only the selected ones), then the hint line if there is a hint. ReadDump reads it back.
        /// </summary>
        public string DumpCircuit(bool selectedOnly)
        {
            var sb = new StringBuilder();
            sb.Append(DumpOptions()).Append('\n');
            _listLock.EnterReadLock();
            try
            {
                foreach (var ce in elmList)
                    if (!selectedOnly || ce.Selected)
                        sb.Append(ce.dump()).Append('\n');
                if (!selectedOnly)
                    foreach (var sc in _scopeList)
                        sb.Append(sc.Dump(elmList)).Append('\n');
            }
            finally
            {
                _listLock.ExitReadLock();
            }
            if (hintType > 0)
                sb.Append("h ").Append(hintType).Append(' ').Append(hintItem1).Append(' ').Append(hintItem2).Append('\n');
            return sb.ToString();
        }

        /// <summary>
        /// The subcircuit dumps this circuit has loaded, by path, and the text of the last one.
        /// </summary>
        public SubcircuitDumps Dumps { get; } = new SubcircuitDumps();

        public CircuitDump CircuitDumpFrom(string dump) => new CircuitDump(null, dump);

        /// <summary>
        /// What the last load of a subcircuit reported.
        /// </summary>
        public string CircuitInfoMessage;

        /// <summary>
        /// Numbers the inner nodes of every subcircuit again, after their circuits were loaded.
        /// </summary>
        public void CreateSubcircuitNetwork()
        {
            foreach (var sub in elmList.OfType<Elements.SubcircuitElm>())
                sub.CreateNetwork();
        }

        /// <summary>
        /// Reads a circuit into a circuit of its own, without touching this one, and hands back its
        /// elements and options, or why it could not be read. Its subcircuits are found in this
        /// circuit's repository.
        /// </summary>
        public ImportResult ImportCircuit(CircuitDump dump, bool retain, bool loadScopes)
        {
            var sub = new CirSim(null) { _parentCircuit = null, _srepo = _srepo };
            string error = null;
            sub.Error += (s, e) => error = error ?? e.GetException().Message;
            sub.ReadDump(dump.Text ?? "", retain, loadScopes);
            foreach (var ce in sub.elmList)
                ce.Circuit = this;
            return new ImportResult(sub.elmList.ToList(), new ImportOptions(sub), error);
        }

        public ImportResult ImportCircuit(string dump, bool retain) => ImportCircuit(CircuitDumpFrom(dump), retain, false);

        /// <summary>
        /// What reading a circuit gave: its elements and options, and an error message when a line
        /// could not be read.
        /// </summary>
        public class ImportResult
        {
            public readonly List<CircuitElm> Elements;
            public readonly ImportOptions Options;
            public readonly string ErrorMessage;

            public ImportResult(List<CircuitElm> elements, ImportOptions options, string errorMessage)
            {
                Elements = elements;
                Options = options;
                ErrorMessage = errorMessage;
            }
        }

        /// <summary>
        /// Options of an imported circuit that its user reads: the repository it names for its
        /// subcircuits and its view.
        /// </summary>
        public class ImportOptions
        {
            public readonly string SubcircuitRepositoryAppId;
            public readonly float ViewX, ViewY, ViewWidth;

            public ImportOptions(CirSim circuit)
            {
                SubcircuitRepositoryAppId = circuit._repo?.AppId;
            }
        }

        public class SubcircuitDumps
        {
            readonly Dictionary<string, CircuitDump> _dumps = new Dictionary<string, CircuitDump>();

            public string LastDump;

            /// <summary>
            /// A path loaded again replaces its dump.
            /// </summary>
            public void Add(string path, CircuitDump dump) => _dumps[path] = dump;

            public bool TryGet(string path, out CircuitDump dump) => _dumps.TryGetValue(path, out dump);
        }
    }
}
