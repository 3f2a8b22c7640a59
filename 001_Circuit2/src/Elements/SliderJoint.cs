using System;
using System.Xml.Linq;
using System.Linq;
using UIKit;
using CoreAnimation;
using System.ComponentModel;
using System.Diagnostics;
using OpenTK;
using NGraphics;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;
using CoreGraphics;
using System.Runtime.CompilerServices;

namespace Circuit2.Elements
{
	/// <summary>
	/// Manages one SceneKit slider joint between the physics bodies of the two active ports. It
	/// creates the joint once and afterwards only updates its axis and anchor.
	/// </summary>
	public abstract class SliderJoint : SoftJoint
	{
		#region SliderJoint

		SCNPhysicsWorld world;
		protected SCNPhysicsSliderJoint joint;
		protected bool enabled;
		bool isRunning;
		bool topologyChanged;

		protected abstract void InitializeJointParameters(SCNPhysicsSliderJoint j);

		protected SliderJoint() { }

		protected SliderJoint(Port startPort, Port endPort, Random random) : base(startPort, endPort, random) { }

		protected override void OnPropertyChanged(string propertyName)
		{
			// If we're setting a property on a certain kind of connection, need to set
			// it on the joint as well.
			if (joint != null)
			{
				var pi0 = Start.Port.PhysicsInfo;
				switch (propertyName)
				{
					case "MinimumLinearLimit":
						// Limits are scaled by 1/50 and then converted from the start body's space
						// to scene space. For example, 100 becomes 2 units along x.
						joint.MinimumLinearLimit = pi0.BodyNode.Convert(new SCNVector3((float)((PrismaticJoint)this).MinimumLinearLimit / 50f, 0, 0), null).X;
						break;
					case "MaximumLinearLimit":
						joint.MaximumLinearLimit = pi0.BodyNode.Convert(new SCNVector3((float)((PrismaticJoint)this).MaximumLinearLimit / 50f, 0, 0), null).X;
						break;
					case "MinimumAngularLimit":
						joint.MinimumAngularLimit =
							pi0.BodyNode.Convert(new SCNVector3(0, 0, (float)(((RevoluteJoint)this).MinimumAngularLimit * Math.PI)), null).Z;
						break;
					case "MaximumAngularLimit":
						joint.MaximumAngularLimit =
							pi0.BodyNode.Convert(new SCNVector3(0, 0, (float)(((RevoluteJoint)this).MaximumAngularLimit * Math.PI)), null).Z;
						break;
					default:
						break;
				}
			}
			// The joint is updated before the base handlers run, so observers see a joint that
			// already holds the new limit.
			base.OnPropertyChanged(propertyName);
		}

		public override void Update(ref UpdateInfo info)
		{
			Debug.WriteLine("ID: {0}\tOld parameters: {1},{2},{3},{4},{5},{6}", ID, Start.Element.ID, Start.Index, End.Element.ID, End.Index, ActiveStartPort.ParentEntryNode.IsRunning, ActiveEndPort.ParentEntryNode.IsRunning);
			// Return a tuple containing physics information.
			var startPI = Start.Element.GetActivePort(Start).PhysicsInfo;
			// Converts [positions] with the reference space [to] being the reference space provided.
			// If to is null then uses the reference space of the scene.
			var startAxis = Start.Element.PositionNode.Convert(ActiveStartPort.Normal, startPI.BodyNode);
			var startAnchor = Start.Element.PositionNode.Convert(ActiveStartPort.Position, startPI.BodyNode);
			var endPI = End.Element.GetActivePort(End).PhysicsInfo;
			var endAxis = End.Element.PositionNode.Convert(ActiveEndPort.Normal, endPI.BodyNode);
			var endAnchor = End.Element.PositionNode.Convert(ActiveEndPort.Position, endPI.BodyNode);

			if (info.relevantPropertyChanged)
			{
				if (ActiveStartElement is EntryElement eEnt)
				{
					if (eEnt.IsBeingDragged)
					{
						enabled = false;
						Run(RunPhysics.FromScratch);
						Debug.WriteLine($"ID: {ID}");
					}
				}
				// If we need to update, stop physics and start them back up again.
				if (ActiveStartPort.ParentEntryNode.IsBeingDragged || ActiveEndPort.ParentEntryNode.IsBeingDragged)
				{
					enabled = false;
					Run(RunPhysics.FromScratch);
				}
				else
					StartPhysics(startPI, startAxis, startAnchor, endPI, endAxis, endAnchor);
			}

			Debug.WriteLine("ID: {0}\tAdded: {1},{2},{3},{4},{5},{6}", ID, Start.Element.ID, Start.Index, End.Element.ID, End.Index, ActiveStartPort.ParentEntryNode.IsRunning, ActiveEndPort.ParentEntryNode.IsRunning);

			base.Update(ref info);
		}

		public override void UpdateAfterTopologyChanged()
		{
			// After a topology change the joint is removed, and the flags force the next
			// StartPhysics to create a new one.
			StopPhysics();
			topologyChanged = true;
			enabled = false;
			base.UpdateAfterTopologyChanged();
		}

		void StartPhysics((SCNNode BodyNode, SCNPhysicsBody physicsBody, SCNMatrix4 BodyTransform) startPI, SCNVector3 startAxis, SCNVector3 startAnchor, (SCNNode BodyNode, SCNPhysicsBody physicsBody, SCNMatrix4 BodyTransform) endPI, SCNVector3 endAxis, SCNVector3 endAnchor)
		{
			if (!IsValid)
			{
				enabled = false;
				return;
			}

			// A new joint is built only when none is enabled or the topology has changed.
			// Otherwise the live joint is retargeted in the else branch.
			if (!enabled || topologyChanged)
			{
				Debug.WriteLine("ID: {0}\tStartPhysics", ID);
				StopPhysics();
				if (world == null)
				{
					Debug.WriteLine("ID: {0}\tSCNPhysicsWorld", ID);
					world = Circuit?.Editor?.SceneView?.Scene?.PhysicsWorld;
				}

			   // When an endpoint node is in use, this returns before enabled is set, so the next
			   // update tries again.
			   if (ActiveStartPort.ParentEntryNode.IsInUse || ActiveEndPort.ParentEntryNode.IsInUse)
					return;
				/*
				 * This can be placed directly into a SCNConstraint, but that structure
				 * appears to have a lot of unexpected behavior, so we just translate this
				 * ourselves.
				 */
				try
				{
					var selfcapturedjoint = SCNPhysicsSliderJoint.Create(startPI.physicsBody, startAxis, startAnchor, endPI.physicsBody, endAxis, endAnchor);
					// The local copy is captured by the deferred action, so a later reassignment
					// of joint does not change which joint gets added.
					joint = selfcapturedjoint;

					InitializeJointParameters(joint);
					Debug.WriteLine($"Physics Params:\n{joint.Description}");
					RunAction(() =>
					{
						// Should not even begin the simulation
						if (!IsValid)
						{
							StopPhysics();
							return;
						}

						world.AddBehavior(selfcapturedjoint);
					});
				}
				catch (Exception e)
				{
					// This is usually because of disconnected topology causes us to not be able to initialize the joint.
					Debug.WriteLine("OOPS\n" + e.Message);
					// enabled stays false, so a later update tries to create the joint again.
					return;
				}

				Debug.WriteLine("ID: {0}\tstarted:{1}", ID, true);
				enabled = true;
				topologyChanged = false;
			}
			else
			{
				joint.AxisA = startAxis;
				joint.AnchorA = startAnchor;
				joint.AxisB = endAxis;
				joint.AnchorB = endAnchor;

				startPI.BodyNode.Position = Start.Element.PositionNode.WorldPosition;
				endPI.BodyNode.Position = End.Element.PositionNode.WorldPosition;
			}
		}

		void StopPhysics()
		{
			Debug.WriteLine($"ID: {ID}\tStopPhysics");
			if (world != null && joint != null)
			{
				world.RemoveBehavior(joint);
			}
			// The visual offset is reset so that a removed joint leaves no stale transform.
			PositionNode.Transform = SCNMatrix4.Identity;
			joint = null;
		}
		#endregion
	}
}
