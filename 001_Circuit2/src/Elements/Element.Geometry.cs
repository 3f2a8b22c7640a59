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
			public Views.EditorViewController Editor;
			public UpdateConsole Console;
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

		public Views.EditorViewController Editor => Circuit?.Editor;

		public virtual bool PortsAreFlipped => false;

		public bool CanEnterEditModeBasedOnLockState => editMode == null || !editMode.IsLocked;

		public virtual bool NeedsPhysicsBody => cachedPhysicsBody != null;

		public virtual bool TraceNoResistanceFlag => false;

		/// <summary>
		/// How many points the element joins: its circuit ports.
		/// </summary>
		public int PointsCount => CircuitPortCount;

		/// <summary>
		/// Runs the physics work; there is no physics step to wait for here.
		/// </summary>
		protected void RunAction(Action action)
		{
			action();
		}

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
		/// What the editor does with the element: running its physics, dragging it, using it.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[InspectorIgnore]
		public EntryNode EntryNode { get; } = new EntryNode();

		/// <summary>
		/// Builds the part's geometry and its material again, now.
		/// </summary>
		protected void UpdateGeometryAndMaterial()
		{
			UpdateNode(UpdateGeometry);
			UpdateNode(UpdateMaterial);
		}

		/// <summary>
		/// The name of the library category the part is listed under; null for a physical part.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[InspectorIgnore]
		public virtual string PrimitiveCategory => null;

		/// <summary>
		/// How the part lies on the ground.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[InspectorIgnore]
		public CircuitTouchLib.ElementFlags Flags { get; set; }

		/// <summary>
		/// The part's size: the box around the geometry of its part node and the nodes under it.
		/// </summary>
		protected virtual ElementFrame Frame
		{
			get
			{
				SCNVector3 min = SCNVector3.Zero, max = SCNVector3.Zero, lo = SCNVector3.Zero, hi = SCNVector3.Zero;
				var any = false;
				foreach (var n in new[] { PartNode }.Concat(Descendants(PartNode)))
				{
					if (n.GetBoundingBox(ref lo, ref hi))
					{
						lo = n.ConvertPositionToNode(lo, PartNode);
						hi = n.ConvertPositionToNode(hi, PartNode);
						min = any ? new SCNVector3(Math.Min(min.X, Math.Min(lo.X, hi.X)), Math.Min(min.Y, Math.Min(lo.Y, hi.Y)), Math.Min(min.Z, Math.Min(lo.Z, hi.Z))) : new SCNVector3(Math.Min(lo.X, hi.X), Math.Min(lo.Y, hi.Y), Math.Min(lo.Z, hi.Z));
						max = any ? new SCNVector3(Math.Max(max.X, Math.Max(lo.X, hi.X)), Math.Max(max.Y, Math.Max(lo.Y, hi.Y)), Math.Max(max.Z, Math.Max(lo.Z, hi.Z))) : new SCNVector3(Math.Max(lo.X, hi.X), Math.Max(lo.Y, hi.Y), Math.Max(lo.Z, hi.Z));
						any = true;
					}
				}
				return new ElementFrame(max.X - min.X, max.Y - min.Y, max.Z - min.Z);
			}
		}

		/// <summary>
		/// The pieces the part's geometry is built of.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[InspectorIgnore]
		public PartGeometries Geometries => geometries ??= new PartGeometries(this);

		PartGeometries geometries;

		/// <summary>
		/// A part's body built from its frame: a cylinder along X as long as the frame, and the
		/// shaft of a motor out of its end.
		/// </summary>
		public class PartGeometries
		{
			readonly Element element;

			public PartGeometries(Element element)
			{
				this.element = element;
			}

			/// <summary>
			/// The body's length along X.
			/// </summary>
			public double Length => element.Frame.X;

			/// <summary>
			/// The material all the pieces show; null until the body is built.
			/// </summary>
			public SCNMaterial Material { get; private set; }

			/// <summary>
			/// Builds the body from the shared geometry the cache keeps, after the callback set
			/// the pieces up.
			/// </summary>
			public void Update(Action<PartGeometries> configure, Utilities.Cache<int, SCNGeometry> cache)
			{
				configure(this);
				Material ??= SCNMaterial.Create();
				var body = cache[0];
				element.geometryNode.Geometry = body;
				element.geometry = body;
				element.geometryNode.EulerAngles = new SCNVector3(0, 0, (float)(Math.PI / 2));
			}

			/// <summary>
			/// Every piece shows the colour.
			/// </summary>
			public void SetColor(UIKit.UIColor color)
			{
				Material ??= SCNMaterial.Create();
				Material.Diffuse.Contents = color;
				if (element.geometry != null)
				{
					element.geometry.FirstMaterial = Material;
				}
			}

			/// <summary>
			/// Where the body stands and how it is turned, within the part.
			/// </summary>
			public Pose Pose
			{
				get => pose;
				set
				{
					pose = value;
					var m = value.Orientation;
					element.geometryNode.Transform = new SCNMatrix4(
						m.M11, m.M12, m.M13, 0,
						m.M21, m.M22, m.M23, 0,
						m.M31, m.M32, m.M33, 0,
						value.Position.X, value.Position.Y, value.Position.Z, 1);
				}
			}

			Pose pose;

			public void Update()
			{
				var f = element.Frame;
				Material ??= SCNMaterial.Create();
				var body = SCNCylinder.Create((nfloat)(f.Y / 2), (nfloat)f.X);
				body.FirstMaterial = Material;
				element.geometryNode.Geometry = body;
				element.geometry = body;
				element.geometryNode.EulerAngles = new SCNVector3(0, 0, (float)(Math.PI / 2));
				foreach (var n in element.geometryNode.ChildNodes)
				{
					n.RemoveFromParentNode();
				}
				if (element is Actuators.MotorBase m && m.ShaftLength > 0)
				{
					var shaft = SCNNode.FromGeometry(SCNCylinder.Create((nfloat)(f.Y / 10), (nfloat)m.ShaftLength));
					shaft.Geometry.FirstMaterial = Material;
					shaft.Position = new SCNVector3(0, (float)((f.X + m.ShaftLength) / 2), 0);
					element.geometryNode.AddChildNode(shaft);
				}
			}
		}

		/// <summary>
		/// The materials of the part's surfaces, and what each was last given.
		/// </summary>
		protected readonly CircuitTouchLib.PropertyTable<SCNMaterial> materials = new CircuitTouchLib.PropertyTable<SCNMaterial>();
		protected readonly CircuitTouchLib.PropertyTable<CircuitTouchLib.MaterialVertexArray> materialVertices = new CircuitTouchLib.PropertyTable<CircuitTouchLib.MaterialVertexArray>();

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

	/// <summary>
	/// The size of a part along X, Y and Z: its width, height and depth.
	/// </summary>
	public struct ElementFrame
	{
		public readonly double X, Y, Z;

		public ElementFrame(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double Width => X;
		public double Height => Y;
		public double Depth => Z;

		/// <summary>
		/// The rounding of the part's edges: half its height.
		/// </summary>
		public double Radius => Y / 2;

		/// <summary>
		/// A fraction of the size, as a vector.
		/// </summary>
		public static SCNVector3 operator /(ElementFrame f, double d) => new SCNVector3(f.X / d, f.Y / d, f.Z / d);
	}

	/// <summary>
	/// A position and an orientation.
	/// </summary>
	public class Pose
	{
		public readonly OpenTK.Vector3 Position;
		public readonly OpenTK.Matrix3 Orientation;

		public Pose(OpenTK.Vector3 position, OpenTK.Matrix3 orientation)
		{
			Position = position;
			Orientation = orientation;
		}
	}
}
