using System;
using SceneKit;

namespace Circuit2.Elements
{
	public abstract partial class Joint
	{
		public enum RunPhysics
		{
			FromScratch,
			NewEndPort,
			NewStartPort,
		}

		/// <summary>
		/// The physics joint between the bodies of the two ends, once started.
		/// </summary>
		protected SCNPhysicsSliderJoint joint;

		protected Joint() : base(ConnectionType.Physical)
		{
		}

		protected Joint(Port startPort, Port endPort, Random random) : base(ConnectionType.Physical, startPort, endPort, random)
		{
		}

		/// <summary>
		/// Runs the physics work; there is no physics step to wait for here.
		/// </summary>
		protected void RunAction(Action action)
		{
			action();
		}

		/// <summary>
		/// Joins the two bodies at the anchors, each along its axis, in the physics world of the
		/// start body's scene.
		/// </summary>
		protected void StartPhysics((SCNNode BodyNode, SCNPhysicsBody PhysicsBody, SCNMatrix4 BodyTransform) startPI, SCNVector3 startAxis, SCNVector3 startAnchor,
			(SCNNode BodyNode, SCNPhysicsBody PhysicsBody, SCNMatrix4 BodyTransform) endPI, SCNVector3 endAxis, SCNVector3 endAnchor)
		{
			joint = SCNPhysicsSliderJoint.Create(startPI.BodyNode.PhysicsBody, startAxis, startAnchor, endPI.BodyNode.PhysicsBody, endAxis, endAnchor);
		}
	}
}
