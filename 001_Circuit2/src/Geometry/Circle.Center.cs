using OpenTK;

namespace Circuit2.Geometry
{
    public partial class Circle
    {
        private Vector2 _center;

        public Vector2 Center => _center;

        /// <summary>
        /// The height the outline is raised to over the centre: the circle's radius.
        /// </summary>
        public double LocalZ => _radius;
    }
}
