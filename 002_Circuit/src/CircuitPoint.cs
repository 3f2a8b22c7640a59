using System.Drawing;
using System.Runtime.CompilerServices;

namespace Circuit {

	public class CircuitPoint {
		public int X, Y;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public CircuitPoint () {}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CircuitPoint(CircuitPoint o) {
            X = o.X;
            Y = o.Y;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CircuitPoint(PointF o) {
            X = (int) o.X;
            Y = (int) o.Y;
        }

        /// <summary>
        /// A touch's whole-unit position, as the canvas gives it.
        /// </summary>
        public CircuitPoint(Point o) : this(o.X, o.Y) {}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CircuitPoint(int xx, int yy)
        {
            X = xx;
            Y = yy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CircuitPoint(float xx, float yy) {
            X = (int) xx;
            Y = (int) yy;
        }

        public static implicit operator CircuitPoint(Point p) => new CircuitPoint(p.X, p.Y);

        /// <summary>
        /// Moves the point by dx, dy.
        /// </summary>
        public void Translate(int dx, int dy)
        {
            X += dx;
            Y += dy;
        }

        /// <summary>
        /// A new point, this one moved by d.
        /// </summary>
        public CircuitPoint Translate(CircuitPoint d) => new CircuitPoint(X + d.X, Y + d.Y);

        /// <summary>
        /// Whether the point lies on the segment from a to b, ends included.
        /// </summary>
        public bool TestPointOnLine(CircuitPoint a, CircuitPoint b)
        {
            long cross = (long)(b.X - a.X) * (Y - a.Y) - (long)(b.Y - a.Y) * (X - a.X);
            return cross == 0 && X >= System.Math.Min(a.X, b.X) && X <= System.Math.Max(a.X, b.X) && Y >= System.Math.Min(a.Y, b.Y) && Y <= System.Math.Max(a.Y, b.Y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLocation(CircuitPoint other)
        {
            X = other.X;
            Y = other.Y;
        }
    }
}
