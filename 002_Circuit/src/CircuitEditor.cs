/*
 * Turns touch input and menu commands into edits of the circuit that the view supplies, and draws
 * that circuit with an overlay for the current tool. In move mode, a touch start toggles a digital
 * element, selects an element and starts dragging it, or begins a rubber-band selection. In edit
 * mode, a touch start begins laying a wire from the snapped touch point. The matching touch end
 * finishes the drag or the wire and, for a wire, saves the edits and raises WiringModeEnded.
 * LastCircuitPoint and the circuit's dragging and rubberBandSelect flags carry state from touch
 * start to touch end, and most changes set IsDirty so the canvas is redrawn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Circuit.Elements;
using CrossGraphics;
using Rectangle = System.Drawing.Rectangle;

namespace Circuit
{
	public partial class CircuitEditor : CanvasContent
	{
		/// <summary>
		/// Supplies the circuit through GetCircuit, and is also asked to reanalyze and to map
		/// coordinates to screen space for the selection rectangle.
		/// </summary>
		private ICircuitView _view;

		/// <summary>
		/// Only Move and Edit get drawing and touch handling; any other value falls to the default
		/// cases, which do nothing.
		/// </summary>
		private InteractionMode _inter;

		/// <summary>
		/// A token created once and handed to the circuit's interaction and selection drawing
		/// calls, so the same object is passed on every frame.
		/// </summary>
		private readonly object _interEnt;
		private readonly object _bgEnt;

		private bool _fillBackground;
		private CircuitPoint _lastCircuitPoint;

        public event EventHandler WiringModeEnded;

		public event EventHandler SelectionChanged;

		public bool IsMoveMode => _inter == InteractionMode.Move;

        /// <summary>
        /// Write-only: changing the mode also marks the canvas dirty, so the next Draw shows the
        /// new overlay.
        /// </summary>
        private InteractionMode Inter
		{
			set
			{
				_inter = value;
				IsDirty = true;
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CircuitEditor(ICircuitView view)
        {
            _view = view;
            _interEnt = new object();
            _bgEnt = new object();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSelectionChanged(List<CircuitElm> sels)
        {
            OnSelectionChanged();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Circuit.SelectedElements));
        }

        /// <summary>
        /// Switch to move mode (pointer tool)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public void SetMoveMode()
		{
			// Switching tools drops the selection, so the new tool starts with nothing selected.
			Inter = InteractionMode.Move;
			Circuit.ClearSelection();

			IsDirty = true;
		}

		/// <summary>
		/// Switch to wiring mode
		/// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public void SetWiringMode()
		{
			Inter = InteractionMode.Edit;
			Circuit.ClearSelection();

			IsDirty = true;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddElement(CircuitElm elm)
		{
			Circuit.AddElement(elm);
			IsDirty = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void AddElement(string typeName, string dump)
		{
            // Only the first character of typeName is passed as the type code, and dump is split
            // on single spaces into the argument list; an empty typeName throws on the index.
            CircuitElm elem = CirSim.CreateCe(Circuit, typeName.ToCharArray()[0], dump.Split(' '));

            // When CreateCe returns null, nothing is added and the canvas is not marked dirty.
            if (elem != null)
            {
                AddElement(elem );
            }
        }

        /// <summary>
        /// Fetched from the view on each access rather than cached, so a circuit swapped in the
        /// view is used at once; null when there is no view.
        /// </summary>
        private CirSim Circuit
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
                if (_view != null)
                {
                    return _view.GetCircuit();
                }
                return null;
            }
		}

        public bool FillBackground { set => _fillBackground = value; get => _fillBackground; }

        /// <summary>
        /// Draws the circuit to the g graphics object
        /// </summary>
        /// <param name="g"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public override void Draw(IGraphics g)
		{
            // While the animation runs, the circuit advances one update before each frame is
            // drawn.
            if (Controller.animationRunning) 
                Circuit.UpdateCircuit();

            CirSim ct = Circuit;
            // The circuit draws through these references, so they are set on every frame before
            // drawCircuit.
            ct.Panel = this;
            ct.View = _view;
            ct.Graphics = g;

            ct.drawCircuit(); // circuit itself.

            // Edit mode draws the wire being laid; move mode draws the selection marks.
            if (_inter == InteractionMode.Edit)
            {
                ct.drawInteractionElement(_inter, _interEnt);
            }
            else if (_inter == InteractionMode.Move)
            {
                ct.drawSelectionElements(_interEnt);
            }

            // Ratings are drawn last, on top of everything else.
            ct.drawRatings();
        }

        public CircuitPoint LastCircuitPoint { set => _lastCircuitPoint = value; get => _lastCircuitPoint; }


        /// <summary>
        /// Handle a new touch within this window.
        /// </summary>
        /// <param name="touches">Touch points.</param>
        /// <param name="keys">Modifier keys like shift or not.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TouchesBegan(CanvasTouch[] touches, CanvasKeys keys)
        {
            // Any touch during animation is consumed here: it either triggers the DC analysis
            // button action or goes to Controller.vv, and no editing happens.
            if (Controller.animationRunning)
            {
                if (!Controller.doBug33)
                {
                    Controller.PerformActionOfButtonClick(UIButtonType.CircuitDCAnalysis);
                }
                else
                {
                    Controller.doBug33 = true;
                    Controller.vv(0);
                }

                return;
            }

            // Only the first touch counts. The point is snapped to the grid and stored as
            // LastCircuitPoint, which Paste also uses as its target.
            var point = new CircuitPoint(touches[0].Position);

            CirSim ct = Circuit;
            point = ct.snapGrid(point);

            LastCircuitPoint = point;

            switch (_inter)
            {
                case InteractionMode.Move:
                    // With Command held, a post or handle under the point is selected with its
                    // handles shown and the touch ends there; if nothing is hit, handling
                    // continues as a plain touch.
                    bool hitting = (keys & CanvasKeys.Command) != 0;
                    bool edit = ct.onAnyElementHandle(point) || ct.onAnyPostHandle(point);

                    if (hitting)
                    {
                        CircuitElm hit = ct.GetElementByPost(point) ?? ct.GetElementByHandle(point);

                        //it's right mouse or ctrl+click:
                        if (hit != null)
                        {
                            if (!hit.Selected)
                                hit.Selected = true;

                            hit.DrawHandles = true;
                            hit.IsPostHandleSelected = true;
                            OnSelectionChanged();
                            IsDirty = true;


                            return;
                        }
                    }

                    CircuitElm element = ct.GetElement(point);

                    if (element != null)
                    {
                        // Digital elements are toggled instead of selected, and because that
                        // changes the circuit, both the circuit and the view are told to
                        // reanalyze.
                        if (element is DigitalElm)
                        {
                            ((DigitalElm)element).ToggleValue();
                            ct.SetNeedsAnalysis();
                            _view.NeedAnalyze();
                        }
                        else
                        {
                            // Touching an unselected element replaces the selection, while
                            // touching one already selected keeps the current selection before the
                            // drag starts.
                            if (!element.Selected)
                            {
                                ct.ClearSelection();
                                element.Selected = true;
                            } 
                            if (!hitting)
                            {
                                ct.DoDragAll(point);
                            }
                        } 
                    }
                    else if (!hitting)
                    {
                        // The rubber band starts from the raw touch position, not the snapped one,
                        // as a zero-size rectangle in screen coordinates.
                        point.X = touches[0].Position.X;
                        point.Y = touches[0].Position.Y;

                        ct.LastCircuitPoint = point;
                        ct.rubberBandSelect = true;
                        ct.SelArea = new Rectangle(_view.TransformX(point.X), _view.TransformY(point.Y), 0, 0);
                    }

                    break;

                case InteractionMode.Edit:
                    // start wiring mode		
                    Circuit.BeginEdit("Wire");
                    // The hint type comes from the tool currently chosen in the controller.
                    ct.hint_type = Controller.Parameters.getHintType(Controller.CurrentTool);
                    ct.mouseMode = MouseMode.Draw;
                    // little hack to make AddElm work with arbitrary drag direction:
                    ct.mousePost = 0;
                    bool change = true;

                    // correct for dragging to left or upwards:
                    if (point.Y < LastCircuitPoint.Y)
                    {
                        // When the new point lies above the anchor, or level with it and to its
                        // left, the two are exchanged, so the stored anchor is the upper or
                        // leftmost of the pair.
                        int x = LastCircuitPoint.X;
                        int y = LastCircuitPoint.Y;
                        _lastCircuitPoint.X = point.X;
                        _lastCircuitPoint.Y = point.Y;
                        point.X = x;
                        point.Y = y;
                    }
                    else if (point.Y == LastCircuitPoint.Y && point.X < LastCircuitPoint.X)
                    {
                        int x = LastCircuitPoint.X;
                        int y = LastCircuitPoint.Y;
                        _lastCircuitPoint.X = point.X;
                        _lastCircuitPoint.Y = point.Y;
                        point.X = x;
                        point.Y = y;
                    }
                    // AddElm starts the new element at this point; whether it did is read back
                    // from ct.dragging below.
                    ct.AddElm(point);
                    _view.NeedAnalyze();

                    if (!ct.dragging)// no elm added
                    {
                        // With no element started, the anchor's X is set to -1, listeners are told
                        // that wiring ended, and no redraw is requested.
                        _lastCircuitPoint.X = -1;
                        WiringModeEnded?.Invoke(this, null);
                        change = false;
                    }
                    else
                    {
                        ct.DeselectAll(); // so as not to mess up ctrl+click check in mouseDragged
                    }
                    if (change) IsDirty = true;
                    break;

                default:
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TouchesEnded(CanvasTouch[] touches)
        {
            // Also reached from TouchesCancelled, so a cancelled touch is finished the same way as
            // one that ends normally.
            CirSim ct = Circuit;

            switch (_inter)
            {
                case InteractionMode.Move:

                    // A drag or rubber band in progress needs a redraw; mouseUp then finishes it,
                    // and listeners get the selection whatever happened.
                    if (ct.dragging || ct.rubberBandSelect)
                    {
                        IsDirty = true;
                    }

                    ct.mouseUp();

                    OnSelectionChanged();
                    break;

                case InteractionMode.Edit:
                    // A wire is finished only if the touch start began a drag. Its end point is
                    // snapped, the circuit is returned to select mode before mouseUp, and that end
                    // point becomes the next anchor.
                    if (ct.dragging)
                    {
                        var point = new CircuitPoint(touches[0].Position);
                        point = ct.snapGrid(point);
                        ct.dragging = false;
                        ct.hint_type = HintType.hint_none;
                        ct.mouseMode = MouseMode.Select;
                        ct.mouseUp();

                        _lastCircuitPoint.X = point.X;
                        _lastCircuitPoint.Y = point.Y;

                        // The selection is cleared and the edits saved before WiringModeEnded
                        // fires, so listeners see the finished circuit.
                        ClearSelection();
                        SaveEdits();

                        WiringModeEnded?.Invoke(this, null);
                    }
                    // A redraw is requested even when no wire was in progress.
                    IsDirty = true;
                    break;

                default:
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TouchesCancelled(CanvasTouch[] touches)
        {
            TouchesEnded(touches);
        }

        /**
         * Commands.
         */
        [MethodImpl(MethodImplOptions.NoInlining)]
		public void Cut()
		{
			Circuit.CutSelection();
			IsDirty = true;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void Copy()
		{
			// Copy changes nothing on screen, so no redraw is requested.
			Circuit.CopySelection();
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void Duplicate()
		{
			Circuit.DuplicateSelection();
			IsDirty = true;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void Paste()
		{
			// Pasted elements are placed at the last touched grid point.
			Circuit.Paste(LastCircuitPoint);
			IsDirty = true;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void Delete()
		{
			Circuit.DeleteSelection();
			IsDirty = true;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void Select()
		{
			Circuit.ExpandSelection();
			IsDirty = true;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void SelectAll()
		{
			Circuit.SelectAll();
			IsDirty = true;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearSelection()
		{
			Circuit.ClearSelection();
			IsDirty = true;
		}
	}
}
