using System;
using System.Collections.Generic;
using System.Linq;
using Circuit2.Utilities;
using Metal;
using SceneKit;

namespace Circuit2.Elements
{
	public partial class Element : Entity
	{
		public struct UpdateInfo
		{
			public readonly Random Random;
			public readonly ProjectionInfo Projection;
			public readonly IMTLDevice MetalDevice;
			readonly List<Exception> errors;

			/// <summary>
			/// The editor the update runs in, with its circuit.
			/// </summary>
			public Editor Editor;
			public bool Animated;
			/// <summary>
			/// Children may be updated in TotalPartitions slices, this update doing slice Partition.
			/// </summary>
			public int Partition, TotalPartitions;
			public double Time, Dt;
			public bool relevantPropertyChanged;
			public int invalidate;
			public TouchEvent touch;

			public UpdateInfo(Random random, ProjectionInfo projection, IMTLDevice metalDevice)
			{
				this = default(UpdateInfo);
				Random = random;
				Projection = projection;
				MetalDevice = metalDevice;
				errors = new List<Exception>();
			}

			public IReadOnlyList<Exception> Errors => errors;

			/// <summary>
			/// Being readonly, this can be called on a readonly UpdateInfo without a defensive
			/// copy.
			/// </summary>
			public readonly void AddError(Exception ex)
			{
				errors?.Add(ex);
			}
		}

		public int ID => autoId;

		/// <summary>
		/// The box around the element's nodes, in world coordinates.
		/// </summary>
		public Geometry.Box3 Bounds
		{
			get
			{
				SCNVector3 min = SCNVector3.Zero, max = SCNVector3.Zero;
				var corners = new List<SCNVector3> { Node.WorldPosition };
				foreach (var n in new[] { Node }.Concat(Descendants(Node)))
				{
					if (n.GetBoundingBox(ref min, ref max))
					{
						corners.Add(n.ConvertPositionToNode(min, null));
						corners.Add(n.ConvertPositionToNode(max, null));
					}
				}
				return new Geometry.Box3(corners);
			}
		}

		static IEnumerable<SCNNode> Descendants(SCNNode node) => node.ChildNodes.SelectMany(c => new[] { c }.Concat(Descendants(c)));

		/// <summary>
		/// Set for the whole app: when false, node changes are made without implicit animations.
		/// </summary>
		public static bool ElementsAreAnimatable = true;

		/// <summary>
		/// Places the element's geometry, ports and hit boxes under Node.
		/// </summary>
		public SCNNode TransformNode { get; }

		/// <summary>
		/// The node that shows the part.
		/// </summary>
		public SCNNode PartNode => GeometryNode;

		/// <summary>
		/// The circuit the element is in, through its groups; null while it is in none.
		/// </summary>
		public Circuit Circuit => this as Circuit ?? group?.Circuit;

		public Editor Editor => Circuit?.Editor;

		public virtual bool PortsAreFlipped => false;

		public bool CanEnterEditModeBasedOnLockState => editMode == null || !editMode.IsLocked;

		public virtual bool NeedsPhysicsBody => cachedPhysicsBody != null;

		public virtual bool TraceNoResistanceFlag => false;

		/// <summary>
		/// How many points the element joins: its circuit ports.
		/// </summary>
		public int PointsCount => circuitPortCount;

		/// <summary>
		/// Puts a node of the element's own under its transform node.
		/// </summary>
		protected void Add(SCNNode node)
		{
			TransformNode.AddChildNode(node);
		}

		public void UpdateEditMode(EditMode mode)
		{
			EditMode = mode;
		}

		/// <summary>
		/// The port a reference to this element's port stands for.
		/// </summary>
		public virtual Port GetActivePort(PortRef portRef) => GetActivePort(ports[portRef.Index]);

		public virtual Port GetActivePort(Port port) => port;

		protected override void BindReference(string propertyName, Entity reference, bool undoable)
		{
			// An element's Parent is the group that holds it.
			if (propertyName == nameof(Parent))
			{
				Group = (Group)reference;
				return;
			}
			base.BindReference(propertyName, reference, undoable);
		}

		protected override void UnbindReference(string propertyName, Entity reference, bool undoable)
		{
			if (propertyName == nameof(Parent))
			{
				if (group == reference)
				{
					Group = null;
				}
				return;
			}
			base.UnbindReference(propertyName, reference, undoable);
		}
	}
}
