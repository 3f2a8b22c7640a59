using System;
using System.Linq;
using CoreGraphics;
using OpenTK;
using SceneKit;

namespace Circuit2.Geometry
{
    public class ConnectedTriangle2
    {
        readonly Vector2[] points;

        /// <summary>
        /// One slot per triangle edge; a null slot means that edge has no neighbouring triangle.
        /// </summary>
        public readonly ConnectedTriangle2[] Neighbors = new ConnectedTriangle2[3];
        public TriangleFan2 Fan;
        public bool IsFan => Fan != null;
        /// <summary>
        /// Edge e runs from point e to point e + 1; either index is -1 when the triangle has no such edge.
        /// </summary>
        public int FirstInternalEdge => Array.FindIndex(Neighbors, n => n != null);
        public int FirstExternalEdge => Array.FindIndex(Neighbors, n => n == null);

        public ConnectedTriangleType TriangleType => (ConnectedTriangleType)Neighbors.Count(n => n != null);

        public ConnectedTriangle2(Vector2 a, Vector2 b, Vector2 c)
        {
            points = new[] { a, b, c };
        }

        public Vector2 GetPoint(int i) => points[i];
    }
}
