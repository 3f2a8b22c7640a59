using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;

namespace Circuit2.Geometry
{
    public partial class TriangleFan2
    {
        List<Vector2> points = new List<Vector2>();

        public readonly List<ConnectedTriangle2> CompleteTriangles = new List<ConnectedTriangle2>();

        /// <summary>
        /// Edges of the last triangle that lead on into triangles of the fan.
        /// </summary>
        public readonly List<int> IncompleteEdges = new List<int>();

        /// <summary>
        /// The direction from the circle's centre to p, in degrees.
        /// </summary>
        public double GetAngle(Vector2 p) => Math.Atan2(p.Y - Circle.Center.Y, p.X - Circle.Center.X) * 180 / Math.PI;

        /// <summary>
        /// Grows from a terminal triangle across its internal edge into span triangles while the fan's points
        /// lie within the circle on the edge to cross. Any other triangle is a fan of its own around its centre.
        /// </summary>
        public TriangleFan2(ConnectedTriangle2 t)
        {
            points.AddRange(Enumerable.Range(0, 3).Select(t.GetPoint));
            var e = t.FirstInternalEdge;
            if (t.TriangleType != ConnectedTriangleType.Terminal)
            {
                var c = (points[0] + points[1] + points[2]) / 3;
                Circle = new Circle(c, points.Average(p => (p - c).Length));
                CompleteTriangles.Add(t);
                t.Fan = this;
                LastTriangle = t;
                LastTriangleEdge = e;
                return;
            }
            while (true)
            {
                CompleteTriangles.Add(t);
                t.Fan = this;
                LastTriangle = t;
                LastTriangleEdge = e;
                var a = t.GetPoint(e);
                var b = t.GetPoint((e + 1) % 3);
                Circle = new Circle((a + b) / 2, (a - b).Length / 2);
                var n = t.Neighbors[e];
                if (n.IsFan || n.TriangleType != ConnectedTriangleType.Span || points.Any(p => (p - Circle.Center).Length > Circle.Radius * 1.0001))
                    break;
                var back = Array.IndexOf(n.Neighbors, t);
                points.Add(n.GetPoint((back + 2) % 3));
                e = n.Neighbors[(back + 1) % 3] != null ? (back + 1) % 3 : (back + 2) % 3;
                t = n;
            }
        }
    }
}
