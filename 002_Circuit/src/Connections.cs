using System.Collections.Generic;
using System.Linq;
using Circuit.Elements;
using System.Runtime.CompilerServices;

namespace Circuit
{
    /// <summary>
    /// Models a connection node and its connected paths
    /// </summary>
    public class Connections
    {
        /// <summary>
        /// Both fields are readonly and fixed at construction. The list's contents can still
        /// change.
        /// </summary>
        public readonly PostRef Start;

        public readonly List<ConnectionPath> Paths;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Connections(PostRef start)
        {
            Start = start;
            Paths = new List<ConnectionPath>();
        }

        public bool IsWireNode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Several wire paths leave the start: it is a node the wires meet at.
                return Paths.Count(p => p.IsWirePath) > 1;
            }
        }
    }
}
