using Circuit.Elements;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Numerics;

namespace Circuit
{
    /// <summary>
    /// What a hit test found: the end of a wire or part (a post alone, or where several meet), an
    /// editing handle, or the body of an element.
    /// </summary>
    public enum HitType
    {
        End,
        WirePoint,
        WireNode,
        Body
    }

    /// <summary>
    /// The hints a circuit can show, as the dump's "h" line numbers them; none is -1.
    /// </summary>
    public enum HintType
    {
        hint_none = -1,
        hint_LC = 1,
        hint_RC = 2,
        hint_3DB_C = 3,
        hint_TWINT = 4,
        hint_3DB_L = 5
    }

    /// <summary>
    /// What a drag on the canvas does: select and move, or draw a new element.
    /// </summary>
    public enum MouseMode
    {
        Select,
        Draw
    }

    public partial class CirSim
    {
        private partial class AutoRouteComparer
        {
            /// <summary>
            /// Shorter routes first; Reverse puts the longer ones first.
            /// </summary>
            public int Compare(AutoRoute x, AutoRoute y)
            {
                int c = x.Length.CompareTo(y.Length);
                return Reverse ? -c : c;
            }
        }

        public partial class Hit
        {
            public HitType HitType;

            /// <summary>
            /// A post was hit: dragging from it moves that point of the circuit.
            /// </summary>
            public bool IsWiring => HitType == HitType.WirePoint || HitType == HitType.WireNode;
        }

        #region Selection

        /// <summary>
        /// The selected elements, in the circuit's order.
        /// </summary>
        public List<CircuitElm> SelectedElements => elmList.Where(e => e.Selected).ToList();

        static bool At(CircuitPoint a, CircuitPoint b) => a.X == b.X && a.Y == b.Y;

        static bool HasPostAt(CircuitElm ce, CircuitPoint p) => PostIndexAt(ce, p) >= 0;

        static int PostIndexAt(CircuitElm ce, CircuitPoint p)
        {
            for (int i = 0; i != ce.NPostCount; i++)
                if (At(ce.Post(i), p))
                    return i;
            return -1;
        }

        #endregion

        #region The view

        /// <summary>
        /// The host's view of the circuit; the editor hands it over before drawing.
        /// </summary>
        public ICircuitView View { get; set; }

        /// <summary>
        /// How much the view magnifies the circuit, whose origin sits at the view's centre.
        /// </summary>
        public double TransformScale { get; set; } = 1;

        public double TransformScaleInverted => 1 / TransformScale;

        /// <summary>
        /// The circuit's place in its view: scaled, then moved to the view's centre.
        /// </summary>
        public Matrix3x2 Transform
        {
            get
            {
                var b = View?.Bounds ?? RectangleF.Empty;
                return Matrix3x2.CreateScale((float)TransformScale) * Matrix3x2.CreateTranslation(b.Width / 2, b.Height / 2);
            }
            set { TransformScale = value.M11; }
        }

        /// <summary>
        /// A circuit point where the view shows it.
        /// </summary>
        public PointF ToTransformSpace(CircuitPoint p)
        {
            var v = Vector2.Transform(new Vector2(p.X, p.Y), Transform);
            return new PointF(v.X, v.Y);
        }

        PointF ToCircuitSpace(PointF viewPoint)
        {
            var b = View?.Bounds ?? RectangleF.Empty;
            float s = (float)TransformScale;
            return new PointF((viewPoint.X - b.Width / 2) / s, (viewPoint.Y - b.Height / 2) / s);
        }

        #endregion

        #region Hit testing

        /// <summary>
        /// The element under a point of the view, within size view units: posts first, then
        /// bodies unless only posts are asked for; null when there is none.
        /// </summary>
        public Hit HitTest(PointF location, float size, bool postsOnly = false)
        {
            var pt = ToCircuitSpace(location);
            float radius = size / (float)TransformScale;
            var hit = new Hit();
            float minDPoint = radius;
            foreach (var elm in elmList)
                HitTestElm(elm, pt, radius, hit, true, ref minDPoint);
            if (!postsOnly)
                foreach (var elm in elmList)
                    HitTestElm(elm, pt, radius, hit, false, ref minDPoint);
            if (hit.Element == null)
                return null;
            if (hit.Post != null)
            {
                var p = hit.Element.Post(hit.Post.Value);
                hit.HitType = elmList.Count(e => HasPostAt(e, p)) > 1 ? HitType.WireNode : HitType.WirePoint;
            }
            else
                hit.HitType = hit.Point != null ? HitType.End : HitType.Body;
            return hit;
        }

        /// <summary>
        /// Deletes the element a hit test found, with the wires laid to keep it connected.
        /// </summary>
        public bool DeleteHitElement(Hit hit)
        {
            if (hit == null || hit.Element == null)
                return false;
            BeginEdit("Delete");
            ClearSelection();
            hit.Element.Selected = true;
            DeleteSelection();
            EndEdit();
            return true;
        }

        /// <summary>
        /// The element whose body is at a circuit point.
        /// </summary>
        public CircuitElm GetElement(CircuitPoint p)
        {
            var hit = new Hit();
            HitTestElms(elmList, new PointF(p.X, p.Y), GridSize, hit);
            return hit.Element;
        }

        public CircuitElm GetElementByPost(CircuitPoint p) => elmList.LastOrDefault(e => HasPostAt(e, p));

        public CircuitElm GetElementByHandle(CircuitPoint p) => elmList.LastOrDefault(e => e.GetEditHit(IsThemeEditable, new PointF(p.X, p.Y)).HasValue);

        public bool onAnyPostHandle(CircuitPoint p) => GetElementByPost(p) != null;

        public bool onAnyElementHandle(CircuitPoint p) => GetElementByHandle(p) != null;

        #endregion

        #region The editor's drag

        /// <summary>
        /// A drag of the selection or of a new element is under way.
        /// </summary>
        public bool dragging;

        /// <summary>
        /// A rubber band is being pulled, over SelArea in view units.
        /// </summary>
        public bool rubberBandSelect;
        public Rectangle SelArea;

        /// <summary>
        /// Where the drag or the rubber band was last.
        /// </summary>
        public CircuitPoint LastCircuitPoint;

        public MouseMode mouseMode;

        /// <summary>
        /// The post of the element being drawn that stays where the drag began.
        /// </summary>
        public int mousePost;

        public HintType hint_type
        {
            get { return (HintType)hintType; }
            set { hintType = (int)value; }
        }

        /// <summary>
        /// Starts dragging the selection from p; the drag is one edit.
        /// </summary>
        public void DoDragAll(CircuitPoint p)
        {
            BeginEdit("Move");
            dragging = true;
            LastCircuitPoint = new CircuitPoint(p);
        }

        /// <summary>
        /// Starts drawing a wire at p; the drag stretches it.
        /// </summary>
        public void AddElm(CircuitPoint p)
        {
            if (mouseMode != MouseMode.Draw)
                return;
            dragElm = new WireElm(this, p.X, p.Y, p.X, p.Y, 0);
            dragging = true;
        }

        /// <summary>
        /// The finger is lifted: a wire being drawn joins the circuit unless it has no length, a
        /// drag of the selection ends its edit, and the rubber band goes.
        /// </summary>
        public void mouseUp()
        {
            if (dragElm != null)
            {
                var elm = dragElm;
                dragElm = null;
                if (elm.x != elm.x2 || elm.y != elm.y2)
                    AddWire(elm);
            }
            if (dragging)
            {
                dragging = false;
                MoveSelectedEnded();
                EndEdit();
            }
            rubberBandSelect = false;
            SelArea = Rectangle.Empty;
        }

        void AddWire(CircuitElm wire)
        {
            AddElement(wire);
            // An end that lands on a wire joins it there.
            SplitWiresContainingPoint(wire.Post(0));
            SplitWiresContainingPoint(wire.Post(1));
        }

        #endregion

        #region The editing modes' drag

        /// <summary>
        /// The grid point under the finger; while the selection is dragged its ghosts follow it.
        /// </summary>
        public int DragEndGridX
        {
            get { return _dragEnd.X; }
            set { _dragEnd.X = value; UpdateGhosts(); }
        }

        public int DragEndGridY
        {
            get { return _dragEnd.Y; }
            set { _dragEnd.Y = value; UpdateGhosts(); }
        }

        Point _dragEnd, _ghostStart;

        void UpdateGhosts()
        {
            if (GhostElements.Count > 0)
                GhostElementsOffset = new PointF(_dragEnd.X - _ghostStart.X, _dragEnd.Y - _ghostStart.Y);
        }

        /// <summary>
        /// The elements a move of these carries: themselves.
        /// </summary>
        public List<CircuitElm> ToMove(List<CircuitElm> elms) => elms.ToList();

        /// <summary>
        /// The elements being dragged are shown as ghosts from the grid point the drag is at.
        /// </summary>
        public void RecordStateFor(List<CircuitElm> elms)
        {
            GhostElements = elms;
            _ghostStart = _dragEnd;
            GhostElementsOffset = PointF.Empty;
        }

        /// <summary>
        /// The state before a move is kept for undo.
        /// </summary>
        public void PushUndoWithValueCapture()
        {
            BeginEdit("Move");
        }

        /// <summary>
        /// A point or the selection is being dragged. Setting it false ends the drag: the ghosts
        /// go, and a dragged point's wiring is cleaned up as one edit.
        /// </summary>
        public bool DraggingWire
        {
            get { return _draggingWire; }
            set
            {
                _draggingWire = value;
                if (value)
                    return;
                GhostElements = new List<CircuitElm>();
                GhostElementsOffset = PointF.Empty;
                if (_draggedPosts != null)
                {
                    _draggedPosts = null;
                    CleanupWiring();
                    EndEdit();
                }
            }
        }

        bool _draggingWire;
        List<PostRef> _draggedPosts;

        /// <summary>
        /// While dragging, selected elements are not drawn over again.
        /// </summary>
        public bool TransientMode => _draggingWire;

        /// <summary>
        /// Moves the posts dragged from the point `from` to `to`. The first move of a drag takes
        /// every post at `from` and starts the edit.
        /// </summary>
        public bool MoveCircuitPoint(CircuitPoint from, CircuitPoint to)
        {
            if (from == null || At(from, to))
                return false;
            if (_draggedPosts == null)
            {
                _draggedPosts = new List<PostRef>();
                foreach (var ce in elmList)
                    for (int i = 0; i != Math.Min(2, ce.NPostCount); i++)
                        if (At(ce.Post(i), from))
                            _draggedPosts.Add(new PostRef(ce, i));
                if (_draggedPosts.Count == 0)
                {
                    _draggedPosts = null;
                    return false;
                }
                BeginEdit("Move point");
            }
            foreach (var post in _draggedPosts)
                post.Element.MovePointTo(post.Post, to.X, to.Y);
            SetNeedsAnalysis();
            return true;
        }

        /// <summary>
        /// The elements a point drag carries become the selection; true when it changed.
        /// </summary>
        public bool FixSelections(CircuitPoint p)
        {
            bool changed = false;
            if (_draggedPosts == null)
                return false;
            foreach (var post in _draggedPosts)
                if (!post.Element.Selected)
                {
                    post.Element.Selected = true;
                    changed = true;
                }
            return changed;
        }

        /// <summary>
        /// The box of size around p, both in view units over the scale, in circuit units; true
        /// when some element's box holds it.
        /// </summary>
        public bool GetBounds(PointF p, PointF size, out double minPx, out double maxPx, out double minPy, out double maxPy)
        {
            var b = View?.Bounds ?? RectangleF.Empty;
            double cx = p.X - b.Width / 2 / TransformScale, cy = p.Y - b.Height / 2 / TransformScale;
            minPx = cx - size.X / 2;
            maxPx = cx + size.X / 2;
            minPy = cy - size.Y / 2;
            maxPy = cy + size.Y / 2;
            double x0 = minPx, x1 = maxPx, y0 = minPy, y1 = maxPy;
            return elmList.Any(ce => BoundsContainBounds(ce, x0, x1, y0, y1));
        }

        /// <summary>
        /// Whether the element's box holds the box.
        /// </summary>
        public bool BoundsContainBounds(CircuitElm ce, double minPx, double maxPx, double minPy, double maxPy)
        {
            var r = ce.boundingBox;
            return r.Left <= minPx && r.Right >= maxPx && r.Top <= minPy && r.Bottom >= maxPy;
        }

        /// <summary>
        /// Selects what lies in the rectangle between two corners given in view units.
        /// </summary>
        public void SetSelectionsInArea(int x1, int y1, float x2, float y2)
        {
            var a = ToCircuitSpace(new PointF(x1, y1));
            var b = ToCircuitSpace(new PointF(x2, y2));
            SelectArea(new List<PointF> { a, new PointF(b.X, a.Y), b, new PointF(a.X, b.Y) });
        }

        readonly List<CircuitElm> _pressedElms = new List<CircuitElm>();

        /// <summary>
        /// A touch on an element that takes touches, such as a push switch, presses it.
        /// </summary>
        public void ProcessSwitchBounds(CrossGraphics.CanvasTouch touch)
        {
            var p = ToCircuitSpace(touch.Location);
            foreach (var ce in elmList.Where(e => e.UserInteractionEnabled && e.boundingBox.Contains((int)Math.Round(p.X), (int)Math.Round(p.Y))).ToList())
            {
                if (_pressedElms.Contains(ce))
                    continue;
                _pressedElms.Add(ce);
                ce.TouchesBegan(new[] { touch });
            }
        }

        /// <summary>
        /// The touch is over: what it pressed is let go.
        /// </summary>
        public void ProcessSwitchBounds()
        {
            foreach (var ce in _pressedElms)
                ce.TouchesEnded(new CrossGraphics.CanvasTouch[0]);
            _pressedElms.Clear();
        }

        /// <summary>
        /// The grid point the wiring tool is on.
        /// </summary>
        public CircuitPoint selectedPost { get; set; }

        /// <summary>
        /// A press of the wiring tool at the selected post: the first press starts a wire there,
        /// the next ends it, and the wire joins the circuit as one edit. A second press on the
        /// same post drops the wire.
        /// </summary>
        public void WirePress()
        {
            var p = selectedPost;
            if (p == null)
                return;
            if (dragElm == null)
            {
                dragElm = new WireElm(this, p.X, p.Y, p.X, p.Y, 0);
                return;
            }
            var wire = dragElm;
            dragElm = null;
            wire.MovePointTo(1, p.X, p.Y);
            if (wire.x == wire.x2 && wire.y == wire.y2)
                return;
            BeginEdit("Wire");
            AddWire(wire);
            EndEdit();
        }

        #endregion

        #region Creating elements

        /// <summary>
        /// An element of the given dump type, read from the rest of its dump line (x, y, x2, y2,
        /// flags, then its values).
        /// </summary>
        public static CircuitElm CreateCe(CirSim sim, int type, string[] tokens)
        {
            var ctor = type >= 0 && type < dumpTypes.Length ? dumpTypes[type] : null;
            if (ctor == null)
                return null;
            var st = new StringTokenizer(string.Join(" ", tokens), CultureInfo.InvariantCulture);
            int x1 = st.nextInt(), y1 = st.nextInt(), x2 = st.nextInt(), y2 = st.nextInt(), f = st.nextInt();
            return ctor(sim, x1, y1, x2, y2, f, st);
        }

        /// <summary>
        /// The element anew from its own dump line.
        /// </summary>
        CircuitElm Recreate(CircuitElm ce) => CreateCe(this, ce.GetTypeId(), ce.dump().Split(' ').Skip(1).ToArray());

        /// <summary>
        /// Adds elements read apart from this circuit, moved by dx, dy, as the new selection.
        /// </summary>
        void InsertElements(List<CircuitElm> elms, int dx, int dy)
        {
            ClearSelection();
            foreach (var ce in elms)
            {
                ce.Circuit = this;
                ce.Simulation = this;
                if (dx != 0 || dy != 0)
                    ce.Move(dx, dy);
                ce.Selected = true;
                InternalAddElement(ce);
            }
            nodeList.Optimize();
            CleanupWiring();
            SetNeedsAnalysis();
        }

        /// <summary>
        /// The box of the selected elements' posts.
        /// </summary>
        Rectangle SelectedPostsBox()
        {
            Rectangle? box = null;
            foreach (var ce in elmList.Where(e => e.Selected))
                for (int i = 0; i != ce.NPostCount; i++)
                {
                    var r = new Rectangle(ce.Post(i).X, ce.Post(i).Y, 0, 0);
                    box = box == null ? r : Rectangle.Union(box.Value, r);
                }
            return box ?? Rectangle.Empty;
        }

        /// <summary>
        /// Brings an element's posts to its coordinates after a transform changed those alone.
        /// </summary>
        static void Relocate(CircuitElm ce)
        {
            ce.SetPoints(new CircuitPoint(ce.x, ce.y), new CircuitPoint(ce.x2, ce.y2));
            ce.SetPoints();
        }

        /// <summary>
        /// Turns the selection about the grid point nearest its middle.
        /// </summary>
        void TransformSelectionAbout(Matrix3x2 turn, string title, bool keepConnected, bool flip)
        {
            if (NumSelectedElements == 0)
                return;
            var box = SelectedPostsBox();
            var c = snapGrid(new CircuitPoint(box.X + box.Width / 2, box.Y + box.Height / 2));
            var m = Matrix3x2.CreateTranslation(-c.X, -c.Y) * turn * Matrix3x2.CreateTranslation(c.X, c.Y);
            BeginEdit(title);
            MoveSelectedEnded();
            if (keepConnected)
                FindKeepConnected();
            TransformSelected(m, null, keepConnected);
            foreach (var ce in elmList.Where(e => e.Selected))
            {
                Relocate(ce);
                if (flip && ce.CanFlip)
                    ce.Flip();
            }
            MoveSelectedEnded();
            SetNeedsAnalysis();
            EndEdit();
        }

        #endregion
    }
}
