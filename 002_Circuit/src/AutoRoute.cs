using System.Collections.Generic;
using System.Linq;
using Circuit.Elements;
using System.Runtime.CompilerServices;

namespace Circuit
{
    /// <summary>
    /// Reference to a post on an element
    /// </summary>
    public class PostRef
    {
        /// <summary>
        /// Element and Post are readonly and identify the post. Point and Direction stay writable
        /// so they can change after construction.
        /// </summary>
        public readonly CircuitElm Element;
        public readonly int Post;

        public CircuitPoint Point;
        public int Direction;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PostRef(CircuitElm elm, int post)
        {
            Element = elm;
            Post = post;
            Point = new CircuitPoint(elm.Post(post));
            Direction = FacingOf(elm, post);
        }

        /// <summary>
        /// The way a post of a straight two-post element faces, away from the element: 0 right,
        /// 1 down, 2 left, 3 up; -1 for a slanted element or one with more posts.
        /// </summary>
        public static int FacingOf(CircuitElm elm, int post)
        {
            if (elm.NPostCount != 2)
                return -1;
            CircuitPoint from = elm.Post(1 - post), to = elm.Post(post);
            return WireRouter.Direction(from, to);
        }
    }

    /// <summary>
    /// Connection path between two elements made up of routed wires
    /// </summary>
    public class ConnectionPath
    {
        /// <summary>
        /// Being readonly fixes only the list reference. Nodes can still be added to or removed.
        /// </summary>
        public readonly List<PostRef> Nodes;
        public PostRef Stop;

        /// <summary>
        /// Gets the first element ref in the path
        /// </summary>
        public PostRef First
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Nodes[0];
            }
        }

        /// <summary>
        /// Gets the last element ref in the path
        /// </summary>
        public PostRef Last
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Nodes[Nodes.Count - 1];
            }
        }

        /// <summary>
        /// A path is started from a single PostRef.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConnectionPath(PostRef n)
        {
            Nodes = new List<PostRef> { n };
        }

        public bool IsWirePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Past its start, every post of the path is a wire's.
                return Nodes.Count > 1 && Nodes.Skip(1).All(n => n.Element is WireElm);
            }
        }

        public CircuitPoint FirstPoint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return First.Point;
            }
        }

        public CircuitPoint SecondPoint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Nodes.Count > 1 ? Nodes[1].Point : First.Point;
            }
        }

        public CircuitPoint LastPoint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Stop ?? Last).Point;
            }
        }
    }

    /// <summary>
    /// Simple connection between two elements
    /// </summary>
    class SimpleConnection
    {
        /// <summary>
        /// One post of Element paired with one post of OtherElement, plus the point where they
        /// meet. All fields are public and writable.
        /// </summary>
        public CircuitElm Element;
        public int Post;
        public CircuitElm OtherElement;
        public int OtherPost;
        public CircuitPoint Point;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimpleConnection()
        {
        }
    }

    /// <summary>
    /// Represents an auto route, where a path is a set of rendered wires
    /// </summary>
    public class AutoRoute
    {
        /// <summary>
        /// StartPost is readonly, while Path and both end points can be replaced after
        /// construction.
        /// </summary>
        public readonly PostRef StartPost;

        public ConnectionPath Path;

        public CircuitPoint FromPoint;
        public CircuitPoint ToPoint;

        /// <summary>
        /// These are presumably the same direction codes that WireRouter uses, where -1 means none.
        /// </summary>
        public int InitialDir;
        public int FinalDir;

        /// <summary>
        /// The Preserve fields hold wire properties, such as name, display flags, thickness and
        /// colour channels, to carry over when the route's wires are rebuilt.
        /// </summary>
        public List<ScopeTrack> PreserveScopeRefs;
        public string PreserveName;
        public bool PreserveShowsCurrent;
        public bool PreserveShowsVoltage;
        public bool PreservePolarityReversed;
        public float PreserveThickness;
        public double PreserveR;
        public double PreserveG;
        public double PreserveB;

        /// <summary>
        /// Kept when the editor cleans up routes.
        /// </summary>
        public bool ExemptFromDeletion;

        /// <summary>
        /// The posts the route ends on: its start, and its stop when it has one.
        /// </summary>
        public PostRef Post0 => StartPost;
        public PostRef Post1 => Path?.Stop;

        /// <summary>
        /// A route of no wires, only a start post.
        /// </summary>
        public AutoRoute(PostRef startPost)
        {
            StartPost = startPost;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AutoRoute(PostRef startPost, ConnectionPath path, CircuitPoint fromPoint, CircuitPoint toPoint)
            : this(startPost, path, fromPoint)
        {
            ToPoint = toPoint;
        }

        /// <summary>
        /// The start post moved in a way no offset describes, as in a turn: the route starts again
        /// from where the post is now.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InvalidateFromPoint()
        {
            StartPost.Point = new CircuitPoint(StartPost.Element.Post(StartPost.Post));
            StartPost.Direction = PostRef.FacingOf(StartPost.Element, StartPost.Post);
            FromPoint = new CircuitPoint(StartPost.Point);
            InitialDir = StartPost.Direction;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveFromPoint(int dx, int dy)
        {
            FromPoint = new CircuitPoint(FromPoint.X + dx, FromPoint.Y + dy);
            StartPost.Point = new CircuitPoint(FromPoint);
        }

        /// <summary>
        /// This overload takes no toPoint, so ToPoint is left at its default value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AutoRoute(PostRef startPost, ConnectionPath path, CircuitPoint fromPoint)
        {
            StartPost = startPost;
            Path = path;
            FromPoint = fromPoint;
            InitialDir = startPost.Direction;
            FinalDir = path.Stop != null ? path.Stop.Direction : -1;
        }

        /// <summary>
        /// Determine the physical length in pixels, starting from the
        /// FromPoint and following each route along the wire path
        /// until the node is reach
        /// </summary>
        public double Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Along the path's posts from the start; a route with no wires yet is as long as
                // the way between its ends.
                double length = 0;
                var p = FromPoint;
                foreach (var n in Path.Nodes.Skip(1))
                {
                    length += System.Math.Abs(n.Point.X - p.X) + System.Math.Abs(n.Point.Y - p.Y);
                    p = n.Point;
                }
                if (ToPoint != null)
                    length += System.Math.Abs(ToPoint.X - p.X) + System.Math.Abs(ToPoint.Y - p.Y);
                return length;
            }
        }
    }
}
