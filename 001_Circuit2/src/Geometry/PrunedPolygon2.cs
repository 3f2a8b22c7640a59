/*
 * Turns a triangulated polygon into a 3D mesh. Its triangles are grouped into fans, and each fan
 * becomes a joint at its circle's centre, with the radius as its height. Each joint gathers
 * outline points from the external edges of its complete triangles and from walks across the fan's
 * incomplete edges. Skeleton.ToMesh then raises a tent above and below the plane over each joint's
 * points. All of this runs once in the constructor, and Mesh is fixed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NGraphics;
using OpenTK;
using Vector3 = OpenTK.Vector3;

namespace Circuit2.Geometry
{
    public class PrunedPolygon2
    {
        private List<TriangleFan2> _fans;
        private List<ConnectedTriangle2> _tris;

        /// <summary>
        /// Walks every fan and builds one joint per fan, placed at the fan's circle centre with its
        /// radius as height.
        /// </summary>
        public Mesh Mesh { get; }

        public PrunedPolygon2(TriangulatedPolygon2 poly)
        {
            _tris = poly.Triangles.ToList();
            _fans = new List<TriangleFan2>();
            // Terminal triangles grow their fans first; what they leave makes fans of one triangle.
            foreach (var t in _tris.OrderBy(t => t.TriangleType != ConnectedTriangleType.Terminal))
                if (!t.IsFan)
                    _fans.Add(new TriangleFan2(t));

            var skel = new Skeleton();

            // Build the joints
            foreach (var fan in _fans)
            {
                var j = new Joint(fan.Circle.Center);
                j.Height = (float)fan.Circle.Radius;

                // Add external points
                foreach (var t in fan.CompleteTriangles)
                {
                    for (var e = 0; e < 3; e++)
                    {
                        // An edge is external when no triangle lies across it or the triangle
                        // across it belongs to another fan; a neighbour in no fan counts as
                        // internal. Only the edge's start point e is added.
                        if (t.Neighbors[e] == null || (t.Neighbors[e].IsFan && t.Neighbors[e].Fan != fan))
                        {
                            // External edge
                            j.AddExternalPoints(t.GetPoint(e));
                        }
                    }
                }

                // Add paths between end triangles
                foreach (var edge in fan.IncompleteEdges)
                {
                    if (edge == fan.LastTriangleEdge)
                        continue;

                    // Each of LastTriangle's other incomplete edges starts a walk: the walk adds
                    // the edge's end point, then keeps stepping into neighbours while they belong
                    // to this fan.
                    var t = fan.LastTriangle;
                    j.AddExternalPoints(t.GetPoint((edge + 1) % 3));
                    var n = t.Neighbors[edge];
                    while (n != null && n.Fan == fan)
                    {
                        for (var e2 = 0; e2 < 3; e2++)
                        {
                            // Moves through the first slot of n that doesn't lead back to the
                            // triangle just left (an empty slot counts) and adds that edge's end
                            // point; the walk stops at an empty slot or at another fan.
                            if (n.Neighbors[e2] != t)
                            {
                                t = n;
                                n = n.Neighbors[e2];
                                j.AddExternalPoints(t.GetPoint((e2 + 1) % 3));
                                break;
                            }
                        }
                    }
                }
                skel.Joints.Add(j);
            }

            Mesh = skel.ToMesh();
        }

        /// <summary>
        /// Holds the joints until all fans are read, then meshes them together.
        /// </summary>
        class Skeleton
        {
            public readonly List<Joint> Joints = new List<Joint>();

            /// <summary>
            /// Each joint becomes a tent over its outline, raised to its height above and below the plane.
            /// </summary>
            public Mesh ToMesh()
            {
                var vertices = new List<Vector3>();
                var normals = new List<Vector3>();
                foreach (var j in Joints)
                {
                    // Sorting by angle around the joint makes neighbouring points form the tent's
                    // base edges, running counter-clockwise from the negative x axis.
                    var ps = j.Points.OrderBy(p => Math.Atan2(p.Y - j.Position.Y, p.X - j.Position.X)).Select(p => new Vector3(p.X, p.Y, 0)).ToList();
                    for (var i = 0; i < ps.Count; i++)
                    {
                        // The upper face takes (i, i+1) and the lower (i+1, i), so both normals
                        // face outward: apex (0,0,1), a (1,0,0), b (0,1,0) gives (1,1,1), and the
                        // lower face gives (1,1,-1).
                        foreach (var h in new[] { j.Height, -j.Height })
                        {
                            var apex = new Vector3(j.Position.X, j.Position.Y, h);
                            var a = h > 0 ? ps[i] : ps[(i + 1) % ps.Count];
                            var b = h > 0 ? ps[(i + 1) % ps.Count] : ps[i];
                            var n = Vector3.Cross(a - apex, b - apex);
                            // Drops triangles of near-zero area, as when a and b coincide; a joint
                            // with a single point yields none.
                            if (n.LengthSquared < 1e-12f)
                                continue;
                            vertices.AddRange(new[] { apex, a, b });
                            normals.AddRange(Enumerable.Repeat(n.Normalized(), 3));
                        }
                    }
                }
                // Every triangle has its own three vertices, so the indices simply count up; the
                // ushort cast holds 0 to 65535, and higher counts wrap around.
                return new Mesh
                {
                    Vertices = vertices.ToArray(),
                    Normals = normals.ToArray(),
                    TriangleIndices = Enumerable.Range(0, vertices.Count).Select(i => (ushort)i).ToArray(),
                };
            }
        }

        /// <summary>
        /// Collects one fan's outline points around its centre, together with the tent height.
        /// </summary>
        class Joint
        {
            const float Eps = 1e-6f;
            const float EpsSquared = 1e-12f;

            public float Height;
            public readonly Vector2 Position;
            public readonly List<Vector2> Points = new List<Vector2>();

            public Joint(Vector2 pos)
            {
                Position = pos;
            }

            /// <summary>
            /// A point already held (within Eps) is not added again.
            /// </summary>
            public void AddExternalPoints(params Vector2[] points)
            {
                // Each new point is checked against every held point, so adding n points takes
                // about n² comparisons.
                foreach (var p in points)
                    if (!Points.Any(q => (q - p).LengthSquared < EpsSquared))
                        Points.Add(p);
            }
        }
    }
}
