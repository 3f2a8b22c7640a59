/*
 * Builds a circle from a centre point and a radius, storing both as given with no check on the
 * radius's sign or size.
 */
using CoreGraphics;
using OpenTK;
using SceneKit;

namespace Circuit2.Geometry
{
    public partial class Circle
    {
        private float _radius;

        public Circle(Vector2 center, float radius)
        {
            _center = center;
            _radius = radius;
        }

        public void Draw(SCNMatrix4 basis, float width, SCNVector4 color)
        {
        }
    }
}
