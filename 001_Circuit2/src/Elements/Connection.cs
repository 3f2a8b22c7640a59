/*
 * Connection is an abstract circuit element that links two ports, each named by a PortRef. It
 * draws itself as a wire curve through 32 child nodes and stamps a conductance between its two
 * nets into the circuit simulation. Setting Start or End moves the ElementRemovedFromGroup
 * subscription to the new PortRef and marks the simulator for re-analysis; if either referenced
 * element leaves its group, the connection deletes itself. Joining or leaving a Group adds or
 * removes the connection on both ports. Each Update caches the active ports for Stamp, moves the
 * midpoint node, rebuilds the wire geometry and, when needed, refreshes the material.
 */
using System;
using System.Xml.Linq;
using UIKit;
using CoreAnimation;
using WebKit;
using OpenTK;
using NGraphics;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;
using Foundation;
using CoreGraphics;
using System.Runtime.CompilerServices;

namespace Circuit2.Elements
{
	public abstract partial class Connection : CircuitElement, IHasColor
	{
		/// <summary>
		/// Base value for Radius, which subclasses may override.
		/// </summary>
		public static readonly float DefaultRadius = 0.035f;

		/// <summary>
		/// Must stay above 16, because node 16 serves as PositionNode and as the wire's midpoint.
		/// </summary>
		const int numNodes = 32;

		/// <summary>
		/// Supplies PostCount, Conductance, wire materials and WireColor for this connection;
		/// joints also keep Origin and Axis on it.
		/// </summary>
		protected readonly ConnectionType connectionType;

		UIColor color;

		/// <summary>
		/// Only Start and End assign these, and only with a non-null value. Update, Stamp and
		/// UpdateWireGeometry dereference them without a null check, so both must be set before
		/// those run.
		/// </summary>
		PortRef start, end;

		SCNNode startNode, endNode;
		/// <summary>
		/// Control nodes fed to BuildBezierCurve on every geometry rebuild. Only node 16 is moved
		/// here; nodes 15 and 16 also give the dot length.
		/// </summary>
		readonly SCNNode[] nodes;

		/// <summary>
		/// Both are rebuilt together in UpdateWireMaterial from connectionType and color.
		/// </summary>
		SCNMaterial dotMaterial, noDotMaterial;
		bool matBareWire;

		// Cached GetActivePort() for simulation.
		// Pay attention to account for glues.
		Port connectedStartPort, connectedEndPort;

		// For dots.
		double lastScale, lastOffset;
		/// <summary>
		/// Negative infinity means no dot frame is in progress; AnimateDots resets it to this
		/// whenever dots are not shown.
		/// </summary>
		double lastTime = double.NegativeInfinity;
		/// <summary>
		/// Voltage across the connection times its conductance, computed in AnimateDots.
		/// </summary>
		double displayCurrent;
		/// <summary>
		/// Distance between nodes 15 and 16, set in UpdateWireGeometry while dots show; AnimateDots
		/// divides by it.
		/// </summary>
		float totalLength;

		bool needsControlTransforms;

		// Cached per-rendering step
		SCNMaterial showingMaterial;

		[InspectorIgnore]
		[JsonIgnore]
		public virtual float Radius => DefaultRadius;

		/// <summary>
		/// Set through IsHighlighted. It scales the midpoint node to 1.4 and raises the emission in
		/// TryShowAppropriateMaterial.
		/// </summary>
		bool _highlightConnection;
		/// <summary>
		/// The setter records undo before it assigns, so undo brings back the old color; it then
		/// rebuilds both materials from the new one.
		/// </summary>
		public UIColor Color {
			get => color;
			set {
				AddUndo ();

				color = value;
				UpdateWireMaterial ();
			}
		}

		[InspectorIgnore]
		public PortRef Start {
			get => start;
			set {
				// On the first assignment start is still null, so there is nothing to unsubscribe.
				if (start != null)
					start.ElementRemovedFromGroup -= HandlePortRefElementRemovedFromGroup;
				start = value;
				// The handler is moved from the previous PortRef to the new one, so only one
				// subscription stays live.
				start.ElementRemovedFromGroup += HandlePortRefElementRemovedFromGroup;
				// New endpoints change the circuit's topology; without a Circuit this does
				// nothing.
				InvalidateSimulations ();
			}
		}

		/// <summary>
		/// Works like Start: a null value throws when the handler is subscribed.
		/// </summary>
		[InspectorIgnore]
		public PortRef End {
			get => end;
			set {
				if (end != null)
					end.ElementRemovedFromGroup -= HandlePortRefElementRemovedFromGroup;
				end = value;
				end.ElementRemovedFromGroup += HandlePortRefElementRemovedFromGroup;
				InvalidateSimulations ();
			}
		}

		/// <summary>
		/// Shows the element's type name and the port index, separated by a space, as a read-only
		/// inspector entry placed after the other entries.
		/// </summary>
		[JsonIgnore]
		[Inspector(Order=1000)]
		public string StartPort => $"{start.Element.GetType().Name} {start.Index}";

		[JsonIgnore]
		[Inspector(Order=1001)]
		public string EndPort => $"{end.Element.GetType().Name} {end.Index}";

		public override bool IsDraggable => false;

		/// <summary>
		/// This is element.Ports[Index] read directly, not GetActivePort, which Stamp and Update
		/// use.
		/// </summary>
		[JsonIgnore]
		[InspectorIgnore]
		public Port ActiveStartPort => start.Port;

		[JsonIgnore]
		[InspectorIgnore]
		public Port ActiveEndPort => end.Port;

		[JsonIgnore]
		[InspectorIgnore]
		public Element ActiveStartElement => start.Element;

		[JsonIgnore]
		[InspectorIgnore]
		public Element ActiveEndElement => end.Element;

		[JsonIgnore]
		[InspectorIgnore]
		public SCNNode StartNode {
			set { startNode = value; }
		}

		[JsonIgnore]
		[InspectorIgnore]
		public SCNNode EndNode {
			set { endNode = value; }
		}

		void InvalidateSimulations ()
		{
			// Invalidate existing simulations:
			Circuit?.Simulator.SetNeedsAnalysis ();
		}


		/// <summary>
		/// Because this is the midpoint node, the connection's position follows UpdateWireGeometry.
		/// </summary>
		public override SCNNode PositionNode => nodes [16];

		bool ShouldShowDots => false && connectionType != ConnectionType.Handle && connectionType != ConnectionType.Wireless &&
			       Math.Abs (lastTime - Circuit.Simulator.LastSimulation.RunTime) < .0001;

		[JsonIgnore]
		[InspectorIgnore]
		public bool IsHighlighted {
			// Write-only; the material is refreshed at once so the highlight shows without waiting
			// for Update.
			set {
				_highlightConnection = value;
				TryShowAppropriateMaterial ();
			}
		}

		/// <summary>
		/// Joint and FixedJoint return false. Then the wire takes its own color and its emission
		/// rises from 0.1 to 0.5.
		/// </summary>
		protected virtual bool IsVisible => true;

		protected Connection (ConnectionType connectionType)
		{
			this.connectionType = connectionType;

			// The nodes must exist before the curve is built, because BuildBezierCurve reads them
			// and PositionNode is nodes[16].
			nodes = new SCNNode [numNodes];
			for (int i = 0; i < numNodes; ++i) {
				SCNNode node = new SCNNode ();
				nodes [i] = node;
				Add (node);
			}

			PartNode.Geometry = WireGeometry.GeometryWithCurve (new SCNHermiteCurve (
				new [] { BuildBezierCurve (SCNCurveType.Bezier, ConvertToMatrix (PositionNode.Matrix), nodes) }));

			// Start and end are still null here, so only the materials are built;
			// TryShowAppropriateMaterial returns early.
			UpdateWireMaterial ();
		}

		protected Connection (ConnectionType connectionType, Port startPort, Port endPort, Random random) : this (connectionType)
		{
			// Copies the element and index instead of keeping the Port, so the reference always
			// resolves through the element's current Ports list.
			Start = new PortRef { Element = startPort.Element, Index = startPort.Index };
			End = new PortRef { Element = endPort.Element, Index = endPort.Index };
		}

		protected Connection (ConnectionType connectionType, Port startPort, Port endPort) : this (connectionType, startPort, endPort, null)
		{
		}

		protected Connection (ConnectionType connectionType, Random random) : this (connectionType)
		{
		}

		protected override void OnPropertyChanged (string propertyName)
		{
			base.OnPropertyChanged (propertyName);
			switch (propertyName) {
			case nameof (Group):
				// A connection joins its ports while it is in a group.
				if (Group != null) {
					start?.Port?.AddConnection (this);
					end?.Port?.AddConnection (this);
				}
				else {
					start?.Port?.RemoveConnection (this);
					end?.Port?.RemoveConnection (this);
				}
				InvalidateSimulations ();
				break;
			case "WireColor":
				// Copies this connection's color onto connectionType before the materials are
				// rebuilt from it.
				connectionType.WireColor = color;
				UpdateWireMaterial ();
				break;
			default:
				break;
			}
		}

		protected override void BindReference (string propertyName, Entity reference, bool undoable)
		{
			base.BindReference (propertyName, reference, undoable);
			switch (propertyName) {
			case "Start":
			case "End":
				var pin = (PortRef)reference;
				// Removing before adding leaves exactly one subscription, even when the same
				// PortRef is bound twice.
				pin.ElementRemovedFromGroup -= HandlePortRefElementRemovedFromGroup;
				pin.ElementRemovedFromGroup += HandlePortRefElementRemovedFromGroup;
				break;
			}
		}

		protected override void UnbindReference (string propertyName, Entity reference, bool undoable)
		{
			base.UnbindReference (propertyName, reference, undoable);
			switch (propertyName) {
			case "Start":
			case "End":
				var pin = (PortRef)reference;
				pin.ElementRemovedFromGroup -= HandlePortRefElementRemovedFromGroup;
				break;
			}
		}

		/// <summary>
		/// Either endpoint's element leaving its group deletes the connection.
		/// </summary>
		void HandlePortRefElementRemovedFromGroup (object sender, EventArgs e)
		{
			Delete ();
		}

		/// <summary>
		/// A connection adds only a conductance, never a voltage source.
		/// </summary>
		public override int VoltageSourceCount => 0;

		public override void Stamp (Simulation simulation, int[] nets, int[] volts)
		{
			// Prefers the ports cached by the last Update and calls GetActivePort only when no
			// cached port exists.
			Port p0 = connectedStartPort ?? start.Element.GetActivePort (start);
			Port p1 = connectedEndPort ?? end.Element.GetActivePort (end);
			// The loop index is not used in the net lookup, so each pass stamps the same pair of
			// nets. With PostCount 2 and Conductance g, the pair receives 2g in total.
			for (int i = 0; i != connectionType.PostCount; ++i) {
				// A null nets array means each port's own Net is used; otherwise nets is indexed
				// by the port's Index.
				var n1 = nets == null ? p1.Net : nets [p1.Index];
				var n0 = nets == null ? p0.Net : nets [p0.Index];
				simulation.StampConductance (n0, n1, connectionType.Conductance);
			}
		}
		public override void StartIteration (Simulation simulation)
		{
		}

		protected override void HandleIsSelectedChanged (bool animated)
		{
			base.HandleIsSelectedChanged (animated);

			TryShowAppropriateMaterial ();
		}

		/// <summary>
		/// Computes the current from the latest port voltages, then advances the dot phase (scale)
		/// and the dot offset by the time since lastTime.
		/// </summary>
		void AnimateDots (ref UpdateInfo info)
		{
			Simulation simulation = Circuit.Simulator.LastSimulation;

			var connectedStartPort = start.Element.GetActivePort (start);
			var connectedEndPort = end.Element.GetActivePort (end);

			// Net 0 counts as 0 V whatever Voltage holds. For example, start at 5 V on net 3 and
			// end on net 0 give v = 5, so displayCurrent is 5 times the conductance.
			var v = (connectedStartPort.Net != 0 ? connectedStartPort.Voltage : 0) -
			        (connectedEndPort.Net != 0 ? connectedEndPort.Voltage : 0);
			displayCurrent = v * connectionType.Conductance;
			double dt = displayCurrent * 0.5 * info.Dt;
			// The sign is dropped, so dots always advance the same way along the curve.
			if (dt < 0) {
				dt = -dt;
			}
			// The method leaves before lastTime is updated, so the next frame that shows dots
			// starts from negative infinity.
			if (!ShouldShowDots) {
				lastTime = double.NegativeInfinity;
				return;
			}
			// (totalLength / DotSeparation): Total number of dots on this connection (could be fractional).
			// scale: change per half-second in [units] (marches dots down the line).
			double dtScale = dt * DotSeparation / totalLength;
			if (simulation.IsPlaying) {
				// The phase wraps into [0, 1). For example, 0.9 plus 0.3 gives 1.2, which wraps to
				// 0.2. C# % keeps the dividend's sign, so negative results are shifted up by 1.
				double scale = lastScale + (info.Time - lastTime) * dtScale * 2;
				scale %= 1;
				if (scale < 0) {
					scale += 1;
				}
				lastScale = scale;
				// offset used for actually drawing dots
				double offset = lastOffset + (info.Time - lastTime) * dtScale;
				offset %= DotSeparation;
				if (offset < 0) {
					offset += DotSeparation;
				}
				lastOffset = offset;

				PartNode.Geometry = DotGeometry.GeometryWithCurve (new SCNHermiteCurve (new [] { BuildBezierCurve (SCNCurveType.Bezier, ConvertToMatrix (PositionNode.Matrix), nodes) }), scale, offset, totalLength);

				lastTime = info.Time;
			} else {
				// While paused, the offset still advances, but neither the scale nor the geometry
				// changes.
				lastOffset = lastOffset + (info.Time - lastTime) * dtScale;
				lastOffset %= DotSeparation;
				if (lastOffset < 0) {
					lastOffset += DotSeparation;
				}
				lastTime = info.Time;
			}
		}

		// The control transforms are a set of local transforms that are applied (locally) to each node in a connection
		// path.
		void InvalidateControlTransforms ()
		{
			// The control transforms will modify/ override the position (and other transforms) so we need to update if
			// only the position has changed.
			needsControlTransforms = true;
		}

		public override void Update (ref UpdateInfo info)
		{
			// Cached before the early return so that Stamp can reuse them. GetActivePort runs
			// before the null check below, so both PortRefs need an element here.
			connectedStartPort = start.Element.GetActivePort (start);
			connectedEndPort = end.Element.GetActivePort (end);
			if (start.Port == null || end.Port == null) {
				return;
			}
			
			// Wireless connections refresh their material on every frame; others only on a
			// relevant change.
			if (info.relevantPropertyChanged || ShouldShowDots || connectionType == ConnectionType.Wireless) {
				TryShowAppropriateMaterial ();

				if (ShouldShowDots) {
					AnimateDots (ref info);
				}
			}

			// Propagate wire updates.
			UpdateWireGeometry ();
		}
		
		public override void UpdateAfterPhysics(ref UpdateInfo info)
		{
		}

		/// <summary>
		/// The geometry is built first, since TryShowAppropriateMaterial may rebuild it.
		/// </summary>
		protected void UpdateWireGeometryAndMaterial ()
		{
			UpdateWireGeometry ();
			UpdateWireMaterial ();
		}

		/// <summary>
		/// s1 lies one unit out from the start element's position, along the start port's normal
		/// angle. Node 16 is placed halfway between s1 and the end element's position: s1 = (0,1,0)
		/// and e0 = (4,1,0) give (2,1,0).
		/// </summary>
		void UpdateWireGeometry ()
		{
			var s0 = start.Element.PositionNode.Position;
			var s1 = OneUnitOut (s0, start.Port.NormalTheta);
			var e0 = end.Element.PositionNode.Position;

			// a1 cartesian coordinates
			var xa = s1.X;
			var ya = s1.Y;
			var za = s1.Z;

			// (xb) "b" cartesian coordinates
			var xb = e0.X;
			var yb = e0.Y;
			var zb = e0.Z;
			
			var t = .5f;
			var xp = Common.Lerp (xa, xb, t);
			var yp = Common.Lerp (ya, yb, t);
			var zp = Common.Lerp (za, zb, t);
			
			var point3 = new SCNVector3((float)xp, (float)yp, (float)zp);
			
			var cp = nodes[16];
			cp.Position = point3;
			
			// A highlighted wire enlarges its midpoint node to 1.4 on each axis.
			var controlScale = _highlightConnection ? 1.4f : 1;
			cp.Scale = new SCNVector3 (controlScale, controlScale, controlScale);

			PartNode.Geometry = WireGeometry.GeometryWithCurve (new SCNHermiteCurve (new [] { BuildBezierCurve (SCNCurveType.Bezier, ConvertToMatrix (PositionNode.Matrix), nodes) }));
			// Update for dot geometry
			if (ShouldShowDots) {
				SCNVector3[] points = new [] { nodes [15].Position, nodes [16].Position };
				// The square root of DistanceSquared is taken here.
				totalLength = (float)Math.Sqrt (DistanceSquared (points [0], points [1]));
			}
		}

		/// <summary>
		/// This only sets the flag; the geometry itself is rebuilt in UpdateWireGeometry.
		/// </summary>
		protected override void UpdateGeometry ()
		{
			needsControlTransforms = true;
		}

		void UpdateWireMaterial ()
		{
			dotMaterial = connectionType.WireMaterial (color, true);
			noDotMaterial = connectionType.WireMaterial (color, false);
			// Records whether the start element is a bare wire at the time the materials were
			// built.
			matBareWire = IsBareWire;

			TryShowAppropriateMaterial ();
		}

		/// <summary>
		/// True only when the start element is a Wire whose ConnectionSet.Count is exactly 2.
		/// </summary>
		[JsonIgnore]
		[InspectorIgnore]
		public bool IsBareWire => (start?.Element is Wire && ((Wire)start.Element).ConnectionSet.Count == 2);

		protected override void UpdateMaterial ()
		{
		}

		protected override void HideViewMode (ViewMode mode)
		{
		}

		protected override void ShowViewMode (ViewMode mode)
		{
		}

		private void TryShowAppropriateMaterial ()
		{
			// Nothing is applied until both ports resolve, for example during construction.
			if (start?.Port == null || end?.Port == null) {
				return;
			}

			var p = PulsorNode.Material.Emission;

			// Gray emission level: 1.1 when highlighted, 0.5 when selected or invisible, and 0.1
			// otherwise, at full alpha.
			p.Contents = UIColor.FromCGColor (new CGColor (0.1f + (_highlightConnection ? 1 : (IsSelected || !IsVisible ? 0.4f : 0)), 1));
			p.ContentsTransform = new SCNMatrix4 (0.1f, 0, 0, 0, 0, 0.1f, 0, 0, 0.3f, 0.1f, 0.1f, 0, 0, 0, 0, 1);

			// Selected or invisible connections show their own color; others take dotMaterial's
			// diffuse contents.
			PartNode.Material.Diffuse.Contents = (IsSelected || !IsVisible) ? color : dotMaterial.Diffuse.Contents;
			PartNode.Material.Specular.Contents = UIColor.FromCGColor (connectionType.WireColor.CGColor);
			if (showingMaterial != null)
				showingMaterial.Program = dotMaterial.Program;
			// Hinge connections also update their control point on each refresh.
			if (connectionType == ConnectionType.Hinge) {
				UpdateControlPoint ();
			}
			if (ShouldShowDots) {
				UpdateWireGeometry ();
			}
		}
	}
}
