/*
 * A vector of three unsigned 16-bit parts, each from 0 to 65535, which the constructor sets
 * together.
 */
using CoreGraphics;
using System.Runtime.CompilerServices;

namespace Circuit2
{
    public struct SCNVector3us
    {
        public ushort X;
        public ushort Y;
        public ushort Z;

        [MethodImpl (MethodImplOptions.NoInlining)]
        public SCNVector3us (ushort x, ushort y, ushort z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
