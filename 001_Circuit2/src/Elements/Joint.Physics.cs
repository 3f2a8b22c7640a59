using System;
using SceneKit;

namespace Circuit2.Elements
{
	/// <summary>
	/// A part the user drags in: joints stop their physics while it moves.
	/// </summary>
	public interface EntryElement
	{
		bool IsBeingDragged { get; }
	}

	/// <summary>
	/// A piece of a mechanism whose pose is worked out again once it is dirty.
	/// </summary>
	public interface Bone
	{
		bool Dirty { get; set; }
	}

	/// <summary>
	/// What the editor does with the part a port belongs to: running its physics, dragging it, or
	/// using it otherwise.
	/// </summary>
	public class EntryNode
	{
		public bool IsRunning { get; set; }
		public bool IsBeingDragged { get; set; }
		public bool IsInUse { get; set; }
	}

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
