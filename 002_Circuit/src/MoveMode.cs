/*
 * Adds two-finger panning and zooming on top of the editing mode. Touches are tracked by handle in
 * activeTouches, and single-finger touches go to the editing handlers. With two fingers down, the
 * change in distance between them decides the gesture: a change under 15 scrolls the view by the
 * shift of their midpoint, and a larger one zooms by the ratio of the distances. Both gestures
 * need a view that can both scroll and zoom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CrossGraphics;

namespace Circuit
{
	public class MoveMode : EditingMode
	{
		IScrollableCircuitView _moveView;
		bool canScroll, isScrolling;

		IZoomableCircuitView _zoomView;
		bool canZoom, isZooming;

		Dictionary<nint, CanvasTouch> activeTouches;
		double zoomD, zoomStart;

		public MoveMode (ICircuitView view)
			: base (view)
		{
			// The view pans and zooms itself where it can.
			_moveView = view as IScrollableCircuitView;
			_zoomView = view as IZoomableCircuitView;
		}

		#region TouchableView methods

		public override void TouchesBegan (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
		{
			if (activeTouches == null) {
				activeTouches = new Dictionary<nint, CanvasTouch> ();
			}

			foreach (var touch in touches) {
				activeTouches [touch.Handle] = touch;
			}

			var numActiveTouches = activeTouches.Count;

			if (numActiveTouches == 1) {
				base.TouchesBegan (circuit, touches, keys);
			}

			if (_moveView != null && _zoomView != null) {

				// A new touch ends a running gesture unless exactly two touches are down. A zoom
				// whose distance never changed selects every element instead.
				if (canScroll) {
					if (activeTouches.Count != 2) {
						_moveView.EndScrolling ();
					}

					canScroll = false;
				}

				if (canZoom) {
					if (activeTouches.Count != 2) {
						_zoomView.EndZooming ();
						if (zoomD == zoomStart) {
							circuit.SelectAll ();
						}
					}

					canZoom = false;
					isZooming = false;
				}

				if (numActiveTouches == 0) {
					canScroll = false;
					isScrolling = false;
				}
				else if (numActiveTouches == 2) {
					canScroll = true;
					isScrolling = false;

					var allTouches = activeTouches.Values.ToArray ();

					var p1 = allTouches [0].Location;
					var p2 = allTouches [1].Location;

					var di = (p1.X - p2.X) * (p1.X - p2.X) +
						     (p1.Y - p2.Y) * (p1.Y - p2.Y);

					// The starting distance is kept twice: zoomStart for the select-all check, and
					// zoomD as the base for each zoom step.
					zoomStart = zoomD = Math.Sqrt (di);

					canZoom = true;
					isZooming = false;
				}
			}
		}

		public override void TouchesMoved (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
		{
			var count = touches.Length;
			var numActiveTouches = activeTouches.Count;

			// Single-finger moves reach the editing handlers while at most two touches are down.
			if (count == 1 && numActiveTouches <= 2) {
				base.TouchesMoved (circuit, touches, keys);
			}

			if ((canScroll || canZoom) && _moveView != null && _zoomView != null) {
				if (touches.Length == 2 && activeTouches.Count == 2) {

					foreach (var touch in touches) {
						activeTouches [touch.Handle] = touch;
					}

					var allTouches = activeTouches.Values.ToArray ();

					var p1 = allTouches [0].Location;
					var p2 = allTouches [1].Location;

					var t0 = allTouches [0].PreviousLocation;
					var t1 = allTouches [1].PreviousLocation;

					var di = (p1.X - p2.X) * (p1.X - p2.X) +
						     (p1.Y - p2.Y) * (p1.Y - p2.Y);

					var d0 = Math.Sqrt (di);

					// Once a gesture turns into scrolling or zooming, it stays that way. Before
					// then, a change under 15 from the zoom base counts as a pan. Fingers at (0,0)
					// and (10,0) moving to (4,2) and (14,2) pan by (4,2).
					if (isScrolling || (!isZooming && Math.Abs (d0 - zoomD) < 15)) {
						isScrolling = true;

						var panX = ((p1.X + p2.X) - (t0.X + t1.X)) / 2;
						var panY = ((p1.Y + p2.Y) - (t0.Y + t1.Y)) / 2;

						_moveView.Scroll ((float)panX, (float)panY);
					}
					else {
						isZooming = true;

						// Each zoom step is relative to the last one: going from 100 to 120 apart
						// gives 1.2, centred on the previous midpoint, and 120 becomes the new
						// base.
						var scaleBy = (float)(d0 / zoomD);

						var sx = (t0.X + t1.X) * .5;
						var sy = (t0.Y + t1.Y) * .5;
						_zoomView.ZoomBy (scaleBy, new PointF ((float)sx, (float)sy));

						zoomD = d0;
					}
				}
				else {
					// Any other count of moving touches stops both gestures until two touches
					// begin again.
					canScroll = false;
					canZoom = false;
				}
			}
		}

		/// <summary>
		/// A lifted finger ends its editing and leaves the gesture; the gesture itself ends when
		/// the next touch begins with other than two fingers down.
		/// </summary>
		public override void TouchesEnded (CirSim circuit, CanvasTouch[] touches)
		{
			if (activeTouches != null && activeTouches.Count <= 1)
				base.TouchesEnded (circuit, touches);

			foreach (var touch in touches) {
				activeTouches?.Remove (touch.Handle);
			}
		}

		public override void TouchesCancelled (CirSim circuit, CanvasTouch[] touches)
		{
			base.TouchesCancelled (circuit, touches);

			foreach (var touch in touches) {
				activeTouches.Remove (touch.Handle);
			}

			if (_moveView != null && _zoomView != null) {
				canScroll = false;
				canZoom = false;
			}
		}
		#endregion
	}

}
