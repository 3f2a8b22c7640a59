using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System;
using Circuit2.Utilities;

namespace Circuit2.Elements
{
    public partial class ElementTopology
    {
        /// <summary>
        /// Kept as passed in, not copied, so later changes to the caller's list show through
        /// NonConnects.
        /// </summary>
        private readonly List<Element> nonConnects;
		public List<Element> NonConnects
		{
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return nonConnects;
            }
        }

        public readonly Guid Id;
        public readonly HashSet<Element> ParentElements; // elements with a joint
		public readonly List<Element> SimpleElements; // elements with only 2 ports
		public readonly List<Element> ComplexElements; // elements with 3 or more ports
		public readonly bool IsAssembled;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ElementTopology(List<Element> nonConnects, List<Joint> joints, List<Element> nophys, bool assembled)
        {
            this.nonConnects = nonConnects;
			IsAssembled = assembled;

			ParentElements = new HashSet<Element>();
			SimpleElements = new List<Element>();
			ComplexElements = new List<Element>();

			// loneSimples collects every element of a node with fewer than 3 members;
			// loneComplexes collects elements with more than 2 points across all nodes.
			HashSet<Element> node, loneSimples = new HashSet<Element>(), loneComplexes = new HashSet<Element>();
            List<HashSet<Element>> nodes;
            List<List<Element>> joinMaps;
            HeuristicGraphConverter.ConvertToGraph(nonConnects, joints, out nodes, out joinMaps);
            // Perform before any merging of the nodes
            HashSet<Element> nullSet = new HashSet<Element>();
			// nodes and joinMaps are read by the same index, so ConvertToGraph must return them in
			// step.
			for (int i = 0; i < nodes.Count; ++i) {
				node = nodes[i]; // element joint nodes
				var joinmap = joinMaps[i];
                if (node.Count < 3) { // isolated path and simple element loops
                    loneSimples.UnionWith(node);
                    continue;
				}
                // A three-member node holding a wire that is not stretched, or that has
                // TraceNoResistanceFlag set, puts all of its elements in nullSet so they stay out
                // of the Id set.
                if (node.Count == 3) {
                    foreach (var ele in node)
						if (ele is Wire && (!(ele as Wire).Stretched || ele.TraceNoResistanceFlag)) nullSet.UnionWith(node);
                }
				foreach (var j in joinmap)
					ParentElements.Add(j);
			}
			// we can safely add whole nodes at a time since they are already isolated by complexity
			// set differencing in the below 2 statements fixes nodes like 3 wire nodes with 3 resistors attached as one isolated bundle
			loneComplexes.UnionWith(nodes.SelectMany(hn => hn.Where(e => e.PointsCount > 2)));
			// Elements in nophys always count as simple, even when their node would make them
			// complex.
			SimpleElements.AddRange(loneSimples.Union(nophys));
			ComplexElements.AddRange(loneComplexes.Except(nophys));
			// The flag set is the simple elements plus the complex ones that are not in nullSet,
			// so a complex element caught by a null node adds nothing to the Id.
			Id = HashIds(SimpleElements.Union(ComplexElements.Where(c => !nullSet.Contains(c))).ToList()); // to hide any previously hidden wires
		}
    }
}
