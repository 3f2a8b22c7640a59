using System;
using SceneKit;

namespace Circuit2
{
    public static partial class SceneKitEx
    {
        extension(SCNNode node)
        {
            /// <summary>
            /// The node's local transform.
            /// </summary>
            public SCNMatrix4 Matrix => node.Transform;

            /// <summary>
            /// The material the node's geometry shows; a node without geometry gets an empty one.
            /// </summary>
            public SCNMaterial Material
            {
                get
                {
                    node.Geometry ??= new SCNGeometry();
                    return node.Geometry.FirstMaterial ??= SCNMaterial.Create();
                }
            }

            /// <summary>
            /// A vector given in this node's space, in the space of the other node (of the scene when
            /// that is null). Positions move with the nodes; this converts them as positions.
            /// </summary>
            public SCNVector3 Convert(SCNVector3 position, SCNNode to) => node.ConvertPositionToNode(position, to);
        }

        /// <summary>
        /// The vector turned about the axis (x, y, z) by the angle; the zero vector gives the axis.
        /// </summary>
        public static SCNVector3 MakeRotation(this SCNVector3 v, float x, float y, float z, float angle)
        {
            var axis = new SCNVector3(x, y, z);
            if (v.LengthSquared == 0)
            {
                return axis;
            }
            return SCNVector3.TransformVector(v, SCNMatrix4.CreateFromAxisAngle(axis, angle));
        }
    }
}
