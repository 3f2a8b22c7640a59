using OpenTK;

namespace Circuit2.Geometry
{
    public class Mesh
    {
        public Vector3[] Vertices
        {
            set { }
        }

        public Vector3[] Normals
        {
            set { }
        }

        private ushort[] _indices;

        public ushort[] TriangleIndices
        {
            set { }
        }
    }
}
