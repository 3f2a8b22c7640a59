using System;
using Circuit2.Utilities;
using System.Runtime.CompilerServices;
using System.Linq;

namespace Circuit2.Elements.Circuit1
{
    /// <summary>
    /// Chip element: it may connect to itself, has no physics body of its own, and is registered as
    /// a simulation service.
    /// </summary>
    public class Chip : Circuit1Element
    {
		public override bool AllowSelfConnections => true;

		/// <summary>
		/// A chip showing the two-dimensional element, a symbol unit a sixteenth of a tenth of an
		/// inch, on a lead-grey body.
		/// </summary>
		/// <summary>
		/// A chip that takes its element from the dump set next, as a saved document sets it.
		/// </summary>
		public Chip() : base(physicalPointToPositionScale / symbolicPointToPositionScale, CircuitTouchLib.Material.Type.Lead, 0)
		{
		}

		public Chip(global::Circuit.CircuitElm elm) : base(elm, physicalPointToPositionScale / symbolicPointToPositionScale, CircuitTouchLib.Material.Type.Lead, 0)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void SetPostPort(int postIndex, global::Circuit.CircuitPoint postPoint, System.Drawing.Point center)
        {
            // hack for chip elements; ignore replacing circuit post by element position for Circuit posts that exist as services already in folder graph instead of via setpost
            Ports[postIndex].Position = new SceneKit.SCNVector3(postPoint.X - center.X, 0, postPoint.Y - center.Y);
            Ports[postIndex].PostPoint = postPoint;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateSymbol(ref UpdateInfo info)
        {
            // whole wrap around method just to stop stupid removal of Chip service which SHOULD ONLY HAPPEN on needing removal!!! or topology change
            var s = Simulation.SimulationManager.Services;
            base.UpdateSymbol(ref info);
            if (Elm1.IsDeleted) return;
            var newresult = Simulation.SimulationManager.Services.OfType<Circuit2.Elements.Virtual.Chip>().ToArray();
            if (newresult.Length != s.OfType<Circuit2.Elements.Virtual.Chip>().Count())
            {
                Simulation.SimulationManager.AddService(this);
            }
            // A control panel is created and shown only the first time, when none is registered
            // yet.
            if (global::Circuit.ControlPanel.Shown == null)
            {
                global::Circuit.ControlPanel cp = new global::Circuit.ControlPanel();
                cp.Show();
            }
        }

		/// <summary>
		/// Left empty on purpose so chips get no physics body from the base class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void SetElementPhysics(double w, double h)
        {
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateGeometry()
        {
            base.UpdateGeometry();
            // Nearly invisible but not hidden, so the scene still includes it.
            GeometryNode.Opacity = .001f; // hack for making sure the physics detects the chip but the topologies don't link through it
        }
    }
}
