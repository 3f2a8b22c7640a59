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
                // Each point's angle is taken relative to firstAngle and wrapped into [0, 360),
                // and the points are compared by those wrapped angles.
                var angleA = GetAngle(a) - firstAngle;
                while (angleA < 0) angleA += 360;
                while (angleA >= 360) angleA -= 360;
                var angleB = GetAngle(b) - firstAngle;
                while (angleB < 0) angleB += 360;
                while (angleB >= 360) angleB -= 360;
                return angleA.CompareTo(angleB);
            });
        }
    }
}
