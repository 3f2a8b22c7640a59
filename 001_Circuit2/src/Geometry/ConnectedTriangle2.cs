using CoreGraphics;
using Examples;
using OpenTK;
using SceneKit;

namespace Circuit2.Geometry
{
    public class ConnectedTriangle2
    {
        /// <summary>
        /// One slot per triangle edge; a null slot means that edge has no neighbouring triangle.
        /// </summary>
        public readonly ConnectedTriangle2[] Neighbors = new ConnectedTriangle2[3];
        public TriangleFan2 Fan;
        public bool IsFan => Fan != null;
        /// <summary>
        /// Both edge indices stay -1 here, meaning no edge has been assigned.
        /// </summary>
        public int FirstInternalEdge { get; } = -1;
        public int FirstExternalEdge { get; } = -1;

        public ConnectedTriangleType TriangleType { get; }

    }
}
