using System.Collections.Generic;
using OpenTK;
using Circuit2.Elements;
using CoreGraphics;
using SceneKit;

namespace Circuit2.Geometry
{
    public struct Box2
    {
        /// <summary>
        /// Bounds built from a set of 2D points.
        /// </summary>
        public Box2(IEnumerable<Vector2> points)
        {
        }
    }
}
