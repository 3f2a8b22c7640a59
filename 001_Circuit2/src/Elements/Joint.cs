using System;
using System.Linq;
using UIKit;
using CoreAnimation;
using System.Diagnostics;
using OpenTK;
using NGraphics;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;
using CoreGraphics;
using Foundation;
using System.Runtime.CompilerServices;

namespace Circuit2.Elements
{
	public abstract partial class Joint : Connection
	{
		[JsonIgnore]
		[InspectorIgnore]
		public abstract bool IsRigid { get; }

		[InspectorIgnore]
		[JsonIgnore]
		public SCNMatrix4 Origin
		{
			get => connectionType.Origin;
			set
			{
				AddUndo();
				SetOriginWithoutUndo(value);
				Notify("Origin");
				Run(RunPhysics.FromScratch);
			}
		}

		// Value _not_ added to an undo stack: used when we don't want to change value with undo (e.g., when binding properties).
		public void SetOriginWithoutUndo(SCNMatrix4 value)
		{
			connectionType.Origin = value;
		}

		// Add undo based on some old value we were storing, but didn't set directly (e.g., during Update).
		public void RegisterOriginUndo(SCNMatrix4 oldValue)
		{
			// Undo goes through the Origin setter, so undoing it also records a redo and rebuilds
			// physics.
			AddUndo(g => ((Joint)g).Origin = oldValue);
		}

		[InspectorIgnore]
		public SCNVector3 Axis
		{
			get => connectionType.Axis;
			set
			{
				connectionType.Axis = value;
			}
		}

		[InspectorIgnore]
		public SCNVector3 EndAnchor
		{
			get => connectionType.EndAnchor;
			set
			{
				connectionType.EndAnchor = value;
			}
		}

		protected override bool IsVisible => false;

		[JsonIgnore]
		[InspectorIgnore]
		public bool IsValid {
			get {
				// Note: End port will rarely be null on these connections, as having connections on
				// a single port will generally result in multiple instances of this class.
				// The sole exception being the [StartPort --> Middle-of-Pipe Port --> EndPort]
				return Start.Port != null && End.Port != null;
			}
		}

		public override void Delete()
		{
			// Deleting a joint changes the circuit, so the current simulation is discarded first.
			Circuit?.Simulator.SetNeedsAnalysis();

			// Clearing both elements fires the PortRef notifications before the group removal
			// below.
			End.Element = null;
			Start.Element = null;
			// Since Circuit2Document.Remove removes connections from their groups based on [start?/end?] refs,
			// need to explicitly remove from Circuit2Group.
			Group.RemoveElement(this);
		}

		public override void InvalidatePhysicsBody()
		{
		}

		protected void StartPhysicsWithPorts(Port sp, Port ep, RunPhysics run)
		{
			Debug.WriteLine("{0} : {1}", sp, ep);
			// The values gathered here are not used. Only Run(run) has any effect.
			var startPI = sp.PhysicsInfo;
			var startAxis = sp.Normal;
			var startAnchor = sp.Position;
			var endPI = ep.PhysicsInfo;
			var endAxis = ep.Normal;
			var endAnchor = ep.Position;

			Run(run);
		}

		protected void StartPhysicsWithPort(Port sp, Element ee, RunPhysics run)
		{
			Debug.WriteLine("{0} : {1}", sp, ee);
			var startPI = sp.PhysicsInfo;
			var startAxis = sp.Normal;
			var startAnchor = sp.Position;

			var endPI = (ee.PositionNode, ee.PositionNode.PhysicsBody, ee.PositionNode.Transform);
			var endAxis = SCNVector3.Zero.MakeRotation(0, 0, 1, ee.PositionNode.Orientation.W);
			var endAnchor = ee.PositionNode.Position;

			Run(run);
		}

		protected void StartPhysicsWithOriginAxis(Element se, Element ee, RunPhysics run)
		{
			Debug.WriteLine("{0} : {1}", se, ee);
			var startPI = (se.PositionNode, se.PositionNode.PhysicsBody, se.PositionNode.Transform);
			var startAxis = SCNVector3.Zero.MakeRotation(0, 0, 1, se.PositionNode.Orientation.W);
			var startAnchor = se.PositionNode.Position;

			var endPI = (ee.PositionNode, ee.PositionNode.PhysicsBody, ee.PositionNode.Transform);
			var endAxis = SCNVector3.Zero.MakeRotation(0, 0, 1, ee.PositionNode.Orientation.W);
			var endAnchor = ee.PositionNode.Position;

			Run(run);
		}

		protected void Run(RunPhysics run)
		{
			// Every mode needs both ports, so an invalid joint skips scheduling entirely.
			if (!IsValid)
			{
				return;
			}
			switch (run)
			{
				case RunPhysics.FromScratch:
					{
						RunAction(new Action(() =>
						{
							// This is worked out inside the action, so the port positions reflect
							// the state when it runs, not when it was scheduled.
							var startPI = Start.Element.GetActivePort(Start).PhysicsInfo;
							// Converts [positions] with the reference space [to] being the reference space provided.
							// If to is null then uses the reference space of the scene.
							var startAxis = Start.Element.PositionNode.Convert(ActiveStartPort.Normal, startPI.BodyNode);
							var startAnchor = Start.Element.PositionNode.Convert(ActiveStartPort.Position, startPI.BodyNode);
							var endPI = End.Element.GetActivePort(End).PhysicsInfo;
							var endAxis = End.Element.PositionNode.Convert(ActiveEndPort.Normal, endPI.BodyNode);
							var endAnchor = End.Element.PositionNode.Convert(ActiveEndPort.Position, endPI.BodyNode);

							StartPhysics(startPI,
										 startAxis,
										 startAnchor,
										 endPI,
										 endAxis,
										 endAnchor);

						}));
						break;
					}
				case RunPhysics.NewEndPort:
					{
						RunAction(new Action(() =>
						{
							var tuple = End.Element.GetActivePort(End);
							var endPI = tuple.PhysicsInfo;
							var endAxis = End.Element.PositionNode.Convert(tuple.Normal, endPI.BodyNode);
							var endAnchor = End.Element.PositionNode.Convert(tuple.Position, endPI.BodyNode);

							// The existing joint is retargeted. This throws if no joint has been
							// created yet.
							joint.BodyB = endPI.BodyNode.PhysicsBody;
							joint.AnchorB = endAnchor;
							joint.AxisB = endAxis;
						}));

						break;
					}
				case RunPhysics.NewStartPort:
					{
						RunAction(new Action(() =>
						{
							var startPI = Start.Element.GetActivePort(Start).PhysicsInfo;
							// Converts [positions] with the reference space [to] being the reference space provided.
							// If to is null then uses the reference space of the scene.
							var startAxis = Start.Element.PositionNode.Convert(ActiveStartPort.Normal, startPI.BodyNode);
							var startAnchor = Start.Element.PositionNode.Convert(ActiveStartPort.Position, startPI.BodyNode);

							joint.BodyA = startPI.BodyNode.PhysicsBody;
							joint.AnchorA = startAnchor;
							Debug.WriteLine($"ID: {ID}\tBodyA: {joint.BodyA.PresentationObject.Position}\tAnchor: {joint.AnchorA}");
							Debug.WriteLine($"START BODY: {startPI.BodyNode.Position}");
							joint.AxisA = startAxis;
						}));
						break;
					}
			}
		}
	}
}
