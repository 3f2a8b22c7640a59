/*
 * Gives read-only access to the circle's centre, stored as a vector, and to its radius.
 */
using OpenTK;

namespace Circuit2.Geometry
{
    public partial class Circle
    {
        private Vector2 _center;

        public Vector2 Center => _center;

        /// <summary>
        /// The circle's radius.
        /// </summary>
        public double Radius => _radius;
    }
}
