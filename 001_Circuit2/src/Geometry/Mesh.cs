/*
 * Holds a triangle mesh as parallel vertex and normal arrays, with 16-bit indices, three per
 * triangle, pointing into them.
 */
using OpenTK;

namespace Circuit2.Geometry
{
    public class Mesh
    {
        public Vector3[] Vertices
        {
            get; set;
        }

        public Vector3[] Normals
        {
            get; set;
        }

        private ushort[] _indices;

        public ushort[] TriangleIndices
        {
            get => _indices; set => _indices = value;
        }
    }
}
