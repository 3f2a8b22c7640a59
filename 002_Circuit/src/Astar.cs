using Circuit.Elements;
using Priority_Queue;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Circuit
{
    /// <summary>
    /// Describes the flow along the wire and cost function during route search
    /// </summary>
    public class WireRouter
    {
        private int _initialDir; // direction that starting post faces, -1 for none
        private int _finalDir; // direction that ending post faces, -1 for none

        /// <summary>
        /// Keyed by point, so each post to avoid appears at most once.
        /// </summary>
        private Dictionary<CircuitPoint, bool> _avoidPosts;
        private Rectangle[] _avoidBoxes;
        private CircuitElm[] _wires;

        private Rectangle _circuitBounds;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WireRouter(CirSim circuit, IEnumerable<CircuitElm> avoidList, int initialDir, int finalDir)
        {
        }
    }

    /// <summary>
    /// Describes the Astar search model and graph
    /// </summary>
    public class Astar
    {
        /// <summary>
        /// A search node in the routing graph. It derives from FastPriorityQueueNode so it can sit
        /// in the open set directly.
        /// </summary>
        public class Vertex : FastPriorityQueueNode
        {
            public readonly CircuitPoint Point;
            public readonly List<int> IgnoreBoxes;
            /// <summary>
            /// Point, IgnoreBoxes and VertexType are readonly and fixed at construction. Neighbors,
            /// Parent, G, H and the open/closed flags change during a search.
            /// </summary>
            public readonly int VertexType;

            public List<Vertex> Neighbors;
            public Vertex Parent;

            public double G; // path length so far
            public double H; // heuristic estimate

            /// <summary>
            /// IsOpen and IsClosed are separate flags, so a vertex's open-set and closed-set state
            /// are tracked independently.
            /// </summary>
            public bool IsOpen;
            public bool IsClosed;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Vertex(CircuitPoint point, List<int> ignoreBoxes, int vertexType)
            {
            }
        }

        public class Graph
        {
            /// <summary>
            /// Keeps the distinct x or y lines of the graph. Lines keeps an order, while lineSet
            /// holds each value only once.
            /// </summary>
            public class LineIndex
            {
                /// <summary>
                /// Starts false, meaning the list begins with nothing waiting to be sorted.
                /// </summary>
                private bool needsSort = false;
                public readonly List<int> Lines = new List<int>();
                private readonly HashSet<int> lineSet = new HashSet<int>();

                [MethodImpl(MethodImplOptions.NoInlining)]
                public void Add(int x)
                {
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public void GetNeighbors(int x, out int px, out int nx)
                {
                    px = 0;
                    nx = 0;
                }
            }

            private readonly Astar.VisibilityMap vmap;
            private Astar.Vertex endVert;
            /// <summary>
            /// Keyed by point, so the graph holds at most one vertex for each location.
            /// </summary>
            public readonly Dictionary<CircuitPoint, Vertex> Vertices = new Dictionary<CircuitPoint, Vertex>();

            public readonly Astar.Graph.LineIndex XLines;
            public readonly Astar.Graph.LineIndex YLines;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Graph(Astar.VisibilityMap vmap)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void AddIntermediateVertex(int x, int y)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void EnsureNeighbors(Vertex vert)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void RemoveVertex(Astar.Vertex vert)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void InitializeAStar()
            {
            }
        }

        public class VisibilityMap
        {
            /// <summary>
            /// A HashSet, so the same post is never listed twice.
            /// </summary>
            public readonly HashSet<CircuitPoint> AvoidPosts = new HashSet<CircuitPoint>();
            private readonly List<Circuit.Elements.WireElm> wires;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public VisibilityMap(List<CircuitElm> boxes, List<Circuit.Elements.WireElm> wires, CircuitPoint startPoint, CircuitPoint endPoint)
            {
            }
        }

        private readonly CirSim circuit;

        private readonly int gridSize;
        /// <summary>
        /// Defaults to 8. gridSize has no initializer and is readonly, so it can only be set in the
        /// constructor.
        /// </summary>
        private readonly int wireMargin = 8;

        private readonly List<Circuit.Elements.WireElm> wires;
        private readonly List<CircuitElm> boxes;

        private int initialDir;
        private int finalDir;

        private Astar.VisibilityMap vmap;
        private Astar.Graph graph;

        public Astar.Graph Vertices
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
        }

        public Astar.VisibilityMap Visibility
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
        }

        public List<CircuitElm> Boxes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Static, so one instance is shared by every caller in the process.
        /// </summary>
        public static Astar debugAstar;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Astar(CirSim circuit, IEnumerable<CircuitElm> avoidList)
        {
        }
    }
}
