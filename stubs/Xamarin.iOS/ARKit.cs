// Stand-in for Apple's ARKit as Xamarin.iOS names it (no camera or AR session on these machines): the
// configurations keep their settings and a session keeps the one it runs; no anchors are ever found and
// the coaching overlay never activates.
using System;
using CoreGraphics;
using Foundation;
using SceneKit;
using UIKit;

namespace ARKit
{
	public enum ARWorldAlignment { Gravity }

	[Flags]
	public enum ARPlaneDetection { Horizontal = 1, Vertical = 2 }

	[Flags]
	public enum ARSessionRunOptions { None = 0, ResetTracking = 1, RemoveExistingAnchors = 2 }

	[Flags]
	public enum ARSCNDebugOptions { ShowWorldOrigin = 1 << 31 }

	public enum ARCoachingGoal { AnyPlane }

	public class ARConfiguration : NSObject
	{
		public bool LightEstimationEnabled { get; set; }

		public ARWorldAlignment WorldAlignment { get; set; }

		public NSObject Copy () => (NSObject) MemberwiseClone ();
	}

	public class ARWorldTrackingConfiguration : ARConfiguration
	{
		/// <summary>
		/// Always false in this stub, whereas ARKit answers for the device it runs on.
		/// </summary>
		public static bool SupportsUserFaceTracking => false;

		public bool AutoFocusEnabled { get; set; }

		public ARPlaneDetection PlaneDetection { get; set; }
	}

	public class ARSession : NSObject
	{
		public ARConfiguration Configuration { get; private set; }

		public void Run (ARConfiguration configuration) => Run (configuration, ARSessionRunOptions.None);

		/// <summary>
		/// The options are ignored here, unlike ARKit, where ResetTracking and
		/// RemoveExistingAnchors restart tracking and drop anchors.
		/// </summary>
		public void Run (ARConfiguration configuration, ARSessionRunOptions options) => Configuration = configuration;

		public void Pause () { }
	}

	public class ARAnchor : NSObject
	{
	}

	public class ARPlaneAnchor : ARAnchor
	{
		public SCNVector3 Extent { get; set; }
	}

	public class ARSCNViewDelegate : NSObject
	{
		public virtual void DidAddNode (ISCNSceneRenderer renderer, SCNNode node, ARAnchor anchor) { }
	}

	public class ARSCNView : SCNView
	{
		public ARSession Session { get; } = new ARSession ();

		public ARSCNViewDelegate Delegate { get; set; }

		public new ARSCNDebugOptions DebugOptions { get; set; }
	}

	public class ARCoachingOverlayViewDelegate : NSObject
	{
		public virtual void WillActivate (ARCoachingOverlayView coachingOverlayView) { }

		public virtual void DidDeactivate (ARCoachingOverlayView coachingOverlayView) { }
	}

	public class ARCoachingOverlayView : UIView
	{
		public ARSession Session { get; set; }

		public ARCoachingGoal GoalType { get; set; }

		public bool ActivatesAutomatically { get; set; }

		public ARCoachingOverlayViewDelegate Delegate { get; set; }
	}
}
