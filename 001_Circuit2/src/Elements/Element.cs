/*
 * Base class for every placeable part of the circuit scene. Each element owns a SceneKit node
 * tree, a list of ports, a selection outline, hit boxes and a cached physics body. Property
 * setters for name and placement call AddUndo before the change and Notify after it. Invalidate
 * calls only raise dirty flags. Update later rebuilds what is stale: geometry first, with its
 * material forced straight after, then material at most 30 times a second, joints every half
 * second, then schematic, ports and hit boxes. Subclasses build geometry, ports and bodies through
 * the protected helpers. The enclosing Group supplies stuck joints, physics requests, duplication
 * and deletion.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using UIKit;
using SceneKit;
using Newtonsoft.Json;
using CoreGraphics;
using System.Runtime.CompilerServices;
using Circuit2.Utilities;
using Circuit2.UI;

namespace Circuit2.Elements
{
    public partial class Element : Entity
    {
        // For physics
        // Dynamic bodies Affected by forces and collisions with other bodies. (A car constantly affected by gravity)
        // Static bodies Do not change their position or orientation over time, but do participate in collisions. (Track is static body while a car is dynamic body)        
        // Kinematic bodies Change their position or orientation over time, but do not react to forces. (Game controlled elevator is kinematic)
        public const int AllCategories = int.MaxValue;
        /// <summary>
        /// Category values are distinct powers of two, so they can be OR-ed into collision masks.
        /// AllCategories is int.MaxValue, which sets every bit except the sign bit.
        /// </summary>
        public const int DefaultCategory = 1 << 0;
        public const int StaticCategory = 1 << 1;
        public const int BarrierCategory = 1 << 2;
        public const int ElementStartCategory = 1 << 3;
        /// <summary>
        /// Evaluates to 1.5 × 5 / 8 = 0.9375.
        /// </summary>
        protected static readonly double PortWireLength = 1.5 * 5.0 / 8.0;
        protected static readonly double BoardPinLength = 0.305;
        protected static readonly double AnodePortWireLength = 0.750;
        /// <summary>
        /// Evaluates to 1.75 / 8 = 0.21875.
        /// </summary>
        protected static readonly double PortLugLength = 1.75 / 8.0;
        protected const double PortWireRadius = 0.5;
        protected static readonly double PortDistance = 0.1;
        protected const float BoardThickness = 1.5f;
        protected const float BoardChamferRadius = 0.1875f;
        /// <summary>
        /// Used as the starting value of cachedFriction and as the default friction argument of
        /// every SetPhysicsBody overload.
        /// </summary>
        public const double DefaultFriction = 1;


        // On iOS, a pt is equal to 1 pixel when unscaled.
        public const double PixelsPerMM = 8;
        /// <summary>
        /// HitBox.UpdateRenderSize treats PixelsPerMM as pixels per world unit. At 8, its 44-pixel
        /// minimum hit size becomes 44 / 8 = 5.5 world units.
        /// </summary>
        public const double PixelsPerMeter = PixelsPerMM;



        #region Information for Subclasses

        /// <summary>
        /// Returns null in the base class, and subclasses override it. JsonIgnore keeps it out of
        /// saved JSON.
        /// </summary>
        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public virtual string DescriptionText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
        }

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public virtual string WikipediaUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
        }

        /// <summary>
        /// Needs no override per subclass, because the lookup key comes from the runtime type.
        /// </summary>
        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public virtual string DocumentationHtml
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Both the resource owner and the file name come from the runtime type. A type
                // whose full name is Circuit2.Elements.Foo is looked up as
                // "Circuit2.Elements.Foo.html".
                return Resources.GetText(GetType(), GetType().FullName + ".html");
            }
        }

        #endregion

        #region Identifiable

        /// <summary>
        /// The field initializer runs before any constructor body. Each new element takes the
        /// current counter value and then increments it, so the first element gets 0 and the next
        /// gets 1.
        /// </summary>
        private readonly int autoId = nextAutoId++;
        private static int nextAutoId;

        #endregion

        #region Naming

        private string name;

        /// <summary>
        /// Setting the same name returns early, so it records no undo step and raises no
        /// notification. Otherwise AddUndo runs before the field changes, so the undo step sees the
        /// old name. The scene node's name is then kept in step.
        /// </summary>
        [Inspector(Order = 100)]
        public string Name { get { return name; } [MethodImpl(MethodImplOptions.NoInlining)] set { if (name == value) return; AddUndo(); name = value; UpdateNodeName(); Notify(); } }

        /// <summary>
        /// When name is null the node falls back to the runtime type's short name, so the node
        /// always carries some name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateNodeName() { Node.Name = name ?? GetType().Name; }

        #endregion

        #region Positioning

        /// <summary>
        /// Reads straight from Node. The setter skips equal matrices; for a real change it records
        /// undo before SetTransform writes the node.
        /// </summary>
        [InspectorIgnore]
        public SCNMatrix4 Transform { get { return Node.Transform; } [MethodImpl(MethodImplOptions.NoInlining)] set { if (Node.Transform == value) return; AddUndo(); SetTransform(value, true); } }

        /// <summary>
        /// The updateNode flag lets callers that already wrote Node (StuckPosition, StuckAngles)
        /// reuse the follow-up work without writing the node twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTransform(SCNMatrix4 rawValue, bool updateNode)
        {
            if (updateNode)
            {
                Node.Transform = rawValue;
            }
            // Joints attached to this element must rebuild their physics bodies around the new
            // pose.
            UpdateAttachedJoints();
            // The name is passed explicitly because this runs outside the Transform property.
            // Listeners therefore always hear "Transform", whichever path moved the element.
            Notify(nameof(Transform));
        }

        /// <summary>
        /// Null means no schematic placement has been given. Its setter neither compares values nor
        /// records undo.
        /// </summary>
        SCNMatrix4? schematicTransform;

        [InspectorIgnore]
        public SCNMatrix4? SchematicTransform { get { return schematicTransform; } [MethodImpl(MethodImplOptions.NoInlining)] set { schematicTransform = value; Notify(); } }

        /// <summary>
        /// The single field behind both Parent and Group. It also decides where Duplicate adds
        /// copies, what Delete removes from, and who is asked for physics bodies.
        /// </summary>
        private Group group;

        /// <summary>
        /// Returning group as an Element compiles only because Group is itself an Element. A group
        /// is therefore the parent in the element hierarchy.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public Element Parent { [MethodImpl(MethodImplOptions.NoInlining)] get { return group; } }

        /// <summary>
        /// Unlike Name, changing the group records no undo step. It only notifies when the value
        /// actually differs.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public Group Group { get { return group; } [MethodImpl(MethodImplOptions.NoInlining)] set { if (group == value) return; group = value; Notify(); } }

        #endregion

        #region Model, and Presentation

        protected SCNNode geometryNode;
        protected SCNGeometry geometry;
        protected SCNNode schematicNode;
        private ViewMode currentViewMode;
        private InspectorElement presentedInspector;
        private SCNNode selectionNode;

        /// <summary>
        /// Assigned once in the constructor as an ElementNode, so touch hit tests can map a node
        /// back to its element.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public SCNNode Node { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        /// <summary>
        /// Physics bodies are attached to this node. Subclasses can override it to move the body
        /// off the root node.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public virtual SCNNode PositionNode { [MethodImpl(MethodImplOptions.NoInlining)] get { return Node; } }

        /// <summary>
        /// The setter detaches the old geometry node and puts the new one under TransformNode,
        /// where selection outlines and AutoSetPhysicsBody look for geometry.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public SCNNode GeometryNode { [MethodImpl(MethodImplOptions.NoInlining)] get { return geometryNode; } protected set { geometryNode.RemoveFromParentNode(); geometryNode = value; TransformNode.AddChildNode(value); } }

        [JsonIgnore]
        [InspectorIgnore]
        public SCNGeometry Geometry { [MethodImpl(MethodImplOptions.NoInlining)] get { return geometry; } }

        [JsonIgnore]
        [InspectorIgnore]
        public SCNNode SchematicNode { [MethodImpl(MethodImplOptions.NoInlining)] get { return schematicNode; } }

        /// <summary>
        /// Written only through SetViewMode, which runs the hide and show hooks around it.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public ViewMode CurrentViewMode { get { return currentViewMode; } [MethodImpl(MethodImplOptions.NoInlining)] private set { currentViewMode = value; Notify(); } }

        [JsonIgnore]
        [InspectorIgnore]
        public InspectorElement PresentedInspector { [MethodImpl(MethodImplOptions.NoInlining)] get { return presentedInspector; } }

        /// <summary>
        /// A real change rebuilds or removes the outline before notifying. Setting the same value
        /// does nothing.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public bool IsSelected { get { return isSelected; } [MethodImpl(MethodImplOptions.NoInlining)] set { if (isSelected == value) return; isSelected = value; HandleIsSelectedChanged(true); Notify(); } }

        private bool isSelected;

        /// <summary>
        /// Holds the selection outline. Keeping overlays outside TransformNode keeps outline copies
        /// out of the shapes that AutoSetPhysicsBody builds from TransformNode.
        /// </summary>
        readonly SCNNode nodeOverlaysNode;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HandleIsSelectedChanged(bool animated) { InvalidateSelectionNode(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateSelectionNode() { UpdateSelectionNode(); }

        /// <summary>
        /// Depth-first: a node's own geometry is added before its children's. A geometry used by
        /// two nodes is added twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetAllGeometries(SCNNode node, List<SCNGeometry> geometries)
        {
            if (node.Geometry != null)
            {
                geometries.Add(node.Geometry);
            }
            foreach (var c in node.ChildNodes)
            {
                GetAllGeometries(c, geometries);
            }
        }

        // This is used to easily recognize nodes during touch events
        public class ElementNode : SCNNode
        {
            /// <summary>
            /// Held weakly so the scene graph holding this node does not keep the element alive.
            /// The Element getter returns null once the element has been collected.
            /// </summary>
            private readonly WeakReference<Element> element;

            public Element Element { [MethodImpl(MethodImplOptions.NoInlining)] get { return element.TryGetTarget(out var e) ? e : null; } }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ElementNode(Element element) { this.element = new WeakReference<Element>(element); }
        }

        /// <summary>
        /// Per-touch state passed to the touch handlers. IsTouching is cleared by TouchEnded and
        /// TouchCancelled.
        /// </summary>
        public class TouchEvent
        {
            public nint Handle;
            public UIKeyModifierFlags Keys;
            public bool IsTouching;
        }

        /// <summary>
        /// An invisible box under TransformNode. UpdateRenderSize grows it so each axis spans at
        /// least minHitSize pixels, which keeps small parts easy to hit with a finger.
        /// </summary>
        public class HitBox
        {
            public SCNNode Node;
            public Expansion ExpandX, ExpandY, ExpandZ;

            /// <summary>
            /// A single 1 × 1 × 1 transparent box is shared by every hit box. Each node gives it
            /// size through its Scale. Because dlen is 1, the scale equals the size in world units.
            /// </summary>
            static readonly SCNGeometry geometry;
            static readonly float dlen;

            const float minHitSize = 44;

            [MethodImpl(MethodImplOptions.NoInlining)]
            static HitBox() { geometry = SCNBox.Create(1, 1, 1, 0); geometry.FirstMaterial.Transparency = 0; dlen = 1; }

            readonly SCNVector3 position, physicalSize;

            /// <summary>
            /// Position and size are in TransformNode's local space, because AddHitBox parents the
            /// node there. Until the first UpdateRenderSize, the node has exactly the physical
            /// size.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public HitBox(SCNVector3 position, SCNVector3 physicalSize, Expansion expandX = Expansion.Both, Expansion expandY = Expansion.Both, Expansion expandZ = Expansion.Both)
            {
                this.position = position;
                this.physicalSize = physicalSize;
                ExpandX = expandX;
                ExpandY = expandY;
                ExpandZ = expandZ;
                Node = SCNNode.FromGeometry(geometry);
                Node.Name = "HitBox";
                Node.Opacity = 0;
                Node.Position = position;
                Node.Scale = physicalSize / dlen;
            }

            /// <summary>
            /// Bounds are rebuilt each time from the stored position and physicalSize, not from the
            /// node, so repeated calls do not grow the box further. Example on X with position 0
            /// and size 2: min −1 and max 1; the needed width is 44 / 8 = 5.5, so 3.5 is missing;
            /// Both gives −2.75 to 2.75.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void UpdateRenderSize(ref Element.UpdateInfo info)
            {
                var pxPerWorld = (float)PixelsPerMM;
                float minX = position.X - physicalSize.X / 2, maxX = position.X + physicalSize.X / 2;
                float minY = position.Y - physicalSize.Y / 2, maxY = position.Y + physicalSize.Y / 2;
                float minZ = position.Z - physicalSize.Z / 2, maxZ = position.Z + physicalSize.Z / 2;
                Expand(ref minX, ref maxX, ExpandX, pxPerWorld);
                Expand(ref minY, ref maxY, ExpandY, pxPerWorld);
                Expand(ref minZ, ref maxZ, ExpandZ, pxPerWorld);
                // The centre is recomputed because one-sided expansion moves it. With Max in the
                // example above, the box spans −1 to 4.5, giving centre 1.75 and scale 5.5.
                Node.Position = new SCNVector3((minX + maxX) / 2, (minY + maxY) / 2, (minZ + maxZ) / 2);
                Node.Scale = new SCNVector3(maxX - minX, maxY - minY, maxZ - minZ) / dlen;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            static void Expand(ref float min, ref float max, Expansion expansion, float pxPerWorld)
            {
                // Guards the division below against zero or a negative scale.
                if (pxPerWorld <= 0)
                {
                    return;
                }
                var missing = minHitSize / pxPerWorld - (max - min);
                // The box already covers the minimum size on this axis, so it is left as it is.
                if (missing <= 0)
                {
                    return;
                }
                // Expansion.None matches no case, so that axis keeps its physical size.
                switch (expansion)
                {
                    case Expansion.Both:
                        min -= missing / 2;
                        max += missing / 2;
                        break;
                    case Expansion.Max:
                        max += missing;
                        break;
                    case Expansion.Min:
                        min -= missing;
                        break;
                }
            }

            public enum Expansion { None, Both, Max, Min }
        }

        /// <summary>
        /// Entries are added by AddHitBox and cleared by ClearHitBoxes, which also detaches their
        /// nodes.
        /// </summary>
        private Collection<HitBox> hitBoxes;
        bool needsHitBoxUpdate;
        /// <summary>
        /// hitBoxUpdateWaitTime starts at zero. While it stays zero, a stale set is resized on the
        /// very next update.
        /// </summary>
        double hitBoxUpdateTime, hitBoxUpdateWaitTime;

        #endregion

        #region Interaction

        // On things like the switch board we override this to prevent dragging by the bounding cylinder.
        // We don't have to worry about an Element being stuckable without being draggable, because we just want to let the user work harder in that situation.
        [JsonIgnore]
        [InspectorIgnore]
        public virtual bool IsDraggable { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } }

        #endregion

        #region Ports and Connections

        private Collection<Port> ports;
        /// <summary>
        /// Negative while every port takes part in the circuit.
        /// </summary>
        private int circuitPortCount = -1;
        /// <summary>
        /// Written through the EditMode property, which also clears the snap plane once the element
        /// is assembled.
        /// </summary>
        private EditMode editMode;

        /// <summary>
        /// The collection created in the constructor carries the HandlePortsChanged subscription,
        /// which parents port nodes and keeps indices current.
        /// </summary>
        [JsonIgnore]
        [Inspector(InlineList = true)]
        public Collection<Port> Ports { get { return ports; } [MethodImpl(MethodImplOptions.NoInlining)] private set { ports = value; } }

        [InspectorIgnore]
        [JsonIgnore]
        public virtual bool PortsTurnToWire { [MethodImpl(MethodImplOptions.NoInlining)] get { return false; } }

        /// <summary>
        /// A negative stored count means every port takes part; otherwise it is clamped to the list
        /// length. Example: −1 with 4 ports gives 4, and 3 with 2 ports gives 2.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public int CircuitPortCount { [MethodImpl(MethodImplOptions.NoInlining)] get { return circuitPortCount < 0 ? ports.Count : Math.Min(circuitPortCount, ports.Count); } }

        [JsonIgnore]
        [InspectorIgnore]
        public virtual bool AllowSelfConnections { [MethodImpl(MethodImplOptions.NoInlining)] get { return false; } }

        /// <summary>
        /// Cleared by HandleSnapPlaneChanged whenever the edit mode becomes None.
        /// </summary>
        [InspectorIgnore]
        [JsonIgnore]
        public SCNMatrix4? SnapPlane { get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        /// <summary>
        /// The field is written before OnEditModeChanged, so handlers see the new mode and get the
        /// old one as an argument. The snap plane check runs last.
        /// </summary>
        [InspectorIgnore]
        [JsonIgnore]
        public EditMode EditMode { get { return editMode; } [MethodImpl(MethodImplOptions.NoInlining)] set { if (editMode == value) return; var old = editMode; editMode = value; OnEditModeChanged(old); HandleSnapPlaneChanged(); } }

        // This acts like an override to nullify the SnapPlane. It is important to do this so that the user can break away from a ground connection
        // after the element has been built once into the circuit
        [InspectorIgnore]
        [JsonIgnore]
        public bool IsAssembled
        {
            // SetPhysicsBody uses this to pick a dynamic body for assembled elements and a
            // kinematic one while editing.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return EditMode == EditMode.None; }
        }

        /// <summary>
        /// There is no equality check here, so every assignment records undo. Node is written
        /// directly, then SetTransform(…, false) refreshes joints and raises a Transform
        /// notification.
        /// </summary>
        [JsonIgnore]
        public SCNVector3 StuckPosition { get { return Node.Position; } [MethodImpl(MethodImplOptions.NoInlining)] set { AddUndo(); Node.Position = value; SetTransform(Node.Transform, false); } }

        /// <summary>
        /// Shown in degrees and stored in radians. For example, 90° becomes 90 × π / 180 ≈ 1.5708
        /// on the node.
        /// </summary>
        [JsonIgnore]
        [Inspector(Units = "°", Min = 0, Max = 360)]
        public SCNVector3 StuckAngles { get { return Node.EulerAngles * (float)(180 / Math.PI); } [MethodImpl(MethodImplOptions.NoInlining)] set { AddUndo(); Node.EulerAngles = value * (float)(Math.PI / 180); SetTransform(Node.Transform, false); } }

        /// <summary>
        /// The fixed joint that holds this element to another one, and that other element; both
        /// are null when the element is not stuck.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetStuckTo(out FixedJoint stuckToJoint, out Element stuckToElm)
        {
            // Both outputs start as null, so any early return leaves the element reported as not
            // stuck.
            stuckToJoint = default(FixedJoint);
            stuckToElm = default(Element);
            if (group == null)
            {
                return;
            }
            // The first fixed joint ending at this element wins. Its start element is the one this
            // element is stuck to.
            foreach (var j in group.Children.OfType<FixedJoint>())
            {
                if (j.ActiveEndElement == this)
                {
                    stuckToJoint = j;
                    stuckToElm = j.ActiveStartElement;
                    return;
                }
            }
        }

        /// <summary>
        /// Wraps the element array it is given as it stands. Copy and Duplicate pass arrays through
        /// it to CircuitLoader.
        /// </summary>
        public class PasteboardData
        {
            private readonly Element[] elements;

            public Element[] Elements { [MethodImpl(MethodImplOptions.NoInlining)] get { return elements; } }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public PasteboardData(Element[] elements) { this.elements = elements; }
        }

        public const string BsonPasteboardType = "com.lorradexsystems.icircuit3d.bson";

        /// <summary>
        /// Lazy, so the material is made on the first selection and then shared by every outline of
        /// every element.
        /// </summary>
        static readonly Lazy<SCNMaterial> outlineMaterial;

        #region Mutation

        /// <summary>
        /// Does nothing in the base class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Mutate(System.Random random) { }

        #endregion

        #region Geometry, Schematic, and Material

        public const string SelectionNodeName = "Selection";

        bool needsMaterial;
        double lastMaterialTime;
        /// <summary>
        /// Material rebuilds wait at least 1/30 s after the previous one. Joint refreshes in Update
        /// wait half a second.
        /// </summary>
        const double materialUpdatePeriod = 1.0 / 30.0;
        double lastSafetyTime;
        const double safetyUpdatePeriod = 1.0 / 2;

        #endregion

        #region Physics

        /// <summary>
        /// False by default, so no body is attached to PositionNode until physics is turned on.
        /// </summary>
        bool physicsEnabled;

        SCNPhysicsBody cachedPhysicsBody;

        double cachedMass;

        double cachedFriction;

        SCNPhysicsShape cachedShape;

        /// <summary>
        /// Kept in grams, while the body receives kilograms. For example, 250 g sets a body mass of
        /// 0.25.
        /// </summary>
        [Inspector(Units = "g")]
        [JsonIgnore]
        public double Mass { get { return cachedMass; } [MethodImpl(MethodImplOptions.NoInlining)] private set { cachedMass = value; if (cachedPhysicsBody != null) cachedPhysicsBody.Mass = value / 1000; } }

        [JsonIgnore]
        [InspectorIgnore]
        public SCNVector3 CenterOfMass { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Passed to the body unchanged, if a body exists.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double Friction { get { return cachedFriction; } [MethodImpl(MethodImplOptions.NoInlining)] private set { cachedFriction = value; if (cachedPhysicsBody != null) cachedPhysicsBody.Friction = value; } }

        /// <summary>
        /// Stores the shape only. Assigning it does not rebuild or replace the body.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public SCNPhysicsShape PhysicsShape { get { return cachedShape; } [MethodImpl(MethodImplOptions.NoInlining)] set { cachedShape = value; } }

        /// <summary>
        /// Attached to PositionNode at once only while physics is enabled; otherwise it waits until
        /// PhysicsEnabled is set to true.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public SCNPhysicsBody CachedPhysicsBody { get { return cachedPhysicsBody; } [MethodImpl(MethodImplOptions.NoInlining)] set { cachedPhysicsBody = value; if (physicsEnabled) PositionNode.PhysicsBody = value; } }

        /// <summary>
        /// While physics is off the node carries no body; the cached one is put back when it is
        /// turned on again.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public bool PhysicsEnabled { get { return physicsEnabled; } [MethodImpl(MethodImplOptions.NoInlining)] set { physicsEnabled = value; PositionNode.PhysicsBody = value ? cachedPhysicsBody : null; } }

        #endregion

        #endregion

        #region Ctor

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Element()
        {
            // The factory runs on first access of Value, not when the type is first used.
            outlineMaterial = new Lazy<SCNMaterial>(() =>
            {
                var m = SCNMaterial.Create();
                m.Diffuse.Contents = UIColor.Cyan;
                m.Emission.Contents = UIColor.Cyan;
                m.LightingModelName = SCNLightingModel.Constant;
                // Front faces are culled, so only the back faces of each copy draw. They draw in
                // flat cyan that lighting does not change.
                m.CullMode = SCNCullMode.Front;
                return m;
            });
            // A thread-safe map keyed by string, created once for all elements.
            resourceFileDatas = new ConcurrentDictionary<string, FileData>();
        }

        /// <summary>
        /// The node tree: Node holds the element's transform; under it TransformNode places the
        /// geometry node, and the schematic and overlay nodes sit beside it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Element()
        {
            // Geometry, schematic and overlay nodes exist before any subclass code can touch them.
            Node = new ElementNode(this);
            TransformNode = new SCNNode { Name = "Transform" };
            geometryNode = new SCNNode { Name = "Geometry" };
            schematicNode = new SCNNode { Name = "Schematic" };
            nodeOverlaysNode = new SCNNode { Name = "Overlays" };
            Node.AddChildNode(TransformNode);
            TransformNode.AddChildNode(geometryNode);
            Node.AddChildNode(schematicNode);
            Node.AddChildNode(nodeOverlaysNode);
            hitBoxes = new Collection<HitBox>();
            ports = new Collection<Port>();
            // Subscribed before any port is added, so every port passes through
            // HandlePortsChanged.
            ports.CollectionChanged += HandlePortsChanged;
            cachedFriction = DefaultFriction;
            UpdateNodeName();
            // Only flags are set here. The overridden UpdateGeometry and UpdateMaterial therefore
            // run in the first Update, after subclass constructors have finished.
            InvalidateGeometryAndMaterial();
        }

        public Element(string name) : this()
        {
            // Writes the field rather than the Name property, so constructing an element records
            // no undo step and sends no notification.
            this.name = name;
            UpdateNodeName();
        }

        #endregion

        #region Editing

        /// <summary>
        /// Places this element alone on the general pasteboard.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Copy() { CircuitLoader.Copy(UIPasteboard.General, new[] { this }); }

        /// <summary>
        /// Adds a copy of this element to its group, a little beside the original.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Duplicate()
        {
            // Cloning goes through pasteboard data rather than the system pasteboard, so the
            // user's clipboard is left untouched.
            var copy = CircuitLoader.Clone(new PasteboardData(new[] { this })).Elements;
            foreach (var e in copy)
            {
                // The offset is multiplied on the right, after the copy's own transform, so it
                // moves the copy 5 units along the parent's X and Z. The Transform setter records
                // undo for each copy.
                e.Transform = e.Transform * SCNMatrix4.CreateTranslation(DuplicateOffset, 0, DuplicateOffset);
                // Without a group the moved copies are not added anywhere.
                group?.Children.Add(e);
            }
        }

        /// <summary>
        /// Copy runs first so the pasteboard holds the element before it leaves its group.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Cut() { Copy(); Delete(); }

        /// <summary>
        /// Without a group nothing is removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Delete() { group?.Children.Remove(this); }

        /// <summary>
        /// How far a duplicate is moved from its original, in world units along X and Z.
        /// </summary>
        public const float DuplicateOffset = 5;

        #endregion

        #region Reset

        [Flags]
        public enum ResetOptions
        {
            /// <summary>
            /// Flag values are separate bits and can be combined; Reset() passes all three.
            /// </summary>
            Animated = 1 << 0,
            ResetElectronics = 1 << 1,
            ResetPhysics = 1 << 2,
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset() { Reset(ResetOptions.Animated | ResetOptions.ResetElectronics | ResetOptions.ResetPhysics); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Reset(ResetOptions options)
        {
            // The body's transform is reset if it exists, then the group is asked for a new body.
            if ((options & ResetOptions.ResetPhysics) != 0)
            {
                cachedPhysicsBody?.ResetTransform();
                InvalidatePhysicsBody();
            }
            if ((options & ResetOptions.ResetElectronics) != 0)
            {
                // Each port's voltage goes back to zero. The base class does not read the Animated
                // flag.
                foreach (var p in ports)
                {
                    p.SetVoltage(0);
                }
            }
        }

        #endregion

        #region View Mode

        // Probably called within a SetViewMode
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void PrepareToSetViewMode(ViewMode newMode) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetViewMode(ViewMode newMode)
        {
            // Asking for the current mode does nothing, and no hooks run.
            if (newMode == currentViewMode)
            {
                return;
            }
            // The order is: prepare, hide the old mode, store the new mode, update selection, show
            // the new mode. The outline is rebuilt before ShowViewMode runs.
            PrepareToSetViewMode(newMode);
            HideViewMode(currentViewMode);
            CurrentViewMode = newMode;
            // Any other mode clears the selection.
            IsSelected = newMode == ViewMode.Selected || newMode == ViewMode.Editing || newMode == ViewMode.Pasted;
            ShowViewMode(newMode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HideViewMode(ViewMode mode) { }

        // This is typically a very general method of hiding the parts of the geometry that do not correspond to the view mode, relative to this particular element
        // For example, we do not hide just the schematicNode (which is translated into the geometryNode when viewMode is inCircuit), because the schematicNode
        // only contains marker-like elements that might be overridden by the user in the case that they want to use the schematic diagram in the scene
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void ShowViewMode(ViewMode mode)
        {
            // Physical hides only the schematic and Schematic hides only the geometry; every other
            // mode shows both.
            schematicNode.Hidden = mode == ViewMode.Physical;
            geometryNode.Hidden = mode == ViewMode.Schematic;
        }

        #endregion

        #region Edit Mode

        /// <summary>
        /// Overrides must call the base method to keep the EditMode notification.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnEditModeChanged(EditMode oldMode) { Notify(nameof(EditMode)); }

        #endregion

        #region Stuck 

        // Unstick "an element" from the the element this method is called on.
        // For instance, if you unstick A from B, each port on B that is connected to A is unstuck and updated
        // A is also isolated from B in the circuit simulator
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Unstick(Element otherElement, Joint joint)
        {
            foreach (var p in ports)
            {
                // Only connections that are this joint and touch otherElement are taken. ToArray
                // snapshots them because RemoveConnection changes p.Connections during the loop. A
                // null joint matches nothing.
                foreach (var c in p.Connections.Where(c => c == joint && (c.ActiveStartElement == otherElement || c.ActiveEndElement == otherElement)).ToArray())
                {
                    p.RemoveConnection(c);
                }
            }
            // The joint is deleted after the ports let go of it; a null joint is skipped.
            joint?.Delete();
            // Asks the simulator to analyse the circuit again, when a circuit is set.
            Circuit?.Simulator.SetNeedsAnalysis();
        }

        /// <summary>
        /// An assembled element breaks away from its snap plane.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleSnapPlaneChanged() { if (IsAssembled) SnapPlane = null; }

        #endregion

        #region JSON-Saved

        /// <summary>
        /// False when the element has no ports.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public bool HasHardPort { [MethodImpl(MethodImplOptions.NoInlining)] get { return ports.Any(p => p.IsHard); } }

        #endregion

        #region Ports

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RemovePort(int portIndex)
        {
            ports.RemoveAt(portIndex);
            // Only stored counts above the removed index shift down. With a count of 3, removing
            // index 1 leaves 2 circuit ports, while removing index 4 leaves 3. A count of −1 stays
            // −1.
            if (circuitPortCount > portIndex)
            {
                circuitPortCount--;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ClearPorts()
        {
            ports.Clear();
            // After a clear, every port added later takes part again until a count is set.
            circuitPortCount = -1;
        }

        /// <summary>
        /// Gives the element its ports; the first circuitPorts of them (all by default) take part in
        /// the circuit.
        /// </summary>
        protected void SetPorts(Port[] newPorts, int circuitPorts = -1)
        {
            // Clearing first detaches the old port nodes through the change handler before the new
            // ports arrive.
            ClearPorts();
            ports.AddRange(newPorts);
            // Stored after adding, so the add does not see an old count.
            circuitPortCount = circuitPorts;
        }

        /// <summary>
        /// A port added to Ports belongs to the element, its node under the element's; every
        /// port takes its place in the list as its index.
        /// </summary>
        void HandlePortsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removed ports have their nodes detached from the scene.
            if (e.OldItems != null)
            {
                foreach (Port p in e.OldItems)
                {
                    p.Node.RemoveFromParentNode();
                }
            }
            if (e.NewItems != null)
            {
                foreach (Port p in e.NewItems)
                {
                    // Reassigned only when the port belongs to something else, so a port already
                    // owned here is not written again.
                    if (p.Element != this)
                    {
                        p.Element = this;
                    }
                    // Port nodes sit under TransformNode, so they move with the geometry.
                    TransformNode.AddChildNode(p.Node);
                }
            }
            // Every port is renumbered after any change, because an insert or removal shifts the
            // ports after it.
            for (var i = 0; i < ports.Count; i++)
            {
                ports[i].Index = i;
            }
        }

        #endregion

        #region Update Logic

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Update(ref UpdateInfo info)
        {
            // A stale geometry is rebuilt first, and that forces its material straight away.
            ValidateGeometry();
            // Example: at time 1.00 with the last material at 0.98, only 0.02 s has passed, below
            // 1/30 ≈ 0.033 s, so the flag stays set for a later frame.
            if (needsMaterial && info.Time - lastMaterialTime >= materialUpdatePeriod)
            {
                lastMaterialTime = info.Time;
                ValidateMaterial();
            }
            if (info.Time - lastSafetyTime >= safetyUpdatePeriod)
            {
                lastSafetyTime = info.Time;
                // A periodic safety refresh of attached joint bodies, even if no transform change
                // triggered one.
                UpdateAttachedJoints();
            }
            ValidateSchematic();
            foreach (var p in ports)
            {
                // Ports update after the element's own visuals are current.
                p.Update(ref info);
            }
            // Runs last; it is throttled inside UpdateHitBoxes.
            UpdateHitBoxes(ref info);
        }

        #endregion

        #region Updates After Circuit Recompile

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void UpdateAfterPhysics(ref Element.UpdateInfo info)
        {
            // Forwards the post-physics step to each port in list order.
            foreach (var p in ports)
            {
                p.UpdateAfterPhysics(ref info);
            }
        }

        // Event handler for each Element
        // Whenever the topology of the circuit changes, this method is called on all elements in the circuit
        // An element that has electronic components certainly needs to re-construct itself in the simulator
        [MethodImpl(MethodImplOptions.NoInlining)]
        [InspectorIgnore]
        public virtual void UpdateAfterTopologyChanged() { InvalidatePhysicsBody(); }

        #endregion

        #region Updates

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateAttachedJoints()
        {
            var js = new List<Joint>();
            UpdateChildAttachedJoints(js);
            UpdateParentAttachedJoints(js);
            // Distinct is needed because a joint linking two of this element's ports appears in
            // both lists, and a connection shared by ports appears once per port.
            foreach (var j in js.Distinct())
            {
                j.InvalidatePhysicsBody();
            }
        }

        /// <summary>
        /// Joints whose start is one of this element's ports.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateChildAttachedJoints(List<Joint> js) { js.AddRange(ports.SelectMany(p => p.Connections).OfType<Joint>().Where(j => j.ActiveStartElement == this)); }

        /// <summary>
        /// Joints whose end is one of this element's ports.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateParentAttachedJoints(List<Joint> js) { js.AddRange(ports.SelectMany(p => p.Connections).OfType<Joint>().Where(j => j.ActiveEndElement == this)); }

        /// <summary>
        /// Changes the node without implicit animations.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateNode(Action action)
        {
            // The using block re-enables implicit animation even if the action throws.
            using (Animation.Disable())
            {
                action();
            }
        }

        /// <summary>
        /// Drops the geometry and sets both flags, so the next Update rebuilds geometry and
        /// material.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [InspectorIgnore]
        public virtual void DisposeBuffersAndTextures() { geometryNode.Geometry = null; geometry = null; InvalidateGeometryAndMaterial(); }

        /// <summary>
        /// The base class just puts the current geometry field on the geometry node.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateGeometry() { geometryNode.Geometry = geometry; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateMaterial() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateSchematic() { }

        /// <summary>
        /// A selected element shows an outline: a copy of its geometries drawn with the outline
        /// material over the element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSelectionNode()
        {
            // The old outline is always removed first, so repeated calls never stack outlines. A
            // deselected element stops here.
            selectionNode?.RemoveFromParentNode();
            selectionNode = null;
            if (!isSelected)
            {
                return;
            }
            var geometries = new List<SCNGeometry>();
            // The outline follows everything under TransformNode, including ports and hit boxes.
            GetAllGeometries(TransformNode, geometries);
            selectionNode = new SCNNode { Name = SelectionNodeName };
            foreach (var g in geometries)
            {
                // Each geometry is copied so that swapping materials does not change the element's
                // own materials.
                var outline = g.Copy();
                outline.Materials = new[] { outlineMaterial.Value };
                selectionNode.AddChildNode(SCNNode.FromGeometry(outline));
            }
            nodeOverlaysNode.AddChildNode(selectionNode);
        }

        #endregion

        #region Invalidation

        /// <summary>
        /// Each invalidate only raises a flag; the matching Validate method does the work during
        /// Update.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateGeometry() { needsGeometry = true; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateMaterial() { needsMaterial = true; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateSchematic() { needsSchematic = true; }

        /// <summary>
        /// Rebuilds the geometry if it was invalidated, and then the material, which belongs to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ValidateGeometry()
        {
            // Does nothing unless the geometry flag is set.
            if (!needsGeometry)
            {
                return;
            }
            // The flag is cleared before rebuilding, so an invalidate made during UpdateGeometry
            // stays set for the next frame.
            needsGeometry = false;
            UpdateNode(UpdateGeometry);
            needsMaterial = true;
            // Forced here, bypassing the 1/30 s throttle, so new geometry is never shown with
            // stale materials.
            ValidateMaterial();
            // The outline copies old geometries, so it is rebuilt from the new ones.
            InvalidateSelectionNode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ValidateMaterial()
        {
            if (!needsMaterial)
            {
                return;
            }
            // Cleared before UpdateMaterial for the same reason as in ValidateGeometry.
            needsMaterial = false;
            UpdateNode(UpdateMaterial);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ValidateSchematic()
        {
            if (!needsSchematic)
            {
                return;
            }
            // Cleared before the schematic is rebuilt.
            needsSchematic = false;
            UpdateNode(UpdateSchematic);
        }

        /// <summary>
        /// needsSchematic starts false, so the schematic is built only after InvalidateSchematic is
        /// called.
        /// </summary>
        bool needsGeometry, needsSchematic;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateGeometryAndMaterial() { InvalidateGeometry(); InvalidateMaterial(); }

        #endregion

        #region Physics Bodies

        /// <summary>
        /// Only records a request with the group. Without a group nothing happens.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [InspectorIgnore]
        public virtual void InvalidatePhysicsBody() { group?.SetNeedsPhysicBody(this); }

        /// <summary>
        /// Builds the shape from the geometry with the given shape type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNGeometry g, double massInGrams, SCNPhysicsShapeType shapeType, double friction = DefaultFriction) { SetPhysicsBody(SCNPhysicsShape.Create(g, shapeType), massInGrams, friction); }

        /// <summary>
        /// Wraps the geometry in a compound shape, placed by the given transform.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNGeometry g, SCNMatrix4 transform, double massInGrams, double friction = DefaultFriction) { SetPhysicsBody(SCNPhysicsShape.Create(new[] { SCNPhysicsShape.Create(g) }, new[] { transform }), massInGrams, friction); }

        /// <summary>
        /// Defaults to a convex hull of the geometry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNGeometry g, double massInGrams, double friction = DefaultFriction) { SetPhysicsBody(g, massInGrams, SCNPhysicsShapeType.ConvexHull, friction); }

        // Sets the physicsBody of the element according to the geometry mass and center of mass.
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void AutoSetPhysicsBody(double massInGrams, double friction = DefaultFriction, bool keepAsCompound = true, bool box = false)
        {
            var geometries = new List<SCNGeometry>();
            GetAllGeometries(TransformNode, geometries);
            // The centre of mass is the middle of TransformNode's bounding box. For example, min
            // (−2, 0, −1) and max (4, 2, 1) give (1, 1, 0).
            SCNVector3 min = SCNVector3.Zero, max = SCNVector3.Zero;
            TransformNode.GetBoundingBox(ref min, ref max);
            // Setting box gives a bounding-box shape instead of a convex hull; keepAsCompound is
            // passed through.
            var shape = SCNPhysicsShape.Create(TransformNode, box ? SCNPhysicsShapeType.BoundingBox : SCNPhysicsShapeType.ConvexHull, keepAsCompound);
            SetPhysicsBody(shape, massInGrams, (min + max) / 2, friction);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNPhysicsShape shape, double massInGrams, SCNVector3 centerOfMass, double friction)
        {
            PhysicsShape = shape;
            CenterOfMass = centerOfMass;
            // Assembled elements get a dynamic body that reacts to forces. While editing, the body
            // is kinematic and follows code-driven moves.
            var body = SCNPhysicsBody.CreateBody(IsAssembled ? SCNPhysicsBodyType.Dynamic : SCNPhysicsBodyType.Kinematic, shape);
            body.CenterOfMassOffset = centerOfMass;
            // Stored before Mass and Friction, so their setters write onto this new body, with
            // mass converted from grams.
            CachedPhysicsBody = body;
            Mass = massInGrams;
            Friction = friction;
        }

        /// <summary>
        /// Puts the centre of mass at the shape's origin.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNPhysicsShape shape, double massInGrams, double friction = DefaultFriction) { SetPhysicsBody(shape, massInGrams, SCNVector3.Zero, friction); }

        #endregion

        #region Touch

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void TouchMoved(TouchEvent touch) { }

        /// <summary>
        /// Ending or cancelling a touch marks it as no longer touching.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void TouchCancelled(TouchEvent touch) { touch.IsTouching = false; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void TouchEnded(TouchEvent touch) { touch.IsTouching = false; }

        #endregion

        #region HitBoxes

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ClearHitBoxes()
        {
            // Nodes are detached before the list is cleared so they leave the scene.
            foreach (var h in hitBoxes)
            {
                h.Node.RemoveFromParentNode();
            }
            hitBoxes.Clear();
        }

        protected void AddHitBox(HitBox hitBox)
        {
            hitBoxes.Add(hitBox);
            TransformNode.AddChildNode(hitBox.Node);
            // The new box is sized by the next UpdateHitBoxes.
            needsHitBoxUpdate = true;
        }

        /// <summary>
        /// The hit boxes are built again at the next update.
        /// </summary>
        protected void ResetHitBox()
        {
            // Only the flag changes; the boxes are resized in the next UpdateHitBoxes that passes
            // the time check.
            needsHitBoxUpdate = true;
        }

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public virtual bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } }

        /// <summary>
        /// Hit boxes are sized again at most every hitBoxUpdateWaitTime seconds once they are stale.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void UpdateHitBoxes(ref UpdateInfo info)
        {
            // Returns when nothing is stale or too little time has passed since the last resize.
            if (!needsHitBoxUpdate || info.Time - hitBoxUpdateTime < hitBoxUpdateWaitTime)
            {
                return;
            }
            needsHitBoxUpdate = false;
            // The time is stored so the wait is measured from this resize.
            hitBoxUpdateTime = info.Time;
            foreach (var h in hitBoxes)
            {
                h.UpdateRenderSize(ref info);
            }
        }

        #endregion

        #region Implicit Selection

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void GetImplicitDragElements(HashSet<Element> elements)
        {
            // Elements stuck to this one move with it.
            if (group == null)
            {
                return;
            }
            // Only joints that start at this element are followed, so elements stuck to it move
            // with it, but not the element it is stuck to.
            foreach (var j in group.Children.OfType<FixedJoint>().Where(j => j.ActiveStartElement == this))
            {
                // HashSet.Add returns false for an element already gathered, which stops cycles
                // and repeated recursion.
                if (elements.Add(j.ActiveEndElement))
                {
                    j.ActiveEndElement.GetImplicitDragElements(elements);
                }
            }
        }

        #endregion

        #region Flip Editing

        /// <summary>
        /// Flips about the turn axis Cross(X, Y), which is Z.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FlipHorizontally(EditContext context) { Flip(context, SCNVector3.UnitX); }

        /// <summary>
        /// Flips about the turn axis Cross(Z, Y), which is −X.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FlipVertically(EditContext context) { Flip(context, SCNVector3.UnitZ); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flip(EditContext context, SCNVector3 worldAxis)
        {
            // Mirroring along an axis is a half turn about the axis at right angles to it on the
            // ground, so the part stays right-handed.
            var turnAxis = SCNVector3.Cross(worldAxis, SCNVector3.UnitY);
            var center = Node.WorldPosition;
            // Moves the element's world position to the origin, turns it π about the axis, and
            // moves it back. The element turns in place, and the matrices compose left to right.
            TransformWorld(t => t * SCNMatrix4.CreateTranslation(-center) * SCNMatrix4.CreateFromAxisAngle(turnAxis, (float)Math.PI) * SCNMatrix4.CreateTranslation(center));
        }

        /// <summary>
        /// Applies a function to the local Transform, so the setter records undo.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void TransformLocally(Func<SCNMatrix4, SCNMatrix4> localTransform) { Transform = localTransform(Transform); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void TransformWorld(Func<SCNMatrix4, SCNMatrix4> worldTransform)
        {
            var parent = Node.ParentNode;
            var world = worldTransform(Node.WorldTransform);
            // A world matrix becomes local by multiplying by the inverse of the parent's world
            // matrix. Without a parent, world and local are the same.
            Transform = parent == null ? world : world * SCNMatrix4.Invert(parent.WorldTransform);
        }

        #endregion

        #region Deletion Editing

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Detach()
        {
            // Every connection on the element's ports goes, wires and joints alike.
            foreach (var c in ports.SelectMany(p => p.Connections).Distinct().ToArray())
            {
                c.Delete();
            }
        }

        #endregion

        #region Utility

        public const string LabelFontName = "HelveticaNeue-CondensedBlack";
        public const string ThinLabelFontName = "HelveticaNeue";
        public const string BrandFontName = "HelveticaNeue-Italic";

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void DrawBrand(double centerX, double centerY, double fh) { }

        static readonly ConcurrentDictionary<string, FileData> resourceFileDatas;

        #endregion
    }
}
