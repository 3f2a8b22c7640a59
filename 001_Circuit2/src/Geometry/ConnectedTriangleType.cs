/*
 * Three kinds of connected triangle, numbered 1 to 3; none has the value 0.
 */
using System;
using Circuit2.Elements;
using OpenTK;
using SceneKit;
using UIKit;

namespace Circuit2.Geometry
{
    public enum ConnectedTriangleType
    {
        Terminal = 1,
        Span = 2,
        Junction = 3,
    }
}
