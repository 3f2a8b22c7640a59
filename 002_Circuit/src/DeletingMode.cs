/*
 * When a touch begins, deletes the element under the first touch. lastHitDeleted records whether
 * that deletion succeeded.
 */
using CrossGraphics;

namespace Circuit
{
	public class DeletingMode : InteractionMode
	{
		bool lastHitDeleted;

		public DeletingMode (ICircuitView view)
			: base (view)
		{
		}

		public override void TouchesBegan (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
		{
			var hit = circuit.HitTest (touches [0].Location, HitTestSize);
			if (hit != null) {
				lastHitDeleted = circuit.DeleteHitElement (hit);
			} else {
				lastHitDeleted = false;
			}
		}
	}
}
