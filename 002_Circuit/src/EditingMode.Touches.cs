using System;
using CrossGraphics;

namespace Circuit
{
	public partial class EditingMode
	{
		/// <summary>
		/// The finger is lifted. A dragged point stays where it is; a captured element that was
		/// dragged takes the selection along to the grid point under the finger, and one that was
		/// only tapped becomes the selection. What the touch pressed is let go.
		/// </summary>
		public override void TouchesEnded (CirSim circuit, CanvasTouch[] touches)
		{
			var appBounds = circuit.View.Bounds;
			var touch = touches [0];
			var x = SetGridX ((int)Math.Floor ((touch.Location.X - appBounds.Width / 2) / circuit.TransformScale + 0.5), circuit);
			var y = SetGridY ((int)Math.Floor ((touch.Location.Y - appBounds.Height / 2) / circuit.TransformScale + 0.5), circuit);

			if (IsMovingPoint) {
				circuit.DraggingWire = false;
			} else if (_selCaptured && _selElm != null) {
				int dx = x - _lastGridPoint.X, dy = y - _lastGridPoint.Y;
				if (dx != 0 || dy != 0) {
					if (!_selElm.Selected) {
						circuit.ClearSelection ();
						_selElm.Selected = true;
					}
					if (!_performedMove)
						circuit.PushUndoWithValueCapture ();
					circuit.MoveSelected (dx, dy);
					circuit.MoveSelectedEnded ();
					circuit.EndEdit ();
				} else {
					if (_performedMove)
						circuit.EndEdit ();
					if (!_selElm.Selected) {
						circuit.ClearSelection ();
						_selElm.Selected = true;
					}
				}
				circuit.DraggingWire = false;
			}
			circuit.ProcessSwitchBounds ();
			_wireStartHit = null;
			OnSelectionChanged (circuit.SelectedElements);
			Reset ();
		}

		/// <summary>
		/// Nothing is selected, and no area is being pulled.
		/// </summary>
		void ClearAllSelection ()
		{
			View?.GetCircuit ()?.ClearSelection ();
			_selAreaPoints = null;
			_selAreaTouchHandle = 0;
		}
	}
}
