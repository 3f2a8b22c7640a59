using System;
using System.Collections.Generic;
using System.Linq;

namespace Circuit2.Elements
{
    public partial class ElementTopology
    {
        /// <summary>
        /// A topology of elements that are joined by nothing.
        /// </summary>
        public ElementTopology(List<Element> nonConnects) : this(nonConnects ?? new List<Element>(), new List<Joint>(), new List<Element>(), false)
        {
        }

        /// <summary>
        /// The topology of the given joints and elements; wires that need a body take part like
        /// other elements.
        /// </summary>
        public static ElementTopology CreateTopology(Joint[] joints, IEnumerable<Wire> wires, Element[] elements, bool assembled, bool includeWires)
        {
            var nonConnects = elements.Concat(includeWires ? wires.Cast<Element>() : Enumerable.Empty<Element>()).ToList();
            return new ElementTopology(nonConnects, joints.ToList(), new List<Element>(), assembled);
        }

        /// <summary>
        /// An id that is the same for the same set of elements.
        /// </summary>
        static Guid HashIds(List<Element> elements)
        {
            var bytes = new byte[16];
            foreach (var id in elements.Select(e => e.ID).OrderBy(x => x))
            {
                var h = BitConverter.GetBytes(id * 2654435761u);
                for (var i = 0; i < 16; i++)
                {
                    bytes[i] = (byte)(bytes[i] * 31 + h[i % 4]);
                }
            }
            return new Guid(bytes);
        }

        static class HeuristicGraphConverter
        {
            /// <summary>
            /// Groups the elements into nodes: elements joined by a joint, directly or through
            /// others, share a node. joinMaps[i] holds, for node i, the pairs each joint joins.
            /// </summary>
            public static void ConvertToGraph(List<Element> elements, List<Joint> joints, out List<HashSet<Element>> nodes, out List<List<Element>> joinMaps)
            {
                var nodeOf = new Dictionary<Element, HashSet<Element>>();
                foreach (var e in elements)
                {
                    nodeOf[e] = new HashSet<Element> { e };
                }
                var pairs = new List<List<Element>>();
                foreach (var j in joints)
                {
                    var a = j.ActiveStartElement;
                    var b = j.ActiveEndElement;
                    if (a == null || b == null || !nodeOf.ContainsKey(a) || !nodeOf.ContainsKey(b))
                    {
                        continue;
                    }
                    pairs.Add(new List<Element> { a, b });
                    var na = nodeOf[a];
                    var nb = nodeOf[b];
                    if (na == nb)
                    {
                        continue;
                    }
                    na.UnionWith(nb);
                    foreach (var e in nb)
                    {
                        nodeOf[e] = na;
                    }
                }
                nodes = nodeOf.Values.Distinct().ToList();
                var ns = nodes;
                joinMaps = ns.Select(n => pairs.Where(p => n.Contains(p[0])).SelectMany(p => p).ToList()).Select(l => l.Count == 0 ? new List<Element>() : l).ToList();
            }
        }
    }
}
