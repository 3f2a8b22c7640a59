/*
 * Base for the touch modes. Each handler does nothing unless a mode overrides it. The view is held
 * through a weak reference, so View returns null once the view has been collected.
 */
using System;
using CrossGraphics;

namespace Circuit
{
	public abstract class InteractionMode
	{
		WeakReference<ICircuitView> weakView;

		public ICircuitView View {
			get {
				ICircuitView view;
				return weakView != null && weakView.TryGetTarget (out view) ? view : null;
			}
		}
		protected const float HitTestSize = 20;

		protected InteractionMode (ICircuitView view)
		{
			weakView = new WeakReference<ICircuitView> (view);
		}

		public virtual void Draw (CirSim circuit, IGraphics g, float pointsPerInch)
		{
		}

		public virtual bool DelaysContentTouches {
			get { return false; }
		}

		public virtual void TouchesBegan (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
		{
		}

		public virtual void TouchesMoved (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
		{
		}

		public virtual void TouchesCancelled (CirSim circuit, CanvasTouch[] touches)
		{
		}

		public virtual void TouchesEnded (CirSim circuit, CanvasTouch[] touches)
		{
		}

		/// <summary>
		/// A circuit coordinate on the circuit's grid.
		/// </summary>
		protected static int SetGridX (int x, CirSim circuit)
		{
			// Snaps one axis at a time: the other coordinate is passed as 0 and only this axis is
			// read back.
			return circuit.snapGrid (new CircuitPoint (x, 0)).X;
		}

		protected static int SetGridY (int y, CirSim circuit)
		{
			return circuit.snapGrid (new CircuitPoint (0, y)).Y;
		}
	}
}
