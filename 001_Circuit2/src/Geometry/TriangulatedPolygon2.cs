/*
 * Wraps a list of triangles and links each triangle edge to the triangle lying across it.
 */
using CoreGraphics;
using NGraphics;
using SceneKit;
using System.Collections.Generic;
using System.Linq;
using OpenTK;

namespace Circuit2.Geometry
{
    public class TriangulatedPolygon2
    {
        private List<ConnectedTriangle2> _tris;

        public IEnumerable<ConnectedTriangle2> Triangles => _tris;

        /// <summary>
        /// Triangles that share an edge, run the opposite way, become each other's neighbours.
        /// </summary>
        public TriangulatedPolygon2(IEnumerable<ConnectedTriangle2> tris)
        {
            _tris = tris.ToList();
            // Edge e of t runs from point e to e+1 and matches an edge of u that runs the other
            // way; points must be exactly equal. Unmatched slots get null, and each triangle is
            // checked against all others.
            foreach (var t in _tris)
                for (var e = 0; e < 3; e++)
                    t.Neighbors[e] = _tris.FirstOrDefault(u => u != t && Enumerable.Range(0, 3).Any(f => u.GetPoint(f) == t.GetPoint((e + 1) % 3) && u.GetPoint((f + 1) % 3) == t.GetPoint(e)));
        }

    }
}
