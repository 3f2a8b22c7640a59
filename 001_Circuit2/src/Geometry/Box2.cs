/*
 * Builds a 2D box that bounds a set of points.
 */
using System.Collections.Generic;
using OpenTK;
using Circuit2.Elements;
using CoreGraphics;
using SceneKit;

namespace Circuit2.Geometry
{
    public struct Box2
    {
        public readonly Vector2 Min, Max;

        public Box2(IEnumerable<Vector2> points)
        {
            // Starting from the extreme float values lets the first point set both corners. With
            // no points, Min stays above Max.
            Min = new Vector2(float.MaxValue, float.MaxValue);
            Max = new Vector2(float.MinValue, float.MinValue);
            foreach (var p in points)
            {
                Min = Vector2.ComponentMin(Min, p);
                Max = Vector2.ComponentMax(Max, p);
            }
        }
    }
}
