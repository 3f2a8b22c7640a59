/*
 * A switch part made of a body and a moving piece, whose position is an int where 0 means off.
 * Setting On or SwitchPosition goes through OnPropertyChanged, which calls UpdatePorts and
 * UpdateSwitchTransform and asks the simulator to analyse the circuit again. UpdateGeometry builds
 * the body and moving piece from the subclass and packs them, centred, into a clear container box
 * that carries the physics body. It then applies materials and the current position. SpstSwitch is
 * the two-position case: it stamps a zero-volt source between its two contacts while it is on.
 */
using System;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;
using System.Runtime.CompilerServices;

namespace Circuit2.Elements.Switches
{
	public abstract class Switch : CircuitElement, IHasColor
	{
		protected Switch()
		{
            // White body, 45 mm wide, 100 mm long and 9 mm high.
            color = UIKit.UIColor.White;
            width = 45*Global.mm;
            length = 100*Global.mm;
			height = 9*Global.mm;
        }

        [JsonIgnore]
        [InspectorIgnore]
        public abstract int NumPositions { get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected abstract void UpdateSwitchTransform();
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected abstract void UpdatePorts();
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected abstract SCNNode GetSwitchGeometry();
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected abstract SCNNode GetBodyGeometry();
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected abstract void UpdateBodyMaterial();
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected abstract void UpdateSwitchMaterial();

        int position;

        [JsonIgnore]
		public bool On
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => position != 0;
            // Setting true from off moves to the last position, NumPositions - 1, and keeps any
            // other on position; setting false goes to 0. For a two-position switch, On = true
            // from 0 gives 1.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => SetProperty(ref position, value ? (position == 0 ? NumPositions - 1 : position) : 0);
        }

        public int SwitchPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => position;
            // The value is stored as given; no range check against NumPositions is made here.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => SetProperty(ref position, value);
        }

        public UIKit.UIColor Color { get => color; [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref color, value); }

        /// <summary>
        /// Width of switch in UI world (millimetres).
        /// </summary>
        public double Width { get => width; [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref width, value); }
        /// <summary>
        /// Height of switch in UI world (millimetres).
        /// </summary>
        public double Height { get => height; [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref height, value); }
        /// <summary>
        /// Length of switch in UI world (millimetres).
        /// </summary>
        public double Length { get => length; [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref length, value); }

        /// <summary>
        /// Open while the switch is off: its contacts do not touch.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public bool IsOpen { get => !On; set => On = !value; }

        /// <summary>
        /// The contacts the wires attach to, and the points on the moving part that close them.
        /// </summary>
        protected Port con1, con2, con3;
        protected SCNNode com1 = SCNNode.Create(), com2 = SCNNode.Create();

        /// <summary>
        /// Where the contacts sit, in the order of the ports.
        /// </summary>
        protected SCNVector3[] ConnectionPosts => connectionPosts ??= new SCNVector3[Ports.Count];

        /// <summary>
        /// Filled on first use with one zero vector per port; its length stays the port count at
        /// that moment.
        /// </summary>
        SCNVector3[] connectionPosts;

        /// <summary>
        /// Where the body sits in the part, the way it lies, and the way across it on the ground.
        /// </summary>
        protected SCNVector3 Position => GeometryNode.Position;

        /// <summary>
        /// Horizontal switches lie along X, all others along Z.
        /// </summary>
        protected SCNVector3 Direction => Flags.HasFlag(CircuitTouchLib.ElementFlags.Horizontal) ? SCNVector3.UnitX : SCNVector3.UnitZ;

        /// <summary>
        /// Cross product of up with the direction: along X the normal is -Z, and along Z it is +X.
        /// </summary>
        protected SCNVector3 Normal => SCNVector3.Cross(SCNVector3.UnitY, Direction);

        /// <summary>
        /// The switch's size: its length along X, height and width.
        /// </summary>
        protected override ElementFrame Frame => new ElementFrame(length, height, width);

        /// <summary>
        /// A contact of the switch, as the wires attach to it.
        /// </summary>
        protected static Port Contact(string name)
        {
            // A lead lug port at the origin, with its hit box expanding on every axis, until
            // something moves it.
            var p = new Port(name);
            p.Set(Port.Type.Lug, SCNVector3.Zero, SCNVector3.Zero, 0.25,
                HitBox.Expansion.Both, HitBox.Expansion.Both, HitBox.Expansion.Both, 0.005, CircuitTouchLib.Material.Type.Lead);
            return p;
        }

        /// <summary>
        /// A body the size of the frame, with rounded edges.
        /// </summary>
        protected SCNNode GetBoxBody()
        {
            var f = Frame;
            // The corner radius is half of the frame's radius.
            var body = SCNNode.FromGeometry(SCNBox.Create((nfloat)f.Width, (nfloat)f.Height, (nfloat)f.Depth, (nfloat)(f.Radius / 2)));
            // The body material comes from the element's materials table under the body property
            // id.
            body.Geometry.FirstMaterial = materials[CircuitTouchLib.PropertyIDs.body];
            return body;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // On changes the same field as SwitchPosition, so both names are checked.
            if (propertyName == nameof(SwitchPosition) || propertyName == nameof(On))
            {
                // The contacts move, and the circuit is worked out again with them.
                OnSwitchPositionChanged();
                // With no circuit attached, only the ports and the moving piece's transform
                // change.
                Circuit?.Simulator.SetNeedsAnalysis();
            }
        }

        UIKit.UIColor color;

        [JsonIgnore]
        [InspectorIgnore]
        protected SCNNode BodyGeometry { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [JsonIgnore]
        [InspectorIgnore]
        protected SCNNode SwitchGeometry { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void Mutate(Random random)
        {
            // Length scales by 1 plus a Gaussian step of 0.1, clamped between half and double,
            // before the base mutation runs.
            Length = length * Math.Max(.5, Math.Min(2, 1 + random.NextGaussian() * .1));
            base.Mutate(random);
        }

        double width, height, length;

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnSwitchPositionChanged()
        {
            // Ports move first, then the moving piece.
            UpdatePorts();
            UpdateSwitchTransform();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateGeometry()
        {
            // The subclass builds the body and moving piece; their order in design matters,
            // because the moving piece is later found as the second child.
            BodyGeometry = GetBodyGeometry();
            SCNNode[] design = { BodyGeometry, GetSwitchGeometry() };
            // The body's bounding-box Min and Max, each also multiplied component-wise by vectors
            // of height, width and ±length with one axis or none zeroed; the extremes of these
            // points give the container's size.
            var vertices = new[] {
                design[0].Geometry.BoundingBox.Min,
                    design[0].Geometry.BoundingBox.Min * new SCNVector3(0f, (float)width, (float)length),
                    design[0].Geometry.BoundingBox.Min * new SCNVector3(0f, (float)width, (float)-length),
                    design[0].Geometry.BoundingBox.Min * new SCNVector3((float)height, 0f, (float)length),
                    design[0].Geometry.BoundingBox.Min * new SCNVector3((float)height, 0f, (float)-length),
                    design[0].Geometry.BoundingBox.Min * new SCNVector3((float)height, (float)width, (float)length),
                    design[0].Geometry.BoundingBox.Min * new SCNVector3((float)height, (float)width, (float)-length),
                    design[0].Geometry.BoundingBox.Max,
                    design[0].Geometry.BoundingBox.Max * new SCNVector3(0f, (float)width, (float)length),
                    design[0].Geometry.BoundingBox.Max * new SCNVector3(0f, (float)width, (float)-length),
                    design[0].Geometry.BoundingBox.Max * new SCNVector3((float)height, 0f, (float)length),
                    design[0].Geometry.BoundingBox.Max * new SCNVector3((float)height, 0f, (float)-length),
                    design[0].Geometry.BoundingBox.Max * new SCNVector3((float)height, (float)width, (float)length),
                    design[0].Geometry.BoundingBox.Max * new SCNVector3((float)height, (float)width, (float)-length),
            };

            // Per-axis minimum and maximum over all the points.
            var min = vertices[0];
            var max = vertices[0];
            foreach (var q in vertices)
            {
                if (q.X < min.X)
                    min.X = q.X;
                if (q.Y < min.Y)
                    min.Y = q.Y;
                if (q.Z < min.Z)
                    min.Z = q.Z;
                if (q.X > max.X)
                    max.X = q.X;
                if (q.Y > max.Y)
                    max.Y = q.Y;
                if (q.Z > max.Z)
                    max.Z = q.Z;
            }

            var container = SCNNode.Create();
            // The container box spans that range, its clear material keeps it unseen, and its
            // bounding box is moved to start at min.
            container.Geometry = SCNBox.Create(max.X - min.X, max.Y - min.Y, max.Z - min.Z, 0);
            container.Geometry.Materials = new[] { new SCNMaterial { Diffuse = { Contents = UIKit.UIColor.Clear } } };
            container.Geometry.BoundingBox = container.Geometry.BoundingBox.Translate(min);

            var centering = SCNNode.Create();
            container.AddChildNode(centering);
            foreach (var child in design)
            {
                // Each part leaves its old parent before joining the centering node.
                child.RemoveFromParentNode();
                centering.AddChildNode(child);
            }

            // Centres the parts on the container's origin: with X running from -1 to 3, the offset
            // is -1.
            centering.Position = new SCNVector3((min.X + max.X) / -2, (min.Y + max.Y) / -2, (min.Z + max.Z) / -2);
            container.PivotOrientation = centering.Position;
            // The physics shape is taken now, before the next lines zero the bounding box, which
            // would leave a shape of no size.
            var physicsShape = container.Geometry.BoundingBox.ToBoxShape(default(SCNVector3), 0f, true, false);
            this.GeometryNode = container;
            // work around an ios 9 bug where the shape is in the wrong place if the origin is not 0,0,0
            this.GeometryNode.Geometry.BoundingBox = new SCNVector3().Only();

            UpdateBodyMaterial();
            // The moving piece is the second child, added after the body.
            SwitchGeometry = centering.ChildNodes[1];
            // Dark grey, with back faces culled.
            SwitchGeometry.Geometry.Materials = new[] {
                new SCNMaterial {
                    CullMode = SCNCullMode.Back,
                    DoubleSided = false,
                    Diffuse =
                    {
                        Contents = UIKit.UIColor.DarkGray,
                    },
                },
            };
            GeometryNode.PhysicsBody = SCNPhysicsBody.CreateKinematicBody(physicsShape, false);
            UpdateBodyMaterial();
            UpdateSwitchMaterial();
            // Places the ports and moving piece for the current position now that the geometry
            // exists.
            OnSwitchPositionChanged();
        }


		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateMaterial()
        {
            // Body material first, then the moving piece's material.
            UpdateBodyMaterial();
            UpdateSwitchMaterial();
        }
	}

	public abstract class SpstSwitch : Switch
	{
        /// <summary>
        /// Positions 0 (off) and 1 (on).
        /// </summary>
        public override int NumPositions => 2;

		[MethodImpl(MethodImplOptions.NoInlining)]
        public SpstSwitch()
		{
			// Two contacts, closed by the two points of the moving part.
			con1 = Contact("1");
			con2 = Contact("2");
			// con1 becomes port 0 and con2 port 1, the indices Stamp uses.
			SetPorts(new[] { con1, con2 });
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSwitchPositionChanged()
        {
            base.OnSwitchPositionChanged();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void Stamp(Simulation simulation, int[] nets, int[] volts)
        {
            // While on, a zero-volt source joins ports 0 and 1; the count below must stay in
            // step with this.
            if (SwitchPosition != 0) simulation.StampVoltageSource(nets[Ports[0].Index], nets[Ports[1].Index], volts[0], 0);
        }

        /// <summary>
        /// One source while on and none while off, matching the single volts entry Stamp uses.
        /// </summary>
        public override int VoltageSourceCount => SwitchPosition != 0 ? 1 : 0;

        /// <summary>
        /// Toggle switch between its two positions.
        /// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public void Toggle()
        {
            // Goes through On, so from 0 it moves to 1, and from any other position back to 0.
            On = !On;
        }
	}
}
