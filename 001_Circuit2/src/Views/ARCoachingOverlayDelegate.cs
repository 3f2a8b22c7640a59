/*
 * Forwards the AR coaching overlay's activation and deactivation to the editor controller, holding
 * the controller through a weak reference so this delegate does not keep it alive.
 */
using System;
using ARKit;

namespace Circuit2.Views
{
	/// <summary>
	/// Tells the editor when the AR coaching starts and ends; holds it weakly.
	/// </summary>
	class ARCoachingOverlayDelegate : ARCoachingOverlayViewDelegate
	{
		readonly WeakReference<EditorViewController> controller;

		public ARCoachingOverlayDelegate (EditorViewController controller)
		{
			this.controller = new WeakReference<EditorViewController> (controller);
		}

		public override void WillActivate (ARCoachingOverlayView coachingOverlayView)
		{
			// Once the controller has been collected, TryGetTarget fails and the callback does
			// nothing.
			if (controller.TryGetTarget (out var c))
				c.CoachingOverlayViewWillActivate (coachingOverlayView);
		}

		public override void DidDeactivate (ARCoachingOverlayView coachingOverlayView)
		{
			if (controller.TryGetTarget (out var c))
				c.CoachingOverlayViewDidDeactivate (coachingOverlayView);
		}
	}
}
