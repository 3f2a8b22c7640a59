/*
 * Holds a sphere's centre and radius; the empty constructor leaves both at zero.
 */
using SceneKit;

namespace Circuit2.Geometry
{
    public class Sphere
    {
        public float Radius;
        public SCNVector3 Center;

        public Sphere()
        {
        }

        public Sphere(SCNVector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }
}
