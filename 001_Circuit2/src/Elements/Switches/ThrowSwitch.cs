using System;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;
using System.Runtime.CompilerServices;

namespace Circuit2.Elements.Switches
{
	/// <summary>
	/// Base class for switches; position 0 is off, every other position counts as on.
	/// </summary>
	public abstract class Switch : CircuitElement, IHasColor
	{
		protected Switch()
		{
            color = UIKit.UIColor.White;
            width = .045f;
            length = .1f;
			height = .009f;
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
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => SetProperty(ref position, value ? (position == 0 ? NumPositions - 1 : position) : 0);
        }

        public int SwitchPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => position;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => SetProperty(ref position, value);
        }

        public UIKit.UIColor Color { [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref color, value); }

        /// <summary>
        /// Width of switch in UI world (meters).
        /// </summary>
        public double Width { [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref width, value); }
        /// <summary>
        /// Height of switch in UI world (meters).
        /// </summary>
        public double Height { [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref height, value); }
        /// <summary>
        /// Length of switch in UI world (meters).
        /// </summary>
        public double Length { [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref length, value); }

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
            // Length is scaled by a Gaussian factor with 10% spread, clamped to 0.5 to 2 times;
            // width and height do not change.
            Length = length * Math.Max(.5, Math.Min(2, 1 + random.NextGaussian() * .1));
            base.Mutate(random);
        }

        double width, height, length;

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnSwitchPositionChanged()
        {
            UpdatePorts();
            UpdateSwitchTransform();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateGeometry()
        {
            BodyGeometry = GetBodyGeometry();
            SCNNode[] design = { BodyGeometry, GetSwitchGeometry() };
            // Sample points made from the body's bounding box, used for an enclosing box; only the
            // body, not the switch part, is measured.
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
            container.Geometry = SCNBox.Create(max.X - min.X, max.Y - min.Y, max.Z - min.Z, 0);
            container.Geometry.Materials = new[] { new SCNMaterial { Diffuse = { Contents = UIKit.UIColor.Clear } } };
            // Moves the box's bounds by min so they line up with the measured corners.
            container.Geometry.BoundingBox = container.Geometry.BoundingBox.Translate(min);

            var centering = SCNNode.Create();
            container.AddChildNode(centering);
            foreach (var child in design)
            {
                child.RemoveFromParentNode();
                centering.AddChildNode(child);
            }

            // Moves the children so the middle of the measured box sits at the container's origin.
            centering.Position = new SCNVector3((min.X + max.X) / -2, (min.Y + max.Y) / -2, (min.Z + max.Z) / -2);
            container.PivotOrientation = centering.Position;
            // The physics shape is taken from the bounds before they are collapsed below.
            var physicsShape = container.Geometry.BoundingBox.ToBoxShape(default(SCNVector3), 0f, true, false);
            this.GeometryNode = container;
            // work around an ios 9 bug where the shape is in the wrong place if the origin is not 0,0,0
            this.GeometryNode.Geometry.BoundingBox = new SCNVector3().Only();

            UpdateBodyMaterial();
            // Index 1 is the switch node, since it was added second in design.
            SwitchGeometry = centering.ChildNodes[1];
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
            // Runs last so ports and switch pose match the current position once the geometry is
            // rebuilt.
            OnSwitchPositionChanged();
        }


		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateMaterial()
        {
            UpdateBodyMaterial();
            UpdateSwitchMaterial();
        }
	}

	public abstract class SpstSwitch : Switch
	{
        public override int NumPositions => 2;

		[MethodImpl(MethodImplOptions.NoInlining)]
        public SpstSwitch()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSwitchPositionChanged()
        {
            var oldNeedsRemove = CirSim.needsRemove;
            base.OnSwitchPositionChanged();
            // Keeps a pending removal that was set before this change from being cleared by
            // base.OnSwitchPositionChanged.
            CirSim.needsRemove = CirSim.needsRemove || oldNeedsRemove;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void Stamp(Simulation.Simulation simulation, int[] nets, int[] volts)
        {
            // At position 0 a zero-volt source joins ports 0 and 2; the count below must stay in
            // step with this.
            if (SwitchPosition == 0) CirSim.sim.stampVoltageSource(nets[Ports[0].Index], nets[Ports[2].Index], -1, 0);
        }

        public override int VoltageSourceCount => SwitchPosition == 0 ? 1 : 0;

        /// <summary>
        /// Toggle switch between its two positions.
        /// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public void Toggle()
        {
            On = !On;
        }
	}
}
