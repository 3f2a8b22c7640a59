/*
 * A view that hands its drawing and touch handling to subscribers through events instead of
 * subclasses. Each redraw raises Drawing with the view size and the rectangle to repaint. Each
 * layout pass raises SizeChanged and then asks for a full redraw, so handlers can drop anything
 * sized for the old bounds. Each touch override first passes the event to the base view and then
 * raises the matching event with one touch from the set.
 */
using UIKit;
using CoreGraphics;
using System;
using Foundation;
using NGraphics;

namespace Circuit2.UI
{
	public class CanvasView : UIView
	{
		public event EventHandler<DrawingEventArgs> Drawing;
		public event EventHandler SizeChanged;

		public event EventHandler<TouchEventArgs> TouchBegan;
		public event EventHandler<TouchEventArgs> TouchMoved;
		public event EventHandler<TouchEventArgs> TouchCancelled;
		public event EventHandler<TouchEventArgs> TouchEnded;

		public Size ContentSize { set; get; }

		#region UIView

		public override bool CanBecomeFirstResponder => true;

		public override void Draw (CGRect rect)
		{
			base.Draw (rect);

			// Handlers receive the whole view size together with the region that needs repainting.
			OnDrawing (Frame.Size, rect);
		}

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();

			if (SizeChanged != null) {
				SizeChanged (this, EventArgs.Empty);
			}

			// Layout may have changed the size, so the whole view is redrawn after SizeChanged
			// listeners have reacted.
			SetNeedsDraw ();
		}

		protected virtual void OnDrawing (CGSize size, CGRect dirtyRect)
		{
			if (Drawing != null) {
				Drawing (this, new DrawingEventArgs (size, dirtyRect));
			}
		}

		#endregion

		public void SetNeedsDraw ()
		{
			SetNeedsDisplay ();
		}

		public void SetNeedsDraw (CGRect dirtyRect)
		{
			// Only this rectangle is invalidated, and UIKit then passes it to Draw as the dirty
			// rect.
			SetNeedsDisplayInRect (dirtyRect);
		}

		#region User Events

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			base.TouchesBegan (touches, evt);
			if (TouchBegan != null) {
				// AnyObject picks one touch from the set, so when several fingers move at once
				// only one of them is reported.
				var obj = touches.AnyObject;
				var e = new TouchEventArgs (evt, (UITouch)obj);
				TouchBegan (this, e);
			}
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			base.TouchesMoved (touches, evt);
			if (TouchMoved != null) {
				var obj = touches.AnyObject;
				var e = new TouchEventArgs (evt, (UITouch)obj);
				TouchMoved (this, e);
			}
		}

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			base.TouchesEnded (touches, evt);
			if (TouchEnded != null) {
				var obj = touches.AnyObject;
				var e = new TouchEventArgs (evt, (UITouch)obj);
				TouchEnded (this, e);
			}
		}


		public override void TouchesCancelled (NSSet touches, UIEvent evt)
		{
			base.TouchesCancelled (touches, evt);
			if (TouchCancelled != null) {
				var obj = touches.AnyObject;
				var e = new TouchEventArgs (evt, (UITouch)obj);
				TouchCancelled (this, e);
			}
		}

		#endregion
	}
}
