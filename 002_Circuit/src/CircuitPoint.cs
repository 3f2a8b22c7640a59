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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLocation(CircuitPoint other)
        {
            X = other.X;
            Y = other.Y;
        }
    }
}
