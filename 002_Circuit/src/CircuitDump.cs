/*
 * Grows a rectangle so it covers a point, and declares an empty line segment type and a partial
 * point equality comparer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Circuit
{
    public static class RectangleEx
    {
        public static void ExpandToInclude(ref Rectangle box, CircuitPoint p)
        {
            // Width and height come from the old edges before X and Y move. For example, box
            // (10,10,5,5) and point (2,20) give (2,10,13,10).
            box.Width = (int)Math.Max(box.Right, p.X) - (int)Math.Min(box.Left, p.X);
            box.Height = (int)Math.Max(box.Bottom, p.Y) - (int)Math.Min(box.Top, p.Y);
            box.X = (int)Math.Min(box.Left, p.X);
            box.Y = (int)Math.Min(box.Top, p.Y);
        }
    }

    public class LineSegment
    {   
    }
    public partial class CircuitPointEqualityCompare : IEqualityComparer<CircuitPoint>
    {
    }
}
