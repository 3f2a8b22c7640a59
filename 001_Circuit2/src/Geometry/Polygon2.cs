/*
 * Keeps a polygon outline as an ordered list of points, closed from the last point back to the
 * first, and splits it into triangles by ear clipping. Triangulate works on a copy, so the stored
 * points stay as they were added. It hands the triangles to TriangulatedPolygon2, which links
 * neighbours.
 */
using System.Collections.Generic;
using System.Linq;
using OpenTK;

namespace Circuit2.Geometry
{
    public class Polygon2
    {
        readonly List<Vector2> points = new List<Vector2>();

        public int EdgeCount => points.Count;

        public Polygon2()
        {
        }

        public Polygon2(List<Vector2> points)
        {
            this.points.AddRange(points);
        }

        public void AddPoint(Vector2 p)
        {
            points.Add(p);
        }

        /// <summary>
        /// Includes the closing edge from the last point to the first; an empty polygon or a single
        /// point gives 0.
        /// </summary>
        public float Circumference => points.Select((p, i) => (points[(i + 1) % points.Count] - p).Length).Sum();

        /// <summary>
        /// Cuts the outline into triangles by clipping ears, turning it counter-clockwise first.
        /// </summary>
        public TriangulatedPolygon2 Triangulate()
        {
            // The sum is twice the signed area, and a negative sum means clockwise, so the copy is
            // reversed; for example (0,0),(0,1),(1,0) sums to -1.
            var ring = points.Select((p, i) => (p.X * points[(i + 1) % points.Count].Y - points[(i + 1) % points.Count].X * p.Y)).Sum() < 0 ? Enumerable.Reverse(points).ToList() : points.ToList();
            var tris = new List<ConnectedTriangle2>();
            while (ring.Count >= 3)
            {
                // Picks the first vertex that passes IsEar, and takes the final three as they
                // stand; with fewer than three points, or no ear, the loop ends with what it has.
                var ear = Enumerable.Range(0, ring.Count).FirstOrDefault(i => ring.Count == 3 || IsEar(ring, i), -1);
                if (ear < 0)
                    break;
                tris.Add(new ConnectedTriangle2(ring[(ear + ring.Count - 1) % ring.Count], ring[ear], ring[(ear + 1) % ring.Count]));
                ring.RemoveAt(ear);
            }
            return new TriangulatedPolygon2(tris);
        }

        static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;

        static bool IsEar(List<Vector2> ring, int i)
        {
            var a = ring[(i + ring.Count - 1) % ring.Count];
            var b = ring[i];
            var c = ring[(i + 1) % ring.Count];
            // The turn a→b→c must be to the left in the counter-clockwise ring, and no other ring
            // point may lie inside or on the triangle; a point equal to a corner is skipped.
            return Cross(b - a, c - b) > 0 && !ring.Any(p => p != a && p != b && p != c && Cross(b - a, p - a) >= 0 && Cross(c - b, p - b) >= 0 && Cross(a - c, p - c) >= 0);
        }

        class MultiEdge
        {
            public int Start;
            public int End;

            public int EdgeCount => End - Start;

            public MultiEdge(int start, int end)
            {
                Start = start;
                End = end;
            }

            /// <summary>
            /// Finds the point strictly between Start and End that lies farthest from segment
            /// Start→End, where End wraps modulo the count; t clamps the projection onto the
            /// segment. With no such point, both results stay -1.
            /// </summary>
            public void GetFarthestVertex(List<Vector2> points, out int vertIndex, out float distanceSquared)
            {
                vertIndex = -1;
                distanceSquared = -1;
                var a = points[Start];
                var d = points[End % points.Count] - a;
                for (var i = Start + 1; i < End; i++)
                {
                    var t = d.LengthSquared > 0 ? MathHelper.Clamp(Vector2.Dot(points[i] - a, d) / d.LengthSquared, 0, 1) : 0;
                    var ds = (points[i] - (a + t * d)).LengthSquared;
                    if (ds > distanceSquared)
                    {
                        vertIndex = i;
                        distanceSquared = ds;
                    }
                }
            }
        }
    }
}
