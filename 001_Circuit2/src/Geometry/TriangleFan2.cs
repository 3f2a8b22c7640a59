using System;
using OpenTK;

namespace Circuit2.Geometry
{
    public partial class TriangleFan2
    {
        public Circle Circle;
        public ConnectedTriangle2 LastTriangle;
        public int LastTriangleEdge;

        public void OrderPoints()
        {
            // Starting angle, taken from the neighbour across the last triangle's edge, relative
            // to the circle centre.
            var firstAngle = GetAngle(LastTriangle.Neighbors[LastTriangleEdge].GetPoint(0)) - GetAngle(Circle.Center);
            points.Sort((a, b) =>
            {
                // The angle difference is wrapped upward by whole turns of 360 until it is at
                // least firstAngle, so the comparer yields -1 only when the wrapped value is below
                // firstAngle.
                var delAngle = GetAngle(a) - GetAngle(b);
                while (delAngle < 0) delAngle += 360;
                while (delAngle < firstAngle) delAngle += 360;
                return Math.Sign(delAngle - firstAngle);
            });
        }
    }
}
