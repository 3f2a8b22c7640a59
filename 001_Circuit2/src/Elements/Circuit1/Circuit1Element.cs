using System;
using Circuit2.Circuit;
using Circuit.Elements;
using Circuit2.Simulation;
using System.Runtime.CompilerServices;
using Circuit2.Utilities;
using NGraphics;

namespace Circuit2.Elements.Circuit1
{
    /// <summary>
    /// Shows a classic two-dimensional circuit element as a flat textured box and hands all
    /// simulation calls to Elm1.
    /// </summary>
    public abstract class Circuit1Element : CircuitElement, IHasEditInfos
    {
        private string dump;
        protected static readonly double physicalPointToPositionScale;
        protected static readonly double symbolicPointToPositionScale;
        protected double pointToPositionScale;
        private readonly Material bodyMaterial;
        protected readonly float thickness;
        private readonly int padding;
        private DrawableMTLTexture symbolTexture;
        private readonly SceneKit.SCNMaterial materialTop;
        private readonly SceneKit.SCNMaterial materialBottom;
        private double lastDrawTime;
        private bool needsDraw;
        private EditInfo[] lastEditInfos;

        [InspectorIgnore]
        public string Dump
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                dump = value;
                // Setting Dump reapplies the colours and rebuilds the circuit graph straight away,
                // so each assignment costs a full reassembly.
                HandleDumpChanged();
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected Circuit1Element(double scale, Material bodyMaterial, int padding)
            : base(new global::Circuit.CircuitElm())
        {
            // Every element's scale is symbolicPointToPositionScale times the given scale;
            // UpdateSymbol sets its temporary copy's scale to 1 so the edit values are read at one
            // fixed scale.
            pointToPositionScale = symbolicPointToPositionScale * scale;

            SetupCircuit(CirSim);

            this.padding = padding;
            this.bodyMaterial = bodyMaterial;
            thickness = 0.02f;

            materialTop = new SceneKit.SCNMaterial
            {
                DoubleSided = true,
                Diffuse = { Contents = CircuitElement.RenderMaterialTextureImage(bodyMaterial, (float)pointToPositionScale) },
            };
            materialTop.Normal.Contents = ImageAssets.labelNormals;
            materialBottom = new SceneKit.SCNMaterial
            {
                DoubleSided = true,
                Diffuse = { Contents = CircuitElement.RenderMaterialTextureImage(bodyMaterial, (float)pointToPositionScale, flip: true) },
            };
            materialBottom.Normal.Contents = ImageAssets.labelNormals;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Circuit1Element(global::Circuit.CircuitElm elm, double scale, Material bodyMaterial, int padding)
            : this(scale, bodyMaterial, padding)
        {
            // Gives elm a protected copy of itself, built only after the chained constructor has
            // finished setting up this element.
            elm.Protected1Elm = new global::Circuit.CircuitElm(elm);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDumpChanged()
        {
            SetupCircuit(CirSim);
            UpdateAfterChange();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetupCircuit(global::Circuit.CirSim cir1)
        {            
            cir1.VoltageColor = global::Circuit.OColor.ORange;
            cir1.SelectColor = new global::Circuit.OColor(System.Drawing.Color.FromArgb(255, 255, 0));
            cir1.CurrentColor = new global::Circuit.OColor(System.Drawing.Color.FromArgb(255, 0, 188));
            cir1.PositiveColor = new global::Circuit.OColor(System.Drawing.Color.FromArgb(0, 255, 0));
            cir1.NegativeColor = new global::Circuit.OColor(System.Drawing.Color.FromArgb(255, 0, 0));
            cir1.NeutralColor = new global::Circuit.OColor(System.Drawing.Color.FromArgb(149, 149, 149));
        }

        public override bool AllowSelfConnections => false;
        /// <summary>
        /// The value is always made positive, so the current's direction is lost here.
        /// </summary>
        public override double Current => Math.Abs(Elm1.CCurrent);
        public override bool IsVoltage => Elm1.IsVoltage();
        public override double PowerOutput => Elm1.CPower;
        public override ulong MinSimBandwidth => ElementUtils.ActivityMinSimBandwidth(Elm1.GetSimActivity(0));
        public override int InternalNodeCount => Elm1.GetInternalNodeCount();
        public override bool IsNonLinear => Elm1.NonLinear();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetNetVoltage(Simulation.Simulation simulation, int[] nets, int[] volts, int netIndex, double voltage)
        {
            Elm1.SetVoltage(netIndex, new global::Circuit.ExtVoltage(voltage));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CalculateCurrent(Simulation.Simulation simulation, int[] nets, int[] volts)
        {
            Elm1.CalculateCurrent(nets, volts);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetCurrent(int x, double c)
        {
            Elm1.SetCurrent(x, c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Reset(ResetOptions options)
        {
            Elm1.Reset();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Stamp(Simulation.Simulation simulation, int[] nets, int[] volts)
        {
            Elm1.Stamp(nets, volts);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void StartIteration(Simulation.Simulation simulation)
        {
            Elm1.StartIteration();
        }

        public override int VoltageSourceCount => Elm1.VoltageSourceCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DoStep(Simulation.Simulation simulation, int[] nets, int[] volts)
        {
            Elm1.DoStep(nets, volts);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEditValue(string name, object value)
        {
            // The lock on CirSim keeps the field write from landing in the middle of other code
            // that locks CirSim; the graph rebuild happens outside the lock.
            lock (CirSim)
            {
                var t = GetType();
                // Walks up from the runtime type so private fields declared in base classes can
                // also be found; if no field has that name, nothing is set but the graph is still
                // rebuilt.
                while (t != null)
                {
                    var field = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);                    
                    if (field != null)
                    {
                        field.SetValue(this, value);
                        break;
                    }
                    t = t.BaseType;
                }
            }
            UpdateAfterChange();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateAfterChange()
        {
            SetupCircuit(CirSim);
            Simulation.SimulationManager.AssembleCircuitGraph();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void SetPostPort(int postIndex, global::Circuit.CircuitPoint postPoint, System.Drawing.Point center)
        {
            var x = postPoint.x + center.X;
            var y = postPoint.y + center.Y;
            // Moves symbolic coordinates so symbolicPointToPositionScale becomes the origin, then
            // scales them to world units; the y value is subtracted, which flips its direction
            // into world z.
            Ports[postIndex].Update((x - symbolicPointToPositionScale) / symbolicPointToPositionScale * pointToPositionScale, 0, (symbolicPointToPositionScale - y) / symbolicPointToPositionScale * pointToPositionScale);
            Ports[postIndex].PostPoint = postPoint;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update(ref UpdateInfo info)
        {
            var location = info.Panel.TransformCanvasToModel(new[] {
                new Vector2(info.CanvasPosition3D.X, info.CanvasPosition3D.Z) })[0];
            var topLeft = info.TopLeft;
            var bottomRight = info.BottomRight;

            var center = new System.Drawing.Point((int)location.X - padding, (int)location.Y - padding);
            var origin = new System.Drawing.Point((int)topLeft.X - padding, (int)topLeft.Y - padding);
            // With no bottom-right corner, the origin is used for both ends of the element.
            Elm1.SetPoints(origin, bottomRight == default(Vector3) ? origin : new System.Drawing.Point((int)bottomRight.X - padding, (int)bottomRight.Y - padding), CirSim, AssemblyElm1, (e, pi, p) =>
            {
                // Replaces each post with the canvas's own post when one exists, then places this
                // element's port at the post.
                var equivalentPost = CirSim.canvas.GetCirPostForElement(e, pi);
                if (equivalentPost != null)
                    e.SetPost(pi, equivalentPost); // use our own instance instead of the temp one
                ((Circuit1Element)e.Protected1Elm).SetPostPort(pi, p, center);
            });
            // Stops here when the element is being removed, so base.Update never runs on it.
            if (CirSim.needsRemove) return;

            info.UpdateProtected1Elm(Elm1);
            base.Update(ref info);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateGeometry()
        {
            Elm1.ElementLocalSetup(AssemblyElm1, CirSim);
            var w = Elm1.GetElementWidthForPhysics();
            var h = Elm1.GetElementHeightForPhysics();
            SetElementPhysics(w, h);
            // manual lift on a surface because it can tilt causing z-fighting
            const float lift = .00001f;
            // Unit vector at right angles to the element, scaled by .005 world units and used to
            // lift the box slightly off the surface.
            var element = Elm1.newp1.Sub(Elm1.newp0).GetPerpendicular2().Normalized()
                          * .005f * (float)pointToPositionScale / symbolicPointToPositionScale;
            ((SceneKit.SCNBox)GeometryNode.Geometry).WidthSegmentCount = 1 + (int)Math.Ceiling(w / .02);
            ((SceneKit.SCNBox)GeometryNode.Geometry).HeightSegmentCount = 1 + (int)Math.Ceiling(h / .02);
            // Box material slots are 0 top, 1 invisible, 2 and 3 sides, 5 bottom; slot 4 keeps the
            // material it had.
            GeometryNode.Geometry.FirstMaterial = materialTop;
            GeometryNode.Geometry.Materials[1] = CircuitElement.SharedInvisibleMaterial;
            GeometryNode.Geometry.Materials[2] = CircuitElement.SharedSideMaterial;
            GeometryNode.Geometry.Materials[3] = CircuitElement.SharedSideMaterial;
            GeometryNode.Geometry.Materials[5] = materialBottom;
            GeometryNode.Position = new SceneKit.SCNVector3(
                (float)(Elm1.newp0.x + Elm1.newp1.x) / 2 + lift * element.z,
                -(float)pointToPositionScale,
                (float)(Elm1.newp0.y + Elm1.newp1.y) / 2 + lift * -element.x);
            GeometryNode.EulerAngles = new SceneKit.SCNVector3(0,
                (float)Math.Atan2(-Elm1.Direction.Normalized().y, Elm1.Direction.Normalized().x), 0);
            OverlayGeometryNode.Geometry = null;
            // work around an ios 9 bug where the shape is in the wrong place if the origin is not 0,0,0
            GeometryNode.Geometry.BoundingBox = new SceneKit.SCNVector3().Only();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void SetElementPhysics(double w, double h)
        {
            GeometryNode.PhysicsBody = SceneKit.SCNPhysicsBody.CreateKinematicBody(
                ((SceneKit.SCNBox)GeometryNode.Geometry).ToBoxShape(new SceneKit.SCNVector3((float) ((Elm1.newp0.x + Elm1.newp1.x)/2),
                    -(float) pointToPositionScale, (float) ((Elm1.newp0.y + Elm1.newp1.y)/2)), .02f, false, false));
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateSymbol(ref UpdateInfo info)
        {
            // Redraw is not required if nothing has changed since last time, UNLESS redraw is required because
            //  - scale changed (scale is sort of treated as an invariant)
            //  - input data changed (i.e. self.needsDraw = true)
            //
            // IMPORTANT: Every property added here and considered by UpdateSymbol() must be saved into EditInfo
            //            to support undo/redo. Otherwise behavior will be incorrect.

            EditInfo[] infos;
            {
                // Create an EditContext with a temporary Element
                var context = new EditContext();
                // A fresh element from Factory, set to scale 1, provides the current set of edit
                // values without touching this element.
                var elm = (Circuit1Element)Factory();
                elm.pointToPositionScale = 1;
                context.ele = elm;
                infos = context.AllEditInfos;
            }

            // lastDrawTime is below zero on the first draw and after a failed draw, which sets it
            // to double.MinValue, so both cases force a redraw.
            var needsRerender = lastDrawTime < 0;
            if (needsDraw)
            {

                needsRerender = true;
                needsDraw = false;
            }
            else
            {
                // With no earlier snapshot there is nothing to compare against, so the symbol is
                // redrawn.
                if (lastEditInfos != null)
                {
                    for (var n = 0; n < infos.Length; ++n)
                    {
                        var info_n = infos[n];
                        var ename = info_n.Name ?? string.Empty;
                        var result = infos[n];
                        result.UpdateValue(
                            newValue => { if (!Object.Equals(newValue, lastEditInfos[n])) needsRerender = true; },
                            oldValue => { if (ename == "Package" && !Object.Equals(oldValue, lastEditInfos[n])) needsRerender = true; },
                            firstTime: true);
                    }
                }
                else
					needsRerender = true;
            }

            // The snapshot is stored before the early return, so the next call compares against
            // the newest values even when nothing was drawn.
            lastEditInfos = infos;
            if (!needsRerender) return;

            const float divFactor = 1.01f;
            var t = symbolTexture;
            var topLeft = info.TopLeft;
            // Texture size in pixels is the element size plus padding on both sides, scaled, then
            // divided by 1.01 so the drawing fits in the texture.
            var width = (2 * Width + padding * 2) * (float) pointToPositionScale / symbolicPointToPositionScale / divFactor;
            var height = (2 * Height + padding * 2) * (float) pointToPositionScale / symbolicPointToPositionScale / divFactor;
            // Over 4096 pixels on either side no texture is made; lastDrawTime then becomes
            // double.MinValue, which makes the next call try again.
            if (width > 4096 || height > 4096)
            {                
                // too big
                 symbolTexture = null;
            }
            else
            {
                symbolTexture = DrawableMTLTexture.getTexture((int)width, (int)height, delegate(CoreGraphics.CGContext c)
                {
                    // Flips the y axis so CoreGraphics, which counts y upward, matches the drawing
                    // code's downward y; 1/divFactor undoes the enlargement made in the size.
                    c.TranslateCTM(0, (nfloat)height);
                    c.ScaleCTM(1 / divFactor, -1 / divFactor);
                    // These check items are shared simulator state, so they are set from this
                    // element just before it draws.
                    CirSim.dotsCheckItem.State = Elm1.IsShowCurrentEnabled(); // set showing dots to show current
                    CirSim.voltsCheckItem.State = Elm1.IsShowVoltageEnabled(); // set showing voltage
                    lock (GRAphicsLock)
                    {
                        var drawGraphics = new global::Circuit.RenderGraphics2 { context = c };
                        Elm1.Draw(drawGraphics,
                            new System.Drawing.Point(padding - (int)(topLeft.X / pointToPositionScale * symbolicPointToPositionScale),
                            padding - (int)(topLeft.Y / pointToPositionScale * symbolicPointToPositionScale)), false);
                    }
                });
            }
            t = symbolTexture;
            if (t != null)
            {
                t.LastDrawTime = lastDrawTime;
                // The old content colour's CGColor is disposed before it is replaced by the new
                // average colour.
                if (materialTop.Diffuse.ContentColor.CGColor != null)
                    materialTop.Diffuse.ContentColor.CGColor.Dispose();
                materialTop.Diffuse.Contents = t.LowResDiffuse;
                materialTop.Diffuse.ContentColor = t.AverageColor;
                if (materialBottom.Diffuse.ContentColor.CGColor != null)
                    materialBottom.Diffuse.ContentColor.CGColor.Dispose();
                materialBottom.Diffuse.Contents = t.LowResDiffuse;
                materialBottom.Diffuse.ContentColor = t.AverageColor;
                lastDrawTime = t.DrawTime;
            }
            else
            {
                lastDrawTime = double.MinValue;
            }
        }
    }
}
