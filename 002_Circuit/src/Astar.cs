/*
 * Finds rectilinear wire routes between two points that go around the circuit's elements.
 * WireRouter holds the obstacles: the posts and boxes of the elements to avoid, the existing
 * wires, and padded circuit bounds. It decides whether a straight run is allowed and what it
 * costs. Route lays horizontal and vertical candidate lines through the two ends, a margin outside
 * each box, and around everything. It then runs A* over the line crossings, using
 * FastPriorityQueue and a Manhattan-distance estimate. Graph creates vertices lazily as the search
 * expands them. The result is reduced to its corners, or becomes an L-shaped line when no route is
 * found.
 */
using Circuit.Elements;
using Priority_Queue;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
        /// Used as a set of post positions compared by value; every stored value is true.
        /// </summary>
        private Dictionary<CircuitPoint, bool> _avoidPosts;
        /// <summary>
        /// Element boxes other than wires. The ignoreBoxes lists in CanRun and BoxesAt hold indices
        /// into this array, so its order must not change after construction.
        /// </summary>
        private Rectangle[] _avoidBoxes;
        /// <summary>
        /// Wires never block a run here; they only raise its cost in Cost when a run lies along
        /// them.
        /// </summary>
        private CircuitElm[] _wires;

        private Rectangle _circuitBounds;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WireRouter(CirSim circuit, IEnumerable<CircuitElm> avoidList, int initialDir, int finalDir)
        {
            _initialDir = initialDir;
            _finalDir = finalDir;
            // Copied once so the sequence is not enumerated again by each of the loops and queries
            // below.
            var avoid = avoidList.ToList();
            _avoidPosts = new Dictionary<CircuitPoint, bool>(new CircuitPointEqualityCompare());
            foreach (var ce in avoid)
                for (int i = 0; i != ce.NPostCount; i++)
                    _avoidPosts[new CircuitPoint(ce.Post(i))] = true;
            _avoidBoxes = avoid.Where(ce => !(ce is WireElm)).Select(ce => ce.boundingBox).ToArray();
            _wires = avoid.Where(ce => ce is WireElm).ToArray();
            // The search keeps within a few grid steps of everything there is.
            _circuitBounds = Rectangle.Empty;
            foreach (var ce in avoid)
                for (int i = 0; i != ce.NPostCount; i++)
                    _circuitBounds = Include(_circuitBounds, ce.Post(i));
            foreach (var b in _avoidBoxes)
                _circuitBounds = _circuitBounds.IsEmpty ? b : Rectangle.Union(_circuitBounds, b);
            // Example: with GridSize 8 the bounds grow by 32 on every side.
            _circuitBounds.Inflate(4 * circuit.GridSize, 4 * circuit.GridSize);
        }

        static Rectangle Include(Rectangle r, CircuitPoint p)
        {
            // Rectangle.Union would stretch an empty rectangle's bounds out to the origin, so the
            // first point starts a fresh one-pixel rectangle instead.
            if (r.IsEmpty)
                return new Rectangle(p.X, p.Y, 1, 1);
            return Rectangle.Union(r, new Rectangle(p.X, p.Y, 1, 1));
        }

        public int InitialDir => _initialDir;
        public int FinalDir => _finalDir;

        /// <summary>
        /// The way from a to b along one axis: 0 right, 1 down, 2 left, 3 up; -1 when they are the
        /// same point or not in line.
        /// </summary>
        public static int Direction(CircuitPoint a, CircuitPoint b)
        {
            // Example: from (0,0) to (16,0) gives 0, to (0,-8) gives 3, and to (8,8) gives -1.
            if (a.Y == b.Y && a.X != b.X)
                return b.X > a.X ? 0 : 2;
            if (a.X == b.X && a.Y != b.Y)
                return b.Y > a.Y ? 1 : 3;
            return -1;
        }

        /// <summary>
        /// Whether a wire may run straight from a to b: it stays in the circuit's area, crosses no
        /// part's box but those ignored, and passes over no post but those the route joins.
        /// </summary>
        public bool CanRun(CircuitPoint a, CircuitPoint b, ICollection<int> ignoreBoxes, CircuitPoint start, CircuitPoint end)
        {
            // Only the far end is checked against the bounds; the near end is a vertex the search
            // has already reached.
            if (!_circuitBounds.Contains(b.X, b.Y))
                return false;
            int x0 = System.Math.Min(a.X, b.X), x1 = System.Math.Max(a.X, b.X);
            int y0 = System.Math.Min(a.Y, b.Y), y1 = System.Math.Max(a.Y, b.Y);
            for (int i = 0; i != _avoidBoxes.Length; i++)
            {
                var r = _avoidBoxes[i];
                if (ignoreBoxes.Contains(i))
                    continue;
                // A strict overlap test against the box shrunk by one on its right and bottom.
                // Example: for a box with Left 10 and Right 20, a run ending at x 10 or starting
                // at x 19 passes. A run along the box's top row or its last row also passes.
                if (x1 > r.Left && x0 < r.Right - 1 && y1 > r.Top && y0 < r.Bottom - 1)
                    return false;
            }
            foreach (var p in _avoidPosts.Keys)
            {
                // Posts lying on either end of the span count as well, so a run cannot stop on a
                // foreign post either.
                if (p.X < x0 || p.X > x1 || p.Y < y0 || p.Y > y1)
                    continue;
                bool joined = (p.X == start.X && p.Y == start.Y) || (p.X == end.X && p.Y == end.Y);
                if (!joined)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The boxes a point lies inside; a route may leave or reach its own ends through them.
        /// </summary>
        public List<int> BoxesAt(CircuitPoint p)
        {
            // Returns indices into _avoidBoxes, the same numbering CanRun's ignoreBoxes uses.
            var list = new List<int>();
            for (int i = 0; i != _avoidBoxes.Length; i++)
                if (_avoidBoxes[i].Contains(p.X, p.Y))
                    list.Add(i);
            return list;
        }

        /// <summary>
        /// The cost of a run from a to b after arriving in direction dirIn: its length, a penalty
        /// for each bend, and more for running along a wire already there.
        /// </summary>
        public double Cost(CircuitPoint a, CircuitPoint b, int dirIn, int bendPenalty)
        {
            int dir = Direction(a, b);
            // Runs are along one axis, so this is simply their length.
            double cost = System.Math.Abs(b.X - a.X) + System.Math.Abs(b.Y - a.Y);
            // A dirIn of -1 charges no bend. Example: arriving going right (0), then running 24
            // down (1) with a penalty of 16, costs 40.
            if (dirIn >= 0 && dir != dirIn)
                cost += bendPenalty;
            foreach (var w in _wires)
            {
                CircuitPoint p = w.Post(0), q = w.Post(1);
                // The wire must lie on the run's own row, and the two spans must overlap by more
                // than a point. A wire that only touches the run's end does not count.
                bool sameRow = a.Y == b.Y && p.Y == a.Y && q.Y == a.Y && System.Math.Max(p.X, q.X) > System.Math.Min(a.X, b.X) && System.Math.Min(p.X, q.X) < System.Math.Max(a.X, b.X);
                bool sameColumn = a.X == b.X && p.X == a.X && q.X == a.X && System.Math.Max(p.Y, q.Y) > System.Math.Min(a.Y, b.Y) && System.Math.Min(p.Y, q.Y) < System.Math.Max(a.Y, b.Y);
                if (sameRow || sameColumn)
                    cost += 4 * bendPenalty;
            }
            return cost;
        }
    }

    /// <summary>
    /// Describes the Astar search model and graph
    /// </summary>
    public class Astar
    {
        /// <summary>
        /// One candidate corner of a route, at the crossing of an X line and a Y line. It is also
        /// the node type held in the A* priority queue.
        /// </summary>
        public class Vertex : FastPriorityQueueNode
        {
            public readonly CircuitPoint Point;
            /// <summary>
            /// Indices of boxes that runs from this vertex may cross, so the route can leave or
            /// enter the elements at its own ends.
            /// </summary>
            public readonly List<int> IgnoreBoxes;
            /// <summary>
            /// 1 for the start, 2 for the end, 0 for any other vertex.
            /// </summary>
            public readonly int VertexType;

            /// <summary>
            /// Null until EnsureNeighbors fills it for the first time.
            /// </summary>
            public List<Vertex> Neighbors;
            public Vertex Parent;

            public double G; // path length so far
            public double H; // heuristic estimate

            /// <summary>
            /// IsOpen means the vertex waits in the queue; IsClosed means it has been taken out and
            /// expanded.
            /// </summary>
            public bool IsOpen;
            public bool IsClosed;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Vertex(CircuitPoint point, List<int> ignoreBoxes, int vertexType)
            {
                Point = point;
                IgnoreBoxes = ignoreBoxes;
                VertexType = vertexType;
            }

            /// <summary>
            /// The way the search arrived here; -1 at the start.
            /// </summary>
            public int ArrivalDir => Parent == null ? -1 : WireRouter.Direction(Parent.Point, Point);
        }

        public class Graph
        {
            /// <summary>
            /// A set of line coordinates that can be asked for the nearest line on each side of a
            /// value.
            /// </summary>
            public class LineIndex
            {
                private bool needsSort = false;
                public readonly List<int> Lines = new List<int>();
                private readonly HashSet<int> lineSet = new HashSet<int>();

                [MethodImpl(MethodImplOptions.NoInlining)]
                public void Add(int x)
                {
                    // The HashSet drops duplicates, such as when the start and end share an X
                    // coordinate.
                    if (lineSet.Add(x))
                    {
                        Lines.Add(x);
                        needsSort = true;
                    }
                }

                /// <summary>
                /// The lines before and after x; x itself where there is none.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public void GetNeighbors(int x, out int px, out int nx)
                {
                    // Sorting is put off until the first query after new lines are added.
                    if (needsSort)
                    {
                        Lines.Sort();
                        needsSort = false;
                    }
                    // Example with Lines [0,16,40]: x 16 gives 0 and 40; x 20 (not found, ~i is 2)
                    // gives 16 and 40; x 40 gives 16 and, having nothing after it, 40 itself.
                    int i = Lines.BinarySearch(x);
                    int before = i >= 0 ? i - 1 : ~i - 1;
                    int after = i >= 0 ? i + 1 : ~i;
                    px = before >= 0 ? Lines[before] : x;
                    nx = after < Lines.Count ? Lines[after] : x;
                }
            }

            private readonly Astar.VisibilityMap vmap;
            private Astar.Vertex endVert;
            /// <summary>
            /// Keyed by point value, so each grid crossing has at most one vertex.
            /// </summary>
            public readonly Dictionary<CircuitPoint, Vertex> Vertices = new Dictionary<CircuitPoint, Vertex>(new CircuitPointEqualityCompare());

            public readonly Astar.Graph.LineIndex XLines;
            public readonly Astar.Graph.LineIndex YLines;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Graph(Astar.VisibilityMap vmap)
            {
                this.vmap = vmap;
                XLines = new LineIndex();
                YLines = new LineIndex();
                foreach (var x in vmap.XLines)
                    XLines.Add(x);
                foreach (var y in vmap.YLines)
                    YLines.Add(y);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void AddIntermediateVertex(int x, int y)
            {
                var p = new CircuitPoint(x, y);
                // An existing vertex keeps its parent, costs and open or closed state.
                if (Vertices.ContainsKey(p))
                    return;
                bool isEnd = x == vmap.End.X && y == vmap.End.Y;
                // Only the end vertex starts out ignoring the boxes it lies in, so the route can
                // reach the post inside its own element.
                var v = new Vertex(p, isEnd ? vmap.Router.BoxesAt(p) : new List<int>(), isEnd ? 2 : 0);
                Vertices[p] = v;
                if (isEnd)
                    endVert = v;
            }

            /// <summary>
            /// Links a vertex to the next vertex along each line through it that a wire may run to.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void EnsureNeighbors(Vertex vert)
            {
                // Neighbours are worked out once per vertex and the list is then reused.
                if (vert.Neighbors != null)
                    return;
                vert.Neighbors = new List<Vertex>();
                XLines.GetNeighbors(vert.Point.X, out int px, out int nx);
                YLines.GetNeighbors(vert.Point.Y, out int py, out int ny);
                // The nearest crossing left, right, above and below. Where no line lies on a side,
                // GetNeighbors returns the vertex's own coordinate, and that candidate is skipped
                // just below.
                var candidates = new[] { new CircuitPoint(px, vert.Point.Y), new CircuitPoint(nx, vert.Point.Y), new CircuitPoint(vert.Point.X, py), new CircuitPoint(vert.Point.X, ny) };
                foreach (var c in candidates)
                {
                    if (c.X == vert.Point.X && c.Y == vert.Point.Y)
                        continue;
                    bool toEnd = c.X == vmap.End.X && c.Y == vmap.End.Y;
                    // Union builds a new list, so the extra boxes around the end apply to this
                    // step only and do not change vert's own IgnoreBoxes.
                    var ignore = toEnd ? vert.IgnoreBoxes.Union(vmap.Router.BoxesAt(c)).ToList() : vert.IgnoreBoxes;
                    if (!vmap.Router.CanRun(vert.Point, c, ignore, vmap.Start, vmap.End))
                        continue;
                    // Checked before AddIntermediateVertex, which would make every candidate look
                    // already known.
                    bool isNew = !Vertices.ContainsKey(c);
                    AddIntermediateVertex(c.X, c.Y);
                    var n = Vertices[c];
                    // A vertex inside a box the search left the start through may leave it too.
                    if (isNew && n.VertexType == 0)
                        n.IgnoreBoxes.AddRange(vert.IgnoreBoxes.Intersect(vmap.Router.BoxesAt(c)));
                    // A vertex that is already closed is not linked again.
                    if (!n.IsClosed)
                        vert.Neighbors.Add(n);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void RemoveVertex(Astar.Vertex vert)
            {
                Vertices.Remove(vert.Point);
            }

            /// <summary>
            /// Starts a search: only the start vertex, nothing open or closed yet.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void InitializeAStar()
            {
                // Drops every vertex from an earlier search, so none of its parents or costs carry
                // over.
                Vertices.Clear();
                endVert = null;
                // The start has type 1 and may leave through any box it lies in.
                var start = new Vertex(vmap.Start, vmap.Router.BoxesAt(vmap.Start), 1);
                Vertices[vmap.Start] = start;
            }

            public Vertex Start => Vertices[vmap.Start];
        }

        public class VisibilityMap
        {
            /// <summary>
            /// Posts of the boxes, minus the route's own start and end.
            /// </summary>
            public readonly HashSet<CircuitPoint> AvoidPosts = new HashSet<CircuitPoint>(new CircuitPointEqualityCompare());
            private readonly List<Circuit.Elements.WireElm> wires;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public VisibilityMap(List<CircuitElm> boxes, List<Circuit.Elements.WireElm> wires, CircuitPoint startPoint, CircuitPoint endPoint)
            {
                this.wires = wires;
                Start = startPoint;
                End = endPoint;
                foreach (var ce in boxes)
                    for (int i = 0; i != ce.NPostCount; i++)
                    {
                        var p = ce.Post(i);
                        if (!(p.X == startPoint.X && p.Y == startPoint.Y) && !(p.X == endPoint.X && p.Y == endPoint.Y))
                            AvoidPosts.Add(new CircuitPoint(p));
                    }
            }

            public readonly CircuitPoint Start, End;
            /// <summary>
            /// Set by Route right after construction; Graph reaches CanRun and BoxesAt through it.
            /// </summary>
            public WireRouter Router;

            /// <summary>
            /// The lines a route may run along: through its ends, along the boxes' sides a margin
            /// off, and around everything.
            /// </summary>
            public readonly List<int> XLines = new List<int>(), YLines = new List<int>();
        }

        private readonly CirSim circuit;

        private readonly int gridSize;
        /// <summary>
        /// In pixels; Route uses the larger of this and the grid size.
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
                return graph;
            }
        }

        public Astar.VisibilityMap Visibility
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return vmap;
            }
        }

        public List<CircuitElm> Boxes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return boxes;
            }
        }

        public static Astar debugAstar;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Astar(CirSim circuit, IEnumerable<CircuitElm> avoidList)
        {
            this.circuit = circuit;
            gridSize = circuit.GridSize;
            var avoid = avoidList.ToList();
            // Wires and other elements are kept apart: only non-wire elements add lines around
            // their boxes.
            wires = avoid.OfType<Circuit.Elements.WireElm>().ToList();
            boxes = avoid.Where(ce => !(ce is Circuit.Elements.WireElm)).ToList();
        }

        /// <summary>
        /// The corners of the cheapest wire route from start to end that the router allows, both
        /// ends included; a straight or once-bent line when there is none.
        /// </summary>
        public List<CircuitPoint> Route(CircuitPoint start, CircuitPoint end, WireRouter router)
        {
            // Copied from the router each call, because the search loop below reads them.
            initialDir = router.InitialDir;
            finalDir = router.FinalDir;
            vmap = new VisibilityMap(boxes, wires, start, end) { Router = router };
            // Example: a grid of 16 gives a margin of 16; a grid of 4 gives 8.
            int margin = System.Math.Max(wireMargin, gridSize);
            // Rounds to the nearest grid multiple, and Math.Round takes a midpoint to the even
            // quotient. Example with a grid of 8: 13 gives 16, 12 gives 16, and 4 gives 0.
            int Snap(int v) => (int)System.Math.Round((double)v / gridSize) * gridSize;
            vmap.XLines.AddRange(new[] { start.X, end.X });
            vmap.YLines.AddRange(new[] { start.Y, end.Y });
            int minX = System.Math.Min(start.X, end.X), maxX = System.Math.Max(start.X, end.X);
            int minY = System.Math.Min(start.Y, end.Y), maxY = System.Math.Max(start.Y, end.Y);
            foreach (var b in boxes.Select(ce => ce.boundingBox))
            {
                // Lines just outside each box on all four sides, where a route can pass it.
                vmap.XLines.Add(Snap(b.Left - margin));
                vmap.XLines.Add(Snap(b.Right + margin));
                vmap.YLines.Add(Snap(b.Top - margin));
                vmap.YLines.Add(Snap(b.Bottom + margin));
                minX = System.Math.Min(minX, b.Left); maxX = System.Math.Max(maxX, b.Right);
                minY = System.Math.Min(minY, b.Top); maxY = System.Math.Max(maxY, b.Bottom);
            }
            // A frame two margins outside the ends and every box, so a path around everything is
            // always on the grid.
            vmap.XLines.AddRange(new[] { Snap(minX - 2 * margin), Snap(maxX + 2 * margin) });
            vmap.YLines.AddRange(new[] { Snap(minY - 2 * margin), Snap(maxY + 2 * margin) });
            graph = new Graph(vmap);
            graph.InitializeAStar();

            // The starting capacity of 64 is doubled below whenever the queue is full.
            var open = new FastPriorityQueue<Vertex>(64);
            var first = graph.Start;
            first.IsOpen = true;
            // G defaults to 0 at the start, so the first priority is the Manhattan distance to the
            // end.
            first.H = Distance(start, end);
            open.Enqueue(first, first.H);
            while (open.Count > 0)
            {
                // The lowest G+H; equal priorities come out in the order they were enqueued.
                var v = open.First;
                open.Remove(v);
                v.IsOpen = false;
                v.IsClosed = true;
                // The end is tested when it is taken out, not when it is queued, so the route
                // returned is the cheapest the search found.
                if (v.Point.X == end.X && v.Point.Y == end.Y)
                    return PathTo(v);
                graph.EnsureNeighbors(v);
                foreach (var n in v.Neighbors)
                {
                    // A neighbour may have been closed after the list was built, so it is checked
                    // again here.
                    if (n.IsClosed)
                        continue;
                    // A route leaves its start and reaches its end from outside their elements.
                    int dir = WireRouter.Direction(v.Point, n.Point);
                    // Example: an initialDir of 0 bars a first step in direction 2. A finalDir of
                    // 3 bars arriving at the end while moving up.
                    if ((v.Parent == null && initialDir >= 0 && dir == (initialDir + 2) % 4) || (n.VertexType == 2 && finalDir >= 0 && dir == finalDir))
                        continue;
                    // Leaving the start against the way its post faces, or reaching the end other
                    // than head on, counts as a bend.
                    int dirIn = v.Parent == null ? initialDir : v.ArrivalDir;
                    // The bend penalty is two grid steps.
                    double g = v.G + router.Cost(v.Point, n.Point, dirIn, 2 * gridSize);
                    // Head on means moving opposite the way the end post faces. For example, a
                    // post facing right (0) is met moving left (2); any other arrival costs two
                    // more grid steps.
                    if (n.VertexType == 2 && finalDir >= 0 && dir != (finalDir + 2) % 4)
                        g += 2 * gridSize;
                    // A vertex already queued is only updated when this way to it is cheaper.
                    if (n.IsOpen && g >= n.G)
                        continue;
                    n.Parent = v;
                    n.G = g;
                    n.H = Distance(n.Point, end);
                    if (n.IsOpen)
                        open.UpdatePriority(n, n.G + n.H);
                    else
                    {
                        // The queue does not grow by itself, so it is doubled before an Enqueue
                        // that would overflow it.
                        if (open.Count == open.MaxSize)
                            open.Resize(open.MaxSize * 2);
                        n.IsOpen = true;
                        open.Enqueue(n, n.G + n.H);
                    }
                }
            }
            var line = new List<CircuitPoint> { start };
            // The fallback goes along the start's row first and then down the end's column.
            if (start.X != end.X && start.Y != end.Y)
                line.Add(new CircuitPoint(end.X, start.Y));
            line.Add(end);
            return line;
        }

        /// <summary>
        /// Manhattan distance; every run costs at least its length, so this estimate never exceeds
        /// the real remaining cost.
        /// </summary>
        static double Distance(CircuitPoint a, CircuitPoint b) => System.Math.Abs(a.X - b.X) + System.Math.Abs(a.Y - b.Y);

        /// <summary>
        /// The corners from the start to v: points where the route runs on straight are left out.
        /// </summary>
        static List<CircuitPoint> PathTo(Vertex v)
        {
            var pts = new List<CircuitPoint>();
            // Following parents back from v and inserting at the front puts the points in order
            // from start to end.
            for (; v != null; v = v.Parent)
                pts.Insert(0, v.Point);
            // The loop runs backwards so removing a point does not shift the ones still to be
            // checked. Example: (0,0),(16,0),(32,0),(32,16) loses (16,0).
            for (int i = pts.Count - 2; i > 0; i--)
                if (WireRouter.Direction(pts[i - 1], pts[i]) == WireRouter.Direction(pts[i], pts[i + 1]))
                    pts.RemoveAt(i);
            return pts;
        }
    }
}
