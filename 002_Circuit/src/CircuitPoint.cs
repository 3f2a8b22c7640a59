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
        /// The point nearest to (xx, yy).
        /// </summary>
        public CircuitPoint(double xx, double yy)
        {
            X = (int)System.Math.Round(xx);
            Y = (int)System.Math.Round(yy);
        }

        #region Value and vector arithmetic

        // Points compare by their coordinates. The arithmetic treats a point as a vector and
        // gives new points; it never changes the point it is called on.

        public static bool operator ==(CircuitPoint a, CircuitPoint b) => ReferenceEquals(a, b) || !(a is null) && !(b is null) && a.X == b.X && a.Y == b.Y;
        public static bool operator !=(CircuitPoint a, CircuitPoint b) => !(a == b);
        public override bool Equals(object obj) => obj is CircuitPoint p && this == p;
        public override int GetHashCode() => X * 31 + Y;

        public static CircuitPoint operator +(CircuitPoint a, CircuitPoint b) => new CircuitPoint(a.X + b.X, a.Y + b.Y);
        public static CircuitPoint operator -(CircuitPoint a, CircuitPoint b) => new CircuitPoint(a.X - b.X, a.Y - b.Y);
        public static CircuitPoint operator *(CircuitPoint a, double f) => new CircuitPoint(a.X * f, a.Y * f);
        public static CircuitPoint operator /(CircuitPoint a, double d) => new CircuitPoint(a.X / d, a.Y / d);
        public static CircuitPoint operator +(CircuitPoint a, double d) => new CircuitPoint(a.X + d, a.Y + d);
        public static CircuitPoint operator -(CircuitPoint a, double d) => new CircuitPoint(a.X - d, a.Y - d);

        public CircuitPoint Clone() => new CircuitPoint(X, Y);
        public CircuitPoint add(CircuitPoint p) => this + p;
        public CircuitPoint subtract(CircuitPoint p) => this - p;
        public CircuitPoint multiply(double f) => this * f;
        public CircuitPoint divide(double d) => new CircuitPoint(X / d, Y / d);
        public CircuitPoint round() => Clone();
        public CircuitPoint negate() => new CircuitPoint(-X, -Y);
        public double length() => System.Math.Sqrt((double)X * X + (double)Y * Y);
        public double dot(CircuitPoint p) => (double)X * p.X + (double)Y * p.Y;

        /// <summary>
        /// The vector turned a quarter turn, and turned by an angle in degrees.
        /// </summary>
        public CircuitPoint rotate90() => new CircuitPoint(-Y, X);
        public CircuitPoint rotate0(double degrees)
        {
            double a = degrees * System.Math.PI / 180, c = System.Math.Cos(a), s = System.Math.Sin(a);
            return new CircuitPoint(X * c - Y * s, X * s + Y * c);
        }

        /// <summary>
        /// The vector in the same direction with the given length.
        /// </summary>
        public CircuitPoint setLength(double l)
        {
            double len = length();
            return len == 0 ? Clone() : this * (l / len);
        }

        /// <summary>
        /// The point a fraction f of the way to p, moved g across that line.
        /// </summary>
        public CircuitPoint interpolate(CircuitPoint p, double f, double g = 0)
        {
            double dx = p.X - X, dy = p.Y - Y;
            return new CircuitPoint(X + f * dx - g * dy, Y + f * dy + g * dx);
        }

        /// <summary>
        /// The point a distance d along the vector from this point, moved g across it.
        /// </summary>
        public CircuitPoint interpolate(double d, double g) => this + setLength(d) + setLength(g).rotate90();

        public CircuitPoint MidpointFrom(CircuitPoint p) => new CircuitPoint((X + p.X) / 2.0, (Y + p.Y) / 2.0);

        #endregion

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
