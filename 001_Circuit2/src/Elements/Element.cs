using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using UIKit;
using SceneKit;
using Newtonsoft.Json;
using Circuit2.Circuit;
using CoreGraphics;
using System.Runtime.CompilerServices;
using Circuit2.Utilities;
using Circuit2.iOS.UI;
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
        /// Physics category bits are single powers of two, so they can be OR-ed into masks. A new
        /// category must take an unused bit, as 1 &lt;&lt; 3 is already taken.
        /// </summary>
        public const int DefaultCategory = 1 << 0;
        public const int StaticCategory = 1 << 1;
        public const int BarrierCategory = 1 << 2;
        /// <summary>
        /// Categories from this bit upward are left for elements; any extra base category has to
        /// sit below it so it does not overlap with them.
        /// </summary>
        public const int ElementStartCategory = 1 << 3;
        /// <summary>
        /// Worked value: 1.5 * 5 / 8 = 0.9375 world units.
        /// </summary>
        protected static readonly double PortWireLength = 1.5 * 5.0 / 8.0;
        protected static readonly double BoardPinLength = 0.305;
        protected static readonly double AnodePortWireLength = 0.750;
        /// <summary>
        /// Worked value: 1.75 / 8 = 0.21875 world units.
        /// </summary>
        protected static readonly double PortLugLength = 1.75 / 8.0;
        protected const double PortWireRadius = 0.5;
        protected static readonly double PortDistance = 0.1;
        protected const float BoardThickness = 1.5f;
        protected const float BoardChamferRadius = 0.1875f;
        public const double DefaultFriction = 1;


        // On iOS, a pt is equal to 1 pixel when unscaled.
        public const double PixelsPerMM = 8;
        /// <summary>
        /// Because this equals PixelsPerMM, one world unit is treated as one millimetre at this
        /// scale. Changing one constant without the other would change how sizes map between world
        /// units and screen points.
        /// </summary>
        public const double PixelsPerMeter = PixelsPerMM;



        #region Information for Subclasses

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public virtual string DescriptionText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
        }

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public virtual string WikipediaUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
        }

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public virtual string DocumentationHtml
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The documentation resource is looked up by the full name of the concrete runtime
                // type, so each subclass needs its own "<FullName>.html" resource.
                return Resources.GetText(GetType(), GetType().FullName + ".html");
            }
        }

        #endregion

        #region Identifiable

        /// <summary>
        /// Each instance takes the next value of the static counter at construction, so ids
        /// increase in creation order within one run. The increment is not atomic, so elements
        /// built on different threads at the same time can end up with the same id.
        /// </summary>
        private readonly int autoId = nextAutoId++;
        /// <summary>
        /// Shared by all Element subclasses; it starts at zero and is never reset here, so ids keep
        /// growing for the life of the process.
        /// </summary>
        private static int nextAutoId;

        #endregion

        #region Naming

        private string name;

        [Inspector(Order = 100)]
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateNodeName() { }

        #endregion

        #region Positioning

        [InspectorIgnore]
        public SCNMatrix4 Transform { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTransform(SCNMatrix4 rawValue, bool updateNode) { }

        [InspectorIgnore]
        public SCNMatrix4? SchematicTransform { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        private Group group;

        [JsonIgnore]
        [InspectorIgnore]
        public Element Parent { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public Group Group { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        #endregion

        #region Model, and Presentation

        protected SCNNode geometryNode;
        protected SCNGeometry geometry;
        protected SCNNode schematicNode;
        private ViewMode currentViewMode;
        private InspectorElement presentedInspector;
        private SCNNode selectionNode;

        [JsonIgnore]
        [InspectorIgnore]
        public SCNNode Node { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public virtual SCNNode PositionNode { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public SCNNode GeometryNode { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public SCNGeometry Geometry { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public SCNNode SchematicNode { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public ViewMode CurrentViewMode { get { return currentViewMode; } [MethodImpl(MethodImplOptions.NoInlining)] private set { } }

        [JsonIgnore]
        [InspectorIgnore]
        public InspectorElement PresentedInspector { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public bool IsSelected { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        private bool isSelected;

        /// <summary>
        /// Parent node for overlays drawn over the element, such as the selection highlight.
        /// </summary>
        readonly SCNNode nodeOverlaysNode;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HandleIsSelectedChanged(bool animated) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateSelectionNode() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetAllGeometries(SCNNode node, List<SCNGeometry> geometries) { }

        // This is used to easily recognize nodes during touch events
        public class ElementNode : SCNNode
        {
            /// <summary>
            /// Held weakly so the scene graph does not keep a removed Element alive through its
            /// nodes.
            /// </summary>
            private readonly WeakReference<Element> element;

            public Element Element { [MethodImpl(MethodImplOptions.NoInlining)] get; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ElementNode(Element element) { }
        }

        public class TouchEvent
        {
            public nint Handle;
            public UIKeyModifierFlags Keys;
            public bool IsTouching;
        }

        /// <summary>
        /// An invisible node that widens the touchable area around a small part without changing
        /// its visible geometry.
        /// </summary>
        public class HitBox
        {
            public SCNNode Node;
            public Expansion ExpandX, ExpandY, ExpandZ;

            static readonly SCNGeometry geometry;
            static readonly float dlen;

            /// <summary>
            /// Minimum touch target size, in points, that a hit box is grown to on screen so small
            /// parts can still be tapped.
            /// </summary>
            const float minHitSize = 44;

            [MethodImpl(MethodImplOptions.NoInlining)]
            static HitBox() { }

            /// <summary>
            /// physicalSize is the real extent of the part; each axis can be expanded on either
            /// side, both sides, or not at all to reach the minimum touch size.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public HitBox(SCNVector3 position, SCNVector3 physicalSize, Expansion expandX = Expansion.Both, Expansion expandY = Expansion.Both, Expansion expandZ = Expansion.Both) { }

            /// <summary>
            /// The on-screen size of the box depends on the current view scale, so this has to run
            /// again whenever the render info changes, not only when the box is created.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void UpdateRenderSize(ref Element.UpdateInfo info) { }

            /// <summary>
            /// Grows the min/max interval along one axis as the Expansion value says: None leaves
            /// it as it is, Both grows both ends, and Max or Min grows only that end. pxPerWorld
            /// turns the screen-size target into world units.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static void Expand(ref float min, ref float max, Expansion expansion, float pxPerWorld) { }

            public enum Expansion { None, Both, Max, Min }
        }

        private Collection<HitBox> hitBoxes;
        /// <summary>
        /// Hit boxes are rebuilt lazily: this flag marks them stale, and the two times that follow
        /// control when the rebuild may run.
        /// </summary>
        bool needsHitBoxUpdate;
        double hitBoxUpdateTime, hitBoxUpdateWaitTime;

        #endregion

        #region Interaction

        // On things like the switch board we override this to prevent dragging by the bounding cylinder.
        // We don't have to worry about an Element being stuckable without being draggable, because we just want to let the user work harder in that situation.
        [JsonIgnore]
        [InspectorIgnore]
        public virtual bool IsDraggable { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        #endregion

        #region Ports and Connections

        /// <summary>
        /// Ports at indexes below circuitPortCount are the ones that take part in the electrical
        /// circuit.
        /// </summary>
        private Port[] ports;
        private int circuitPortCount;
        private EditMode editMode;

        [JsonIgnore]
        [Inspector(InlineList = true)]
        public Port[] Ports { get { return ports; } [MethodImpl(MethodImplOptions.NoInlining)] private set { } }

        [InspectorIgnore]
        [JsonIgnore]
        public virtual bool PortsTurnToWire { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public int CircuitPortCount { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public virtual bool AllowSelfConnections { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [InspectorIgnore]
        [JsonIgnore]
        public SCNMatrix4? SnapPlane { get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        [InspectorIgnore]
        [JsonIgnore]
        public EditMode EditMode { get { return editMode; } [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        // This acts like an override to nullify the SnapPlane. It is important to do this so that the user can break away from a ground connection
        // after the element has been built once into the circuit
        [InspectorIgnore]
        [JsonIgnore]
        public bool IsAssembled
        {
            // Being assembled is defined only as having no edit mode, so any non-None EditMode
            // counts as not assembled.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return EditMode == EditMode.None; }
        }

        [JsonIgnore]
        public SCNVector3 StuckPosition { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        [JsonIgnore]
        [Inspector(Units = "°", Min = 0, Max = 360)]
        public SCNVector3 StuckAngles { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetStuckTo(out FixedJoint stuckToJoint, out Element stuckToElm) { stuckToJoint = default(FixedJoint); stuckToElm = default(Element); }

        public class PasteboardData
        {
            private readonly Element[] elements;

            public Element[] Elements { [MethodImpl(MethodImplOptions.NoInlining)] get; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public PasteboardData(Element[] elements) { }
        }

        /// <summary>
        /// Custom pasteboard type used to tell copied element data apart from other clipboard
        /// content.
        /// </summary>
        public const string BsonPasteboardType = "com.lorradexsystems.icircuit3d.bson";

        /// <summary>
        /// Lazy, so the outline material is only created the first time a selection outline is
        /// needed.
        /// </summary>
        static readonly Lazy<SCNMaterial> outlineMaterial;

        #region Mutation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Mutate(System.Random random) { }

        #endregion

        #region Geometry, Schematic, and Material

        public const string SelectionNodeName = "Selection";

        bool needsMaterial;
        double lastMaterialTime;
        /// <summary>
        /// Material refreshes are limited to about 30 per second; a period of 1/30 s is roughly
        /// 0.033 s.
        /// </summary>
        const double materialUpdatePeriod = 1.0 / 30.0;
        double lastSafetyTime;
        /// <summary>
        /// Safety refreshes run at most twice per second (every 0.5 s).
        /// </summary>
        const double safetyUpdatePeriod = 1.0 / 2;

        #endregion

        #region Physics

        bool physicsEnabled;

        SCNPhysicsBody cachedPhysicsBody;

        double cachedMass;

        double cachedFriction;

        SCNPhysicsShape cachedShape;

        [Inspector(Units = "g")]
        [JsonIgnore]
        public double Mass { get { return cachedMass; } [MethodImpl(MethodImplOptions.NoInlining)] private set { } }

        [JsonIgnore]
        [InspectorIgnore]
        public SCNVector3 CenterOfMass { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [JsonIgnore]
        [InspectorIgnore]
        public double Friction { get { return cachedFriction; } [MethodImpl(MethodImplOptions.NoInlining)] private set { } }

        [JsonIgnore]
        [InspectorIgnore]
        public SCNPhysicsShape PhysicsShape { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        [JsonIgnore]
        [InspectorIgnore]
        public SCNPhysicsBody CachedPhysicsBody { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        [JsonIgnore]
        [InspectorIgnore]
        public bool PhysicsEnabled { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

        #endregion

        #endregion

        #region Ctor

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Element() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Element() { }

        #endregion

        #region Editing

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Copy() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Duplicate() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Cut() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Delete() { }

        #endregion

        #region Reset

        /// <summary>
        /// Flags can be combined, for example Animated | ResetPhysics = 5.
        /// </summary>
        [Flags]
        public enum ResetOptions
        {
            Animated = 1 << 0,
            ResetElectronics = 1 << 1,
            ResetPhysics = 1 << 2,
        }

        /// <summary>
        /// Overload with no options; the options used are decided in the body of
        /// Reset(ResetOptions).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Reset(ResetOptions options) { }

        #endregion

        #region View Mode

        // Probably called within a SetViewMode
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void PrepareToSetViewMode(ViewMode newMode) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetViewMode(ViewMode newMode) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HideViewMode(ViewMode mode) { }

        // This is typically a very general method of hiding the parts of the geometry that do not correspond to the view mode, relative to this particular element
        // For example, we do not hide just the schematicNode (which is translated into the geometryNode when viewMode is inCircuit), because the schematicNode
        // only contains marker-like elements that might be overridden by the user in the case that they want to use the schematic diagram in the scene
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void ShowViewMode(ViewMode mode) { }

        #endregion

        #region Edit Mode

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnEditModeChanged(EditMode oldMode) { }

        #endregion

        #region Stuck 

        // Unstick "an element" from the the element this method is called on.
        // For instance, if you unstick A from B, each port on B that is connected to A is unstuck and updated
        // A is also isolated from B in the circuit simulator
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Unstick(Element otherElement, Joint joint) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleSnapPlaneChanged() { }

        #endregion

        #region JSON-Saved

        [JsonIgnore]
        [InspectorIgnore]
        public bool HasHardPort { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        #endregion

        #region Ports

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RemovePort(int portIndex) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ClearPorts() { }

        #endregion

        #region Update Logic

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Update(ref UpdateInfo info) { }

        #endregion

        #region Updates After Circuit Recompile

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void UpdateAfterPhysics(ref Element.UpdateInfo info) { }

        // Event handler for each Element
        // Whenever the topology of the circuit changes, this method is called on all elements in the circuit
        // An element that has electronic components certainly needs to re-construct itself in the simulator
        [MethodImpl(MethodImplOptions.NoInlining)]
        [InspectorIgnore]
        public virtual void UpdateAfterTopologyChanged() { }

        #endregion

        #region Updates

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateAttachedJoints() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateChildAttachedJoints(List<Joint> js) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateParentAttachedJoints(List<Joint> js) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateNode(Action action) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [InspectorIgnore]
        public virtual void DisposeBuffersAndTextures() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateGeometry() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateMaterial() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateSchematic() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSelectionNode() { }

        #endregion

        #region Invalidation

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateGeometry() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateMaterial() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateSchematic() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ValidateGeometry() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ValidateMaterial() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ValidateSchematic() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateGeometryAndMaterial() { }

        #endregion

        #region Physics Bodies

        [MethodImpl(MethodImplOptions.NoInlining)]
        [InspectorIgnore]
        public virtual void InvalidatePhysicsBody() { }

        /// <summary>
        /// Mass is given in grams, matching the "g" units shown in the inspector for Mass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNGeometry g, double massInGrams, SCNPhysicsShapeType shapeType, double friction = DefaultFriction) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNGeometry g, SCNMatrix4 transform, double massInGrams, double friction = DefaultFriction) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNGeometry g, double massInGrams, double friction = DefaultFriction) { }

        // Sets the physicsBody of the element according to the geometry mass and center of mass.
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void AutoSetPhysicsBody(double massInGrams, double friction = DefaultFriction, bool keepAsCompound = true, bool box = false) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNPhysicsShape shape, double massInGrams, SCNVector3 centerOfMass, double friction) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetPhysicsBody(SCNPhysicsShape shape, double massInGrams, double friction = DefaultFriction) { }

        #endregion

        #region Touch

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void TouchMoved(TouchEvent touch) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void TouchCancelled(TouchEvent touch) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void TouchEnded(TouchEvent touch) { }

        #endregion

        #region HitBoxes

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ClearHitBoxes() { }

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public virtual bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void UpdateHitBoxes(ref UpdateInfo info) { }

        #endregion

        #region Implicit Selection

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void GetImplicitDragElements(HashSet<Element> elements) { }

        #endregion

        #region Flip Editing

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FlipHorizontally(EditContext context) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FlipVertically(EditContext context) { }

        /// <summary>
        /// worldAxis is expressed in world space, not in the element's local space.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flip(EditContext context, SCNVector3 worldAxis) { }

        /// <summary>
        /// The lambda receives the current local transform and returns the new one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void TransformLocally(Func<SCNMatrix4, SCNMatrix4> localTransform) { }

        /// <summary>
        /// Like TransformLocally, but the lambda works on the world transform.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void TransformWorld(Func<SCNMatrix4, SCNMatrix4> worldTransform) { }

        #endregion

        #region Deletion Editing

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Detach() { }

        #endregion

        #region Utility

        public const string LabelFontName = "HelveticaNeue-CondensedBlack";
        public const string ThinLabelFontName = "HelveticaNeue";
        public const string BrandFontName = "HelveticaNeue-Italic";

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void DrawBrand(double centerX, double centerY, double fh) { }

        /// <summary>
        /// Cache of loaded resource files keyed by name; it is a concurrent dictionary so it can be
        /// read from more than one thread.
        /// </summary>
        static readonly ConcurrentDictionary<string, FileData> resourceFileDatas;

        #endregion
    }
}
