/*
 * Stores a plane as the coefficients of Ax + By + Cz + D = 0, built from a normal and either an
 * offset, a point, or nothing for a plane through the origin.
 */
using SceneKit;

namespace Circuit2.Geometry
{
    public struct Plane
    {
        public float A;
        public float B;
        public float C;
        public float D;

        public Plane(SCNVector4 n, float d)
        {
            A = n.X;
            B = n.Y;
            C = n.Z;
            D = d;
        }

        public Plane(SCNVector3 n, SCNVector3 p)
        {
            A = n.X;
            B = n.Y;
            C = n.Z;
            // D makes the equation zero at p: for normal (0,0,1) and p at z = 2, D is -2.
            D = -(A * p.X + B * p.Y + C * p.Z);
        }

        public Plane(SCNVector3 n)
        {
            A = (float)n.X;
            B = (float)n.Y;
            C = (float)n.Z;
            D = 0;
        }
    }
}
