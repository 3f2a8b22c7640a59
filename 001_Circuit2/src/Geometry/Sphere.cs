using SceneKit;

namespace Circuit2.Geometry
{
    public class Sphere
    {
        public float Radius;

        public Sphere()
        {
        }

        /// <summary>
        /// Center and radius are accepted but not stored by this constructor.
        /// </summary>
        public Sphere(SCNVector3 center, float radius)
        {
        }
    }
}
