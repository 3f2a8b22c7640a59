using CoreGraphics;
using NGraphics;
using SceneKit;
using System.Collections.Generic;
using OpenTK;
using static Examples.Primitive;

namespace Circuit2.Geometry
{
    public class TriangulatedPolygon2
    {
        private List<ConnectedTriangle2> _tris;

        public IEnumerable<ConnectedTriangle2> Triangles { get; }

        public TriangulatedPolygon2(IEnumerable<ConnectedTriangle2> tris)
        {
        }

    }
}
