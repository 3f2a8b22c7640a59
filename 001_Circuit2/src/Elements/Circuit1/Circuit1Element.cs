/*
 * Wraps one element of the Circuit library, Elm1, as a circuit part. The simulation's stamping,
 * stepping and current calls pass straight to that element, and its drawn symbol becomes the
 * texture on a thin box in the scene. Setting Dump replaces the element by reading a dump line
 * into CirSim and taking the first element it yields. Update places each port at one of the
 * element's posts before the base update runs. UpdateGeometry sizes and turns the box from the
 * element's two points and bounding box, and UpdateSymbol redraws the texture only when the edit
 * values change, a draw is pending, or the last texture could not be made.
 */
using System;
using System.Linq;
using Circuit.Elements;
using CircuitTouchLib;
using System.Runtime.CompilerServices;
using Circuit2.Utilities;
using NGraphics;

namespace Circuit2.Elements.Circuit1
{
    public abstract partial class Circuit1Element : CircuitElement, IHasEditInfos
    {
        /// <summary>
        /// The dump line last set, returned only while there is no live element to ask.
        /// </summary>
        private string dump;
        protected static readonly double physicalPointToPositionScale;
        protected static readonly double symbolicPointToPositionScale;
        /// <summary>
        /// World units per symbol unit, times the scale given to the constructor.
        /// </summary>
        protected double pointToPositionScale;
        private readonly Material bodyMaterial;
        protected readonly float thickness;
        private readonly int padding;
        /// <summary>
        /// The last texture drawn from the symbol, or null when the symbol was too large to draw.
        /// </summary>
        private Circuit2.Utilities.DrawableMTLTexture symbolTexture;
        private readonly SceneKit.SCNMaterial materialTop;
        private readonly SceneKit.SCNMaterial materialBottom;
        /// <summary>
        /// Draw time of the last texture; it is set to double.MinValue when drawing was skipped, so
        /// the next UpdateSymbol draws again.
        /// </summary>
        private double lastDrawTime;
        /// <summary>
        /// When true, the next UpdateSymbol redraws whatever the edit values say, then clears it.
        /// </summary>
        private bool needsDraw;
        /// <summary>
        /// Edit values seen by the last UpdateSymbol, compared index by index with the next ones.
        /// </summary>
        private EditInfo[] lastEditInfos;

        [InspectorIgnore]
        public string Dump
        {
            // The live element's own dump takes precedence; the stored string is returned only
            // when there is no element.
            get => Elm1?.dump() ?? dump;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                dump = value;
                // Setting the string reads the element again at once, even when the value is
                // unchanged.
                HandleDumpChanged();
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected Circuit1Element(double scale, Material bodyMaterial, int padding)
            : base()
        {
            // Chip passes physicalPointToPositionScale / symbolicPointToPositionScale, so for a
            // chip this product is the physical scale.
            pointToPositionScale = symbolicPointToPositionScale * scale;

            SetupCircuit(CirSim);

            this.padding = padding;
            this.bodyMaterial = bodyMaterial;
            thickness = 0.02f;

            // Top and bottom faces both render the body material's texture at this element's
            // scale, the bottom one with flip set; both are double-sided and use the label normal
            // map.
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
            // Takes elm into this element's own circuit, only after the chained constructor has
            // finished setting up this element.
            SetElement(elm);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDumpChanged()
        {
            // The element is read again from its dump line, unless it is the one shown.
            if (dump != null && dump != Elm1?.dump())
            {
                // Reads the dump into CirSim and takes its first element; if reading yields no
                // elements, First throws InvalidOperationException.
                CirSim.ReadDump(dump, false, false);
                SetElement(CirSim.Elements.First());
            }
            // The theme and circuit graph are refreshed even when the dump was null or matched the
            // element already shown.
            SetupCircuit(CirSim);
            UpdateAfterChange();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetupCircuit(global::Circuit.CirSim cir1)
        {            
            // The symbols draw in the dark theme's colours: voltages green, red and grey on black.
            cir1.ThemeName = "Black";
        }

        public override bool AllowSelfConnections => false;
        /// <summary>
        /// Current is reported without its sign, so the direction through the element is not kept
        /// here.
        /// </summary>
        public override double Current => Math.Abs(Elm1.getCurrent());
        public override bool IsVoltage => Elm1 is VoltageElm;
        public override double PowerOutput => Elm1.getPower();
        public override ulong MinSimBandwidth => (ulong)Elm1.MinSimBandwidth;
        public override int InternalNodeCount => Elm1.GetInternalNodeCount();
        public override bool IsNonLinear => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetNetVoltage(Simulation simulation, int[] nets, int[] volts, int netIndex, double voltage)
        {
            // netIndex is passed on as the element's node index; the simulation arrays are not
            // used.
            Elm1.setNodeVoltage(netIndex, voltage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CalculateCurrent(Simulation simulation, int[] nets, int[] volts)
        {
            Elm1.calculateCurrent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetCurrent(int x, double c)
        {
            Elm1.setCurrent(x, c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Reset(ResetOptions options)
        {
            Elm1.reset();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Stamp(Simulation simulation, int[] nets, int[] volts)
        {
            // The element stamps into this simulation, on the nets and sources it was given.
            Elm1.Simulation = simulation;
            // Node i of the element is tied to net nets[i], and source j to volts[j]; both must be
            // set before stamp() so it writes into the right rows.
            for (var i = 0; i < nets.Length; i++)
            {
                Elm1.SetNode(i, nets[i]);
            }
            for (var j = 0; j < volts.Length; j++)
            {
                Elm1.setVoltageSource(j, volts[j]);
            }
            Elm1.stamp();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void StartIteration(Simulation simulation)
        {
            Elm1.startIteration();
        }

        public override int VoltageSourceCount => Elm1.TotalExtVoltageSources;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DoStep(Simulation simulation, int[] nets, int[] volts)
        {
            Elm1.doStep();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEditValue(string name, object value)
        {
            // Locked on CirSim so the field is not changed while other code holding the same lock
            // is using the circuit.
            lock (CirSim)
            {
                var t = GetType();
                // GetField does not return private fields declared on base types, so the loop
                // walks up each base type until one declares the name. The first match is set and
                // the search stops; if no type has the field, nothing is set, but the update still
                // runs.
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
            // The whole circuit graph is assembled again, not only this element.
            Simulation.SimulationManager.AssembleCircuitGraph();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void SetPostPort(int postIndex, global::Circuit.CircuitPoint postPoint, System.Drawing.Point center)
        {
            // center holds minus the padding, so these lines move the post into the padded symbol
            // frame.
            var x = postPoint.X + center.X;
            var y = postPoint.Y + center.Y;
            // Symbol units become world units, with one symbol unit taken off each axis and Y
            // flipped into Z. With no padding, a post at (3s, s), where s is
            // symbolicPointToPositionScale, lands at X = 2 × pointToPositionScale, Z = 0.
            Ports[postIndex].Position = new SceneKit.SCNVector3((x - symbolicPointToPositionScale) / symbolicPointToPositionScale * pointToPositionScale, 0, (symbolicPointToPositionScale - y) / symbolicPointToPositionScale * pointToPositionScale);
            Ports[postIndex].PostPoint = postPoint;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update(ref UpdateInfo info)
        {
            // The element's points are worked out again, and each port is placed at its post, the
            // posts taken from the element's own top-left corner less the padding.
            var center = new System.Drawing.Point(-padding, -padding);
            Elm1.SetPoints();
            // Only posts that have a matching port are placed; extra posts or extra ports are left
            // as they are.
            for (var pi = 0; pi < Elm1.NPostCount && pi < Ports.Count; pi++)
            {
                SetPostPort(pi, Elm1.Post(pi), center);
            }
            // A deleted element stops here, after its ports have moved, and skips the base update.
            if (Elm1.IsDeleted) return;

            base.Update(ref info);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateGeometry()
        {
            // Refreshes the points so the bounding box and the two points used below are current.
            Elm1.SetPoints();
            // The element's box, from symbol units into world units.
            var w = Elm1.boundingBox.Width * pointToPositionScale / symbolicPointToPositionScale;
            var h = Elm1.boundingBox.Height * pointToPositionScale / symbolicPointToPositionScale;
            // A flat box, symbol width by thickness by symbol height, with no chamfer.
            GeometryNode.Geometry = SceneKit.SCNBox.Create((nfloat)w, thickness, (nfloat)h, 0);
            // SCNBox takes one material per face, in the order front, right, back, left, top,
            // bottom; the entries below fill that array by index.
            GeometryNode.Geometry.Materials = new SceneKit.SCNMaterial[6];
            SetElementPhysics(w, h);
            // manual lift on a surface because it can tilt causing z-fighting
            const float lift = .00001f;
            // length is at least 1, so two points that coincide do not cause a division by zero.
            var d = Elm1.point2 - Elm1.point1;
            var length = Math.Max(1, Math.Sqrt(d.X * d.X + d.Y * d.Y));
            // A unit normal to the line from point1 to point2, scaled by 0.005 world units per
            // symbol unit; for d = (10, 0) it is (0, 0.005 × pointToPositionScale /
            // symbolicPointToPositionScale).
            var element = (x: -d.Y / length * .005f * pointToPositionScale / symbolicPointToPositionScale, z: d.X / length * .005f * pointToPositionScale / symbolicPointToPositionScale);
            ((SceneKit.SCNBox)GeometryNode.Geometry).WidthSegmentCount = 1 + (int)Math.Ceiling(w / .02);
            ((SceneKit.SCNBox)GeometryNode.Geometry).HeightSegmentCount = 1 + (int)Math.Ceiling(h / .02);
            GeometryNode.Geometry.FirstMaterial = materialTop;
            GeometryNode.Geometry.Materials[1] = CircuitElement.SharedInvisibleMaterial;
            GeometryNode.Geometry.Materials[2] = CircuitElement.SharedSideMaterial;
            GeometryNode.Geometry.Materials[3] = CircuitElement.SharedSideMaterial;
            GeometryNode.Geometry.Materials[5] = materialBottom;
            // The box sits at the midpoint of the two points, one scale unit below the surface,
            // nudged by lift along the normal.
            GeometryNode.Position = new SceneKit.SCNVector3(
                (float)(Elm1.point1.X + Elm1.point2.X) / 2 + lift * element.z,
                -(float)pointToPositionScale,
                (float)(Elm1.point1.Y + Elm1.point2.Y) / 2 + lift * -element.x);
            // Turns about Y by atan2(-dy, dx) on the normalised direction: d = (10, 0) gives 0,
            // and d = (0, 10) gives -π/2.
            GeometryNode.EulerAngles = new SceneKit.SCNVector3(0,
                (float)Math.Atan2(-d.Y / length, d.X / length), 0);
            // work around an ios 9 bug where the shape is in the wrong place if the origin is not 0,0,0
            GeometryNode.Geometry.BoundingBox = new SceneKit.SCNVector3().Only();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void SetElementPhysics(double w, double h)
        {
            // A kinematic box shape at the midpoint of the two points and one scale unit down, so
            // physics does not move the element.
            GeometryNode.PhysicsBody = SceneKit.SCNPhysicsBody.CreateKinematicBody(
                ((SceneKit.SCNBox)GeometryNode.Geometry).ToBoxShape(new SceneKit.SCNVector3((float) ((Elm1.point1.X + Elm1.point2.X)/2),
                    -(float) pointToPositionScale, (float) ((Elm1.point1.Y + Elm1.point2.Y)/2)), .02f, false, false));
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
                // The edit values come from a fresh element made by Factory, at scale 1.
                var elm = (Circuit1Element)Factory();
                elm.pointToPositionScale = 1;
                infos = elm.GetEditInfos(null).ToArray();
            }

            // A negative draw time, set when the last texture could not be made, forces a redraw.
            var needsRerender = lastDrawTime < 0;
            if (needsDraw)
            {

                needsRerender = true;
                needsDraw = false;
            }
            else
            {
                // Any value that differs at the same index, or more values than last time, forces
                // a redraw; with no earlier list, the first call always draws.
                if (lastEditInfos != null)
                {
                    for (var n = 0; n < infos.Length; ++n)
                    {
                        var result = infos[n];
                        if (n >= lastEditInfos.Length || !Object.Equals(result.Value, lastEditInfos[n].Value)) needsRerender = true;
                    }
                }
                else
					needsRerender = true;
            }

            // Stored whether or not a redraw follows.
            lastEditInfos = infos;
            if (!needsRerender) return;

            const float divFactor = 1.01f;
            var t = symbolTexture;
            var topLeft = new System.Drawing.Point(Elm1.boundingBox.X, Elm1.boundingBox.Y);
            // Texture size in pixels: twice Width plus both paddings, turned by the scale ratio
            // and divided by 1.01.
            var width = (2 * Width + padding * 2) * (float) pointToPositionScale / symbolicPointToPositionScale / divFactor;
            var height = (2 * Height + padding * 2) * (float) pointToPositionScale / symbolicPointToPositionScale / divFactor;
            // Above 4096 pixels on either side no texture is made, and lastDrawTime becomes
            // double.MinValue below so the next call tries again.
            if (width > 4096 || height > 4096)
            {                
                // too big
                 symbolTexture = null;
            }
            else
            {
                symbolTexture = Circuit2.Utilities.DrawableMTLTexture.getTexture((int)width, (int)height, delegate(CoreGraphics.CGContext c)
                {
                    // Flips the context vertically and shrinks it by 1.01, the same factor the
                    // size was divided by.
                    c.TranslateCTM(0, (nfloat)height);
                    c.ScaleCTM(1 / divFactor, -1 / divFactor);
                    // Turns on current dots and voltage display for the whole CirSim before
                    // drawing.
                    CirSim.ShowDots = true; // set showing dots to show current
                    CirSim.ShowVoltage = true; // set showing voltage
                    // Drawing happens under GraphicsLock, with the PngGraphics made inside the
                    // lock.
                    lock (GraphicsLock)
                    {
                        // The symbol is drawn from its own top-left corner, less the padding.
                        var drawGraphics = new global::Circuit.PngGraphics((int)width, (int)height, 1);
                        drawGraphics.Translate(padding - topLeft.X, padding - topLeft.Y);
                        Elm1.Draw(drawGraphics, drawSelected: false);
                    }
                });
            }
            t = symbolTexture;
            if (t != null)
            {
                t.LastDrawTime = lastDrawTime;
                // The old ContentColor's CGColor is disposed before a new colour is set.
                if (materialTop.Diffuse.ContentColor.CGColor != null)
                    materialTop.Diffuse.ContentColor.CGColor.Dispose();
                // Both faces get the low-resolution image and the average colour of the same
                // texture.
                materialTop.Diffuse.Contents = t.LowResDiffuse;
                materialTop.Diffuse.ContentColor = t.AverageColor;
                if (materialBottom.Diffuse.ContentColor.CGColor != null)
                    materialBottom.Diffuse.ContentColor.CGColor.Dispose();
                materialBottom.Diffuse.Contents = t.LowResDiffuse;
                materialBottom.Diffuse.ContentColor = t.AverageColor;
                // lastDrawTime takes the texture's draw time, which is not negative, so the next
                // call only redraws for new edit values or needsDraw.
                lastDrawTime = t.DrawTime;
            }
            else
            {
                lastDrawTime = double.MinValue;
            }
        }
    }
}
