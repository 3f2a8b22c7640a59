using System.Collections.Generic;
using OpenTK;

namespace Circuit2.Geometry
{
    public class Polygon2
    {
        public int EdgeCount { get; } = 0;

        public Polygon2()
        {
        }

        public Polygon2(List<Vector2> points)
        {
        }

        public void AddPoint(Vector2 p)
        {
        }

        public float Circumference { get; } = 0;

        class MultiEdge
        {
            public int Start;
            public int End;

            public int EdgeCount { get; } = 0;

            public MultiEdge(int start, int end)
            {
            }

            public void GetFarthestVertex(List<Vector2> points, out int vertIndex, out float distanceSquared)
            {
            }
        }
    }
}
