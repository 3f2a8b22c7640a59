/*
 * Tracks one wiring touch. TouchesBegan snaps the touch to the grid, sets the selected post,
 * starts a stroke and clears the selection. TouchesMoved follows that touch and updates the
 * selected post when it reaches a new grid point. EndWiring calls WirePress, clears the wiring
 * state and flags the circuit for analysis. TouchesMoved calls EndWiring on the first move unless
 * ContinueAfterTouchEnded is set. Draw marks every element's posts and the stroke points in cyan.
 */
using CrossGraphics;
using System;
using System.Collections.Generic;
using Circuit.Elements;

namespace Circuit
{
	public partial class WiringMode : InteractionMode
	{
		class Stroke
		{
			public readonly List<CircuitPoint> Points;

			public Stroke ()
			{
				Points = new List<CircuitPoint> ();
			}
		}

		public WiringMode (ICircuitView view)
			: base (view)
		{
			_strokes = new List<Stroke> ();
		}

		CircuitPoint _lastPoint;
		bool _goodHit;

		List<Stroke> _strokes;

		public bool ContinueAfterTouchEnded { set; get; }

		nint _wiringTouch;

		public bool Wired { get; private set; }

		bool _wiring;

		public bool GoodHit {
			get { return _goodHit; }
		}

		/// <summary>
		/// While a wire is in progress, the view holds back touches meant for content.
		/// </summary>
		public override bool DelaysContentTouches {
			get { return _wiring; }
		}

		public override void TouchesBegan (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
		{
			// A single touch starts a wire when no wire is in progress or no touch handle is held.
			// Any other touch pattern ends the current wiring.
			if (touches.Length == 1 && (_wiringTouch == 0 || !_wiring)) {
				var point = circuit.View.AdjustLocationForSize (touches [0].Location);

				// Circuit units measured from the view's center, truncated, then snapped to the
				// grid.
				var x = (int)((point.X - circuit.View.Bounds.Width / 2) / circuit.TransformScale);
				var y = (int)((point.Y - circuit.View.Bounds.Height / 2) / circuit.TransformScale);

				var adjH = SetGridX (x, circuit);
				var adjV = SetGridY (y, circuit);

				// selectedPost is replaced only when the snapped point differs, so a touch on the
				// same grid point keeps the existing object.
				if (circuit.selectedPost == null || adjH != circuit.selectedPost.X || adjV != circuit.selectedPost.Y) {
					circuit.selectedPost = new CircuitPoint (adjH, adjV);
				}

				Wired = false;
				_wiring = true;
				_goodHit = false;
				_wiringTouch = touches [0].Handle;

				_lastPoint = new CircuitPoint (adjH, adjV);

				_strokes.Clear ();
				var stroke = new Stroke ();
				stroke.Points.Add (_lastPoint);
				_strokes.Add (stroke);

				circuit.ClearSelection ();
				circuit.SetNeedsAnalysis ();
				return;
			}

			Wired = false;

			EndWiring (circuit);
		}
		List<CircuitPoint> lastAutoRoutePoints;

		public override void TouchesMoved (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
		{
			// Follows the move when it comes from the wiring touch, or from any single touch while
			// wiring if content touches are not being delayed.
			if (touches.Length == 1 && ((!DelaysContentTouches && _wiring) || _wiringTouch.Equals (touches [0].Handle))) {
				var appBounds = circuit.View.Bounds;
				var touch = touches [0];
				var gridMinLoca = 0.5 * circuit.TransformScale;
				// Ignores moves within half a circuit unit, in screen terms, of the starting
				// point. At scale 10, the touch must leave a square reaching 5 units to each side.
				if (Math.Abs (_lastPoint.X * circuit.TransformScale + appBounds.Width / 2 - touch.Location.X) < gridMinLoca && Math.Abs (_lastPoint.Y * circuit.TransformScale + appBounds.Height / 2 - touch.Location.Y) < gridMinLoca) {
					return;
				}
				var point = circuit.View.AdjustLocationForSize (touch.Location);
				var x = (int)((point.X - appBounds.Width / 2 + 0.5) / circuit.TransformScale);
				var y = (int)((point.Y - appBounds.Height / 2 + 0.5) / circuit.TransformScale);

				var adjH = SetGridX (x, circuit);
				var adjV = SetGridY (y, circuit);

				if (circuit.selectedPost == null || adjH != circuit.selectedPost.X || adjV != circuit.selectedPost.Y) {
					circuit.selectedPost = new CircuitPoint (adjH, adjV);
					// Switch bounds are rechecked only when the selected post changes.
					circuit.ProcessSwitchBounds (touch);
				}
				_goodHit = true;

			}

			// Without ContinueAfterTouchEnded, the first move ends the wiring, and Wired takes
			// EndWiring's result, which is always true.
			if (_wiring) {
				if (!ContinueAfterTouchEnded)
					Wired = EndWiring (circuit);
			} else {
				Wired = false;
			}
		}
		public override void TouchesCancelled (CirSim circuit, CanvasTouch[] touches)
		{
			base.TouchesCancelled (circuit, touches);
			Wired = EndWiring (circuit);
		}

		#region Drawing
		public override void Draw (CirSim circuit, IGraphics g, float pointsPerInch)
		{
			g.SetStroke (System.Drawing.Color.Cyan.ToXFColor (), 1);

			foreach (var ce in circuit.Elements) {
				// Each element's posts are drawn in a transform rebuilt from the view's center and
				// TransformScale. The saved transform is restored after each element.
				var t = g.CircuitTransform;

				g.Scale (circuit.TransformScaleInverted, circuit.TransformScaleInverted);
				g.Translate (circuit.View.Bounds.Width / 2, circuit.View.Bounds.Height / 2);
				g.Scale (circuit.TransformScale, circuit.TransformScale);

				ce.drawPost (g, ce.x, ce.y, true, false);
				ce.drawPost (g, ce.x2, ce.y2, true, false);

				g.CircuitTransform = t;
			}

			g.SetFillStroke (System.Drawing.Color.Cyan.ToXFColor (), System.Drawing.Color.Transparent.ToXFColor (), 1);
			for (var i = 0; i < _strokes.Count; i++) {
				var stroke = _strokes [i];

				for (int j = 0; j < stroke.Points.Count; ++j) {
					var point = stroke.Points [j];
					var circPoint = circuit.ToTransformSpace (point);

					g.DrawOval (circPoint.X, circPoint.Y, 2, 2);
				}
			}
		}
		#endregion


		#region Helpers
		bool EndWiring (CirSim circuit)
		{
			// The circuit transform is saved here and put back after WirePress. The wiring state
			// is cleared only when a wire is in progress.
			var t = circuit.Transform;

			if (_wiring) {
				circuit.WirePress ();

				_wiring = false;
				_wiringTouch = 0;

				circuit.SetNeedsAnalysis ();

				circuit.ProcessSwitchBounds ();
			}

			circuit.Transform = t;

			return true;
		}
		#endregion
	}

	public static class AppEx
	{
		public static void Bounce (this IApp app, TimeSpan sleep, Action action)
		{
			// Queues the action on the UI thread, where it runs only if the app is visible at that
			// moment.
			app.DispatchOnUIThread (() => {
				if (app.Visible) {
					action ();
				}
			});
		}
	}
}
