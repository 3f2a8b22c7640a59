/*
 * Glue pins a stuck element to a sticky element. A transform constraint on the stuck node
 * recomputes its transform from the sticky node's transform, and a slider joint between the two
 * bodies is added to the physics world. connectionSet watches both parties' group membership, and
 * the glue deletes itself when exactly one party remains in a group. Update re-sticks the pair
 * after a relevant change and stops physics while the glue's group is on or touching the
 * pasteboard.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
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
	public class Glue : Element
	{
		SCNPhysicsWorld world;
		SCNPhysicsSliderJoint joint;
		SCNTransformConstraint constraint;
		Element stickyElement;
		Element stuckElement;

		/// <summary>
		/// Each setter also hands the element to connectionSet, at place 0 for sticky and 1 for
		/// stuck, so its group is watched.
		/// </summary>
		public Element StickyElement { get { return stickyElement; } set { stickyElement = value; connectionSet.Hold(0, value); } }
		public Element StuckElement { get { return stuckElement; } set { stuckElement = value; connectionSet.Hold(1, value); } }
		public SCNMatrix4 StuckTransform
		{
			get
			{
				return PositionNode.Transform;
			}
			set
			{
				PositionNode.Transform = value;
			}
		}

		bool enabled;
		bool isRunning;

		SCNMatrix4 origin = SCNMatrix4.Identity;

		/// <summary>
		/// Where the glue sits.
		/// </summary>
		public SCNMatrix4 Origin
		{
			get { return origin; }
			// OnPropertyChanged copies the new value into PositionNode.Transform.
			set { SetProperty(ref origin, value); }
		}

		/// <summary>
		/// The physics joints that no element owns: the glues' own, while they are in the world.
		/// </summary>
		static readonly List<SCNPhysicsBehavior> UnownedTethersList = new List<SCNPhysicsBehavior>();

		/// <summary>
		/// The parties the glue holds together: its sticky and its stuck element while each is in
		/// a group. It tells when one leaves its group, its Count then the parties left.
		/// </summary>
		readonly ConnectionSet connectionSet = new ConnectionSet();

		/// <summary>
		/// An Entity, so it can bind to elements and receive their property changes.
		/// </summary>
		class ConnectionSet : Entity
		{
			readonly Element[] parties = new Element[2];

			/// <summary>
			/// Ranges from 0 to 2: a party counts only if it is set and has a group.
			/// </summary>
			public int Count => parties.Count(p => p?.Group != null);

			/// <summary>
			/// The element holds the party's place, followed from now on in place of the one before.
			/// </summary>
			public void Hold(int place, Element party)
			{
				// Unbinding the old party stops its group changes from reaching this set.
				if (parties[place] != null)
					UnbindReference(nameof(parties), parties[place]);
				parties[place] = party;
				if (party != null)
					BindReference(nameof(parties), party);
			}

			protected override void OnReferencePropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				// Only leaving a group notifies; joining one does not.
				if (e.PropertyName == nameof(Element.Group) && ((Element)sender).Group == null)
					Notify(nameof(Count));
			}
		}

		#region Constructors

		/// <summary>
		/// Binding the set routes its Count notifications to OnReferencePropertyChanged below.
		/// </summary>
		public Glue() { BindReference(nameof(connectionSet), connectionSet); }

		#endregion

		protected override void OnPropertyChanged(string propertyName) {
			if (propertyName == nameof(Origin)) {
				PositionNode.Transform = Origin;
			}
			base.OnPropertyChanged(propertyName);
		}

		protected override void OnReferencePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			base.OnReferencePropertyChanged(sender, e);
			if (sender == connectionSet) {
				// With both parties grouped, Count is 2; when one is removed, it drops to 1 and
				// the glue deletes itself. A Count of 0 does not delete it.
				if (connectionSet.Count == 1) {
					Delete();
				}
			}
		}

		public override void Update(ref UpdateInfo info)
		{
			// Group must be non-null here, and also when the debug line below runs.
			if(Group.IsOnPasteboard || Group.TouchesPasteboard){
				if(enabled){
					StopPhysics();
					isRunning = false;
				}
			}
				
			if (info.relevantPropertyChanged) {
				// Rebuilds the constraint and joint from the current sticky and stuck elements.
				Stick(stickyElement, stuckElement);
			}
			base.Update(ref info);
			Debug.WriteLine("Flag: " + Group.IsOnPasteboard + Group.TouchesPasteboard + enabled);
		}

		void Stick(Element sticky, Element stuck)
		{
            // Removing the previous constraint first stops constraints from piling up on the stuck
            // node.
            Unstick();
            constraint = SCNTransformConstraint.Create(true, (node, transform) => {
				// The sticky node's transform is converted into the stuck node's space on every
				// evaluation, and the physics body is reset so it follows.
				var r = node.ConvertTransformToNode(sticky.PositionNode.Transform, stuck.PositionNode);

				node.PhysicsBody?.ResetTransform();
				return r;
			});
			// This replaces every constraint on the stuck node with this single one.
			stuck.PositionNode.Constraints = new SCNConstraint[] { constraint };

			StartPhysics(sticky, stuck);
		}

		void Unstick()
		{
			var oldConstraint = constraint;
			// Filters out only this glue's constraint, from the stuck element the field holds, not
			// from a parameter.
			if (oldConstraint != null && stuckElement?.PositionNode.Constraints != null)
				stuckElement.PositionNode.Constraints = stuckElement.PositionNode.Constraints.Where(c => c != oldConstraint).ToArray();
			constraint = null;
		}
		#region SliderJoint

		void StartPhysics(Element sp, Element ep)
		{
			// Runs only while disabled; the physics world is looked up once and kept.
			if (!enabled)
			{
				StopPhysics();
				enabled = true;
				if (world == null)
				{
					Debug.WriteLine("SCNPhysicsWorld");
					world = Circuit?.Editor?.SceneView?.Scene?.PhysicsWorld;
				}
				var sp2 = sp.Ports;
				// Returns with enabled already true and no joint, so later calls do nothing until
				// StopPhysics. Later code also reads sp2[1], so two ports are needed.
				if (sp2.Count == 0)
					return;
				// sx tells whether port 0's world X lies left of stickyElement's minimum X. If so,
				// the port with the smaller world X is chosen; otherwise the one with the larger
				// X.
				var sx = sp2[0].PhysicsInfo.BodyNode.ConvertPositionToNode(SCNVector3.Zero, null).X < stickyElement.Bounds.Min.X;
				Port p1 = null;
				if (sx)
				{
					if (sp2[0].PhysicsInfo.BodyNode.ConvertPositionToNode(SCNVector3.Zero, null).X - sp2[1].PhysicsInfo.BodyNode.ConvertPositionToNode(SCNVector3.Zero, null).X < 0)
						p1 = sp2[0];
					else
						p1 = sp2[1];
				}
				else
				{
					if (sp2[0].PhysicsInfo.BodyNode.ConvertPositionToNode(SCNVector3.Zero, null).X - sp2[1].PhysicsInfo.BodyNode.ConvertPositionToNode(SCNVector3.Zero, null).X < 0)
						p1 = sp2[1];
					else
						p1 = sp2[0];
				}
				var p0 = sp.GetActivePort(p1);
				// The stuck side always uses its first port.
				var p2 = ep.Ports[0];
				(SCNNode BodyNode, SCNPhysicsBody physicsBody, SCNMatrix4 BodyTransform) startPI = p0.PhysicsInfo; // stickyNode
				SCNVector3 startAxis = p0.Normal;
				SCNVector3 startAnchor = p0.Position;

				(SCNNode BodyNode, SCNPhysicsBody physicsBody, SCNMatrix4 BodyTransform) endPI = p2.PhysicsInfo; // stuckNode

				SCNVector3 endAxis = p2.Normal;
				SCNVector3 endAnchor = p2.Position;

				/*
				 * This can be placed directly into a SCNConstraint, but that structure
				 * appears to have a lot of unexpected behavior, so we just translate this
				 * ourselves.
				 */
				var r = SCNPhysicsSliderJoint.Create(startPI.physicsBody, startAxis, startAnchor, endPI.physicsBody, endAxis, endAnchor);
				joint = r;

				Debug.WriteLine($"Glue Joint:\n{joint.Description}");

				// Kept in the static list while the glue owns a live joint.
				UnownedTethersList.Add(joint);

				// Added to the world later, with the pasteboard checked again; while on the
				// pasteboard, enabled is cleared instead.
				RunAction(() =>
				{
					if (Group.IsOnPasteboard || Group.TouchesPasteboard)
					{
						enabled = false;
						return;
					}
					world.AddBehavior(r);
				});
			}
		}

		/// <summary>
		/// Removes the joint from the list and the world.
		/// </summary>
		void StopPhysics()
		{
			Debug.WriteLine("StopPhysics");

			if (joint != null)
				UnownedTethersList.Remove(joint);
			enabled = false;

			if (world != null && joint != null)
			{
				world.RemoveBehavior(joint);
			}

			// Overwrites any transform set through Origin or StuckTransform.
			PositionNode.Transform = SCNMatrix4.Identity;
			joint = null;
		}
		#endregion
	}
}
