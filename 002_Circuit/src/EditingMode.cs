/*
 * Handles selecting and dragging in the editing mode. TouchesBegan turns the touch into circuit
 * coordinates and hit-tests posts. It then captures an element for moving, starts a wire-point
 * drag, or captures an element whose bounds lie in a box around the touch. With nothing captured,
 * the selection is cleared. TouchesMoved then moves the wire point, selects an area, or, on the
 * first matching move of a captured element, pushes an undo state and records the elements to
 * move. Reset clears the gesture state, and Draw highlights the selected elements.
 */
using System;
using System.Collections.Generic;
using CrossGraphics;
using System.Drawing;
using System.Linq;
using Circuit.Elements;

namespace Circuit
{
	public partial class EditingMode : InteractionMode
	{
		#region Element Selection

		public event Action<List<CircuitElm>> SelectionChanged;

		CircuitElm _selElm;
		nint _selElmTouchHandle;
		bool _performedMove;
		PointF _selElmOffsetFromPost0;
		int _numSel;
		bool _selCaptured;

		nint _selAreaTouchHandle;
		Polygon _selAreaPoints;

		public bool MoveInRealTime { set; private get; }

		CirSim.Hit _wireStartHit;
		bool _wireStartHitChanged;
		CirSim.Hit _hit;
		CircuitPoint _lastGridPoint;
		bool _movedPoint;
		bool _selChanged;

		public EditingMode (ICircuitView view)
			: base (view)
		{
		}

		public override void TouchesBegan (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
		{
			var appBounds = circuit.View.Bounds;
			var touch = touches [0];
			// The view's center is the origin and the offset is divided by TransformScale. At
			// scale 2, a touch 40 right of center gives x = 20, truncated toward zero.
			var x = (int)((touch.Location.X - appBounds.Width / 2) / circuit.TransformScale);
			var y = (int)((touch.Location.Y - appBounds.Height / 2) / circuit.TransformScale);
			// Only posts count as hits here: a touch near an element's body captures it below.
			_hit = circuit.HitTest (touch.Location, HitTestSize, true);
			// The starting grid point is the hit's own point, or else the touch snapped to the
			// grid.
			_lastGridPoint = _hit?.CurrentCircuitPoint ?? new CircuitPoint (SetGridX (x, circuit), SetGridY (y, circuit));

			if (_hit != null) {
				var hit = _hit;
				if (hit.HitType == HitType.End) {
					_selCaptured = true;
					_selElm = hit.Element;
					_selElmTouchHandle = touch.Handle;
					_performedMove = false;
					// Keeps the offset from the touch to the element's point2.
					_selElmOffsetFromPost0 = new PointF (_selElm.point2.X - x, _selElm.point2.Y - y);
				} else if (hit.HitType == HitType.WirePoint) {
					circuit.ClearSelection ();
					_wireStartHit = hit;
				} else if (hit.HitType == HitType.WireNode) {
					circuit.ClearSelection ();
					_wireStartHit = hit;
				}
			} else {
				// If we cannot get hit element
				// Check whether we touch around any wires
				_selCaptured = false;
				// Builds a box of 20 screen units, converted to circuit units, around the touch.
				// If GetBounds fails, the selection is cleared and the switch check below is
				// skipped.
				if (!circuit.GetBounds (
					new PointF (touch.Location.X / (float)circuit.TransformScale, touch.Location.Y / (float)circuit.TransformScale),
					new PointF (20 / (float)circuit.TransformScale, 20 / (float)circuit.TransformScale),
					out double minPx, out double maxPx, out double minPy, out double maxPy)) {
					ClearAllSelection ();
					return;
				}
				// Every element inside the box is captured in turn, so the last one in list order
				// wins.
				foreach (var ce in circuit.Elements) {
					if (circuit.BoundsContainBounds (ce, minPx, maxPx, minPy, maxPy)) {
						_selCaptured = true;
						_selElm = ce;
						_selElmTouchHandle = touch.Handle;
						_performedMove = false;
					}
				}
			}

			circuit.ProcessSwitchBounds (touch);

			if (!_selCaptured) {
				ClearAllSelection ();
			}
		}

		bool IsMovingPoint {
			get { return _wireStartHit != null && _wireStartHit.IsWiring; }
		}

		public override void TouchesMoved (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
		{
			var appBounds = circuit.View.Bounds;
			var touch = touches [0];
			// Rounds to the nearest circuit unit, where TouchesBegan truncates.
			var x = (int)Math.Floor ((touch.Location.X - appBounds.Width / 2) / circuit.TransformScale + 0.5);
			var y = (int)Math.Floor ((touch.Location.Y - appBounds.Height / 2) / circuit.TransformScale + 0.5);

			var adjH = SetGridX (x, circuit);
			var adjV = SetGridY (y, circuit);
			circuit.DragEndGridX = adjH;
			circuit.DragEndGridY = adjV;


			if (!_selCaptured) {
				// A new touch's first move only records its handle. Area selection starts with the
				// next move of that same touch.
				if (!_selAreaTouchHandle.Equals (touch.Handle)) {
					_selAreaTouchHandle = touch.Handle;
				} else if (!IsMovingPoint) {
					if (_selAreaPoints == null) {
						_selAreaPoints = new Polygon ();
					}

					// No area selection happens while the touch is still on the grid point it
					// started on.
					if ((adjH == _lastGridPoint.X && adjV == _lastGridPoint.Y)) {
						return;
					}

					// The area runs from where the touch went down to where it is now, in screen
					// coordinates.
					circuit.SetSelectionsInArea ((int)touch.FirstLocation.X, (int)touch.FirstLocation.Y, touch.Location.X, touch.Location.Y);
				}
			}

			if (IsMovingPoint) {
				var cp = new CircuitPoint (adjH, adjV);

				// Moves the wire point from the last grid point to the new one. _lastGridPoint
				// then follows the touch, so each step moves the point by one step's change.
				_selChanged |= circuit.FixSelections (cp);
				_movedPoint = circuit.MoveCircuitPoint (_lastGridPoint, cp);

				_lastGridPoint = cp;
				circuit.DraggingWire = true;
			} else if (_selCaptured && circuit.SelectedElements.Count > 0 && _selElm != null && _selElmTouchHandle.Equals (touch.Handle)) {
				var selCircuits = circuit.SelectedElements;
				// The undo state is pushed once per drag, the first time the snapped touch lands
				// on the element's post 1.
				if (_selElm.IsSamePosition (adjH, adjV, 1) && !_performedMove) {
					_performedMove = true;
					circuit.PushUndoWithValueCapture ();
					circuit.RecordStateFor (circuit.ToMove (selCircuits));
				}

				if (_performedMove || MoveInRealTime) {
					circuit.DraggingWire = true;
				}
			}
		}

		/// <summary>
		/// Clears every gesture field, touch handles included, so the next TouchesBegan starts
		/// fresh.
		/// </summary>
		void Reset ()
		{
			_lastDragPoint = default (CircuitPoint);
			_numSel = 0;
			_lastGridPoint = default (CircuitPoint);
			_movedPoint = false;
			_selChanged = false;
			_performedMove = false;
			_selElmOffsetFromPost0 = PointF.Empty;
			_selCaptured = false;
			_selAreaPoints = null;
			_selAreaTouchHandle = 0;
			_selElm = null;
			_selElmTouchHandle = 0;
			_wireStartHit = null;
		}

		public override void TouchesCancelled (CirSim circuit, CanvasTouch[] touches)
		{
			CloseMoveContainer ();
			Reset ();
		}
		#endregion

		#region Move Container
		public event Action<EditingMode.ElementsContainer> ShowContainer;
		public event Action<EditingMode.ElementsContainer> ContainerMoved;
		public event Action<EditingMode.ElementsContainer> HideContainer;

		ElementsContainer _moveContainer;

		CircuitPoint _lastDragPoint;

		void CloseMoveContainer ()
		{
			// Listeners are told the container is hidden before it is dropped.
			if (_moveContainer != null) {
				if (HideContainer != null) {
					HideContainer (_moveContainer);
				}
				_moveContainer = null;
			}
		}
		#endregion

		void OnSelectionChanged (List<CircuitElm> selElements)
		{
			if (SelectionChanged != null) {
				SelectionChanged (selElements);
			}
		}

		CrossGraphics.Color _selectColorLight = Theme.EditingMode.WireSelected.ToXFColor ();

		public override void Draw (CirSim circuit, IGraphics g, float pointsPerInch)
		{
			var selCircuits = circuit.SelectedElements;
			var selCount = selCircuits.Count;

			// A single selection is also drawn with its posts and its info text. Subcircuits and
			// holders skip the posts.
			if (selCount == 1) {
				var selElm = selCircuits [0];

				if (!circuit.TransientMode) {
					selElm.Draw (g);
				}

				if (!(selElm is SubcircuitElm) && !(selElm is SubcircuitHolder)) {
					g.SetStroke (Theme.EditingMode.WireSelected.ToXFColor (), 1);
					selElm.drawPost (g, selElm.x, selElm.y, true, false);
					selElm.drawPost (g, selElm.x2, selElm.y2, true, false);
				}

				selElm.drawInfo (g);
			}

			// Stroke settings for the loop below, which redraws each selected element unless the
			// circuit is in transient mode.
			g.LineWidth = 2.8f;
			g.StrokeColor = _selectColorLight;

			foreach (var ce in circuit.Elements) {
				if (ce.Selected && !circuit.TransientMode) {
					ce.Draw (g);
				}
			}
		}

		public class ElementsContainer
		{
			PointF translation;
			List<CircuitElm> elms;

			public PointF Translation {
				set { translation = value; }
			}

			public List<CircuitElm> Elements {
				set {
					elms = value;
				}
			}

			/// <summary>
			/// The translation starts at the first element's point1, but only when more than one
			/// element is given.
			/// </summary>
			public ElementsContainer (IEnumerable<CircuitElm> elms)
			{
				Elements = elms.ToList ();

				if (this.elms.Count > 1) {
					translation = new PointF (this.elms [0].point1.X, this.elms [0].point1.Y);
				}
			}
		}
	}
}
