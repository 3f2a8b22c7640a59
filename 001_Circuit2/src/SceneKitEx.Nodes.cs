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

        extension(SCNGeometry geometry)
        {
            /// <summary>
            /// The box around the geometry, as its corners; setting it replaces the box the shape
            /// gives.
            /// </summary>
            public (SCNVector3 Min, SCNVector3 Max) BoundingBox
            {
                get
                {
                    SCNVector3 min = SCNVector3.Zero, max = SCNVector3.Zero;
                    geometry.GetBoundingBox(ref min, ref max);
                    return (min, max);
                }
                set
                {
                    var (min, max) = value;
                    geometry.SetBoundingBox(ref min, ref max);
                }
            }
        }

        extension(SCNNode node)
        {
            /// <summary>
            /// The point the node turns and scales about.
            /// </summary>
            public SCNVector3 PivotOrientation
            {
                get => new SCNVector3(node.Pivot.M41, node.Pivot.M42, node.Pivot.M43);
                set => node.Pivot = SCNMatrix4.CreateTranslation(value);
            }
        }

        extension(SCNPhysicsBody)
        {
            /// <summary>
            /// A body that moves with its node and does not react to forces; one that may not rest
            /// is woken at every step.
            /// </summary>
            public static SCNPhysicsBody CreateKinematicBody(SCNPhysicsShape shape) => SCNPhysicsBody.CreateBody(SCNPhysicsBodyType.Kinematic, shape);

            public static SCNPhysicsBody CreateKinematicBody(SCNPhysicsShape shape, bool allowsResting)
            {
                var body = SCNPhysicsBody.CreateBody(SCNPhysicsBodyType.Kinematic, shape);
                body.AllowsResting = allowsResting;
                return body;
            }
        }

        /// <summary>
        /// A box with both corners at the point.
        /// </summary>
        public static (SCNVector3 Min, SCNVector3 Max) Only(this SCNVector3 v) => (v, v);

        public static (SCNVector3 Min, SCNVector3 Max) Translate(this (SCNVector3 Min, SCNVector3 Max) box, SCNVector3 by) => (box.Min + by, box.Max + by);

        /// <summary>
        /// A physics shape of the box, grown by the margin on every side and moved to the centre.
        /// </summary>
        public static SCNPhysicsShape ToBoxShape(this (SCNVector3 Min, SCNVector3 Max) box, SCNVector3 center, float margin, bool keepAsCompound, bool convex)
        {
            var size = box.Max - box.Min + new SCNVector3(2 * margin, 2 * margin, 2 * margin);
            var shape = SCNPhysicsShape.Create(SCNBox.Create(size.X, size.Y, size.Z, 0), convex ? SCNPhysicsShapeType.ConvexHull : SCNPhysicsShapeType.BoundingBox, keepAsCompound);
            return SCNPhysicsShape.Create(new[] { shape }, new[] { SCNMatrix4.CreateTranslation(center + (box.Min + box.Max) / 2) });
        }

        public static SCNPhysicsShape ToBoxShape(this SCNBox box, SCNVector3 center, float margin, bool keepAsCompound, bool convex) =>
            ((SCNGeometry)box).BoundingBox.ToBoxShape(center, margin, keepAsCompound, convex);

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

        /// <summary>
        /// Adds the child turning and scaling about the middle of its box.
        /// </summary>
        public static void AddChildNodeToCenter(this SCNNode node, SCNNode child)
        {
            SCNVector3 min = SCNVector3.Zero, max = SCNVector3.Zero;
            if (child.GetBoundingBox(ref min, ref max))
            {
                child.Pivot = SCNMatrix4.CreateTranslation((min + max) / 2);
            }
            node.AddChildNode(child);
        }
    }
}
