/*
 * Turns a parsed VRML scene into a SceneKit node tree. Collect walks the nodes depth first,
 * carrying each Transform's matrix down to its children, and turns every Shape with a known
 * geometry into a placed node paired with its material. ToNode then groups those nodes by equal
 * materials, builds one SceneKit material per group and hangs every shape flat under a single
 * scaled root. Geometry maps boxes, spheres, cylinders, cones and indexed face sets, and gives
 * null for anything else, so such shapes are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Foundation;
using Graph3D.Vrml;
using Graph3D.Vrml.Nodes;
using Graph3D.Vrml.Nodes.Appearance;
using SceneKit;
using UIKit;

namespace Circuit2.FileFormats
{
    public static class VrmlConverter
    {
        /// <summary>
        /// Coordinates are multiplied by this through the root node's scale, not in the vertices
        /// themselves.
        /// </summary>
        const float scale = 2.54f;

        /// <summary>
        /// One comparer instance serves every grouping; it keeps no state.
        /// </summary>
        static readonly MatCompare matCompare = new MatCompare();

        /// <summary>
        /// The scene's shapes under one node scaled by 2.54: shapes whose materials are equal share
        /// one SceneKit material.
        /// </summary>
        public static SCNNode ToNode (VrmlScene scene)
        {
            var shapes = new List<(MaterialNode Material, SCNNode Node)> ();
            foreach (var n in scene.Root)
                Collect (n, SCNMatrix4.Identity, shapes);
            var root = new SCNNode { Scale = new SCNVector3 (scale, scale, scale) };
            // Shapes whose materials have equal colours, shininess and transparency land in one
            // group and so share one material object.
            foreach (var g in shapes.GroupBy (s => s.Material, matCompare)) {
                var material = SCNMaterial.Create ();
                // Transparency becomes alpha: a transparency of 0.25 gives an alpha of 0.75.
                material.Diffuse.Contents = Color (g.Key.DiffuseColor, 1 - g.Key.Transparency);
                material.Emission.Contents = Color (g.Key.EmissiveColor, 1);
                material.Specular.Contents = Color (g.Key.SpecularColor, 1);
                material.Shininess = g.Key.Shininess;
                foreach (var s in g) {
                    // Nodes are added group by group, so the root's child order follows the
                    // materials, not the order in the file.
                    s.Node.Geometry.FirstMaterial = material;
                    root.AddChildNode (s.Node);
                }
            }
            return root;
        }

        /// <summary>
        /// Reads only the first three entries, so each colour array needs at least three.
        /// </summary>
        static UIColor Color (double[] c, double alpha) => UIColor.FromRGBA (c[0], c[1], c[2], alpha);

        /// <summary>
        /// Gathers the shapes under a node, each placed by the transforms above it.
        /// </summary>
        static void Collect (Node n, SCNMatrix4 parent, List<(MaterialNode, SCNNode)> shapes)
        {
            // A null node ends its branch quietly, adding nothing.
            if (n == null)
                return;
            var t = parent;
            if (n.TypeName == "Transform") {
                var tr = n.Numbers ("translation", 0, 0, 0);
                // Rotation defaults to no turn about Z: axis 0 0 1, angle 0.
                var r = n.Numbers ("rotation", 0, 0, 1, 0);
                var s = n.Numbers ("scale", 1, 1, 1);
                // Scale, then rotation about the axis, then translation, then the parent's matrix:
                // a point passes through them in that order, so the parent's transform is applied
                // last.
                t = SCNMatrix4.Scale ((float)s[0], (float)s[1], (float)s[2]) *
                    SCNMatrix4.CreateFromAxisAngle (new SCNVector3 ((float)r[0], (float)r[1], (float)r[2]), (float)r[3]) *
                    SCNMatrix4.CreateTranslation ((float)tr[0], (float)tr[1], (float)tr[2]) * parent;
            }
            // Only a Shape's geometry child is converted; nodes of any other type add nothing
            // themselves but are still searched through their children.
            var geometry = n.TypeName == "Shape" ? Geometry (n.Child ("geometry")) : null;
            if (geometry != null)
                shapes.Add ((n.Child ("appearance")?.Child ("material") as MaterialNode ?? new MaterialNode (), new SCNNode { Geometry = geometry, Transform = t }));
            foreach (var c in n.Children ("children"))
                Collect (c, t, shapes);
        }

        static SCNGeometry Geometry (Node g)
        {
            switch (g?.TypeName) {
            case "Box":
                // Missing fields take defaults: a 2 by 2 by 2 box, a sphere of radius 1, and a
                // cylinder or cone of radius 1 and height 2.
                var size = g.Numbers ("size", 2, 2, 2);
                return SCNBox.Create (size[0], size[1], size[2], 0);
            case "Sphere":
                return SCNSphere.Create (g.Numbers ("radius", 1)[0]);
            case "Cylinder":
                return SCNCylinder.Create (g.Numbers ("radius", 1)[0], g.Numbers ("height", 2)[0]);
            case "Cone":
                // A top radius of 0 closes the cone to a point.
                return SCNCone.Create (0, g.Numbers ("bottomRadius", 1)[0], g.Numbers ("height", 2)[0]);
            case "IndexedFaceSet":
                // The point list holds x, y, z triples; a trailing partial triple is dropped by
                // the integer division, so 7 numbers give 2 vertices.
                var p = g.Child ("coord")?.Numbers ("point") ?? new double[0];
                var vertices = Enumerable.Range (0, p.Length / 3).Select (i => new SCNVector3 ((float)p[3 * i], (float)p[3 * i + 1], (float)p[3 * i + 2])).ToArray ();
                // Each face, its indices ended by -1, is cut into a fan of triangles.
                var triangles = new List<int> ();
                var face = new List<int> ();
                // The appended -1 closes a last face that has no -1 of its own; after a face
                // already closed it meets an empty face and adds nothing.
                foreach (var i in g.Numbers ("coordIndex").Select (x => (int)x).Append (-1)) {
                    if (i >= 0) {
                        face.Add (i);
                        continue;
                    }
                    // Face 0 1 2 3 becomes triangles 0 1 2 and 0 2 3; a face of fewer than three
                    // indices adds none.
                    for (var k = 2; k < face.Count; k++)
                        triangles.AddRange (new[] { face[0], face[k - 1], face[k] });
                    face.Clear ();
                }
                // Indices are written as 4-byte ints in the machine's byte order, matching
                // sizeof(int) as the index size, and triangles.Count / 3 is the number of
                // triangles.
                return SCNGeometry.Create (new[] { SCNGeometrySource.FromVertices (vertices) },
                    new[] { SCNGeometryElement.FromData (NSData.FromArray (triangles.SelectMany (BitConverter.GetBytes).ToArray ()), SCNGeometryPrimitiveType.Triangles, triangles.Count / 3, sizeof (int)) });
            default:
                return null;
            }
        }

        class MatCompare : IEqualityComparer<MaterialNode>
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            public MatCompare ()
            {
            }

            public bool Equals (MaterialNode a, MaterialNode b) =>
                a.DiffuseColor.SequenceEqual (b.DiffuseColor) && a.EmissiveColor.SequenceEqual (b.EmissiveColor) &&
                a.SpecularColor.SequenceEqual (b.SpecularColor) && a.Shininess == b.Shininess && a.Transparency == b.Transparency;

            /// <summary>
            /// The hash uses only the diffuse colour and transparency, which Equals also compares,
            /// so equal materials always hash alike; materials that differ only elsewhere share a
            /// hash and are told apart by Equals.
            /// </summary>
            public int GetHashCode (MaterialNode m) => HashCode.Combine (m.DiffuseColor[0], m.DiffuseColor[1], m.DiffuseColor[2], m.Transparency);
        }
    }
}
