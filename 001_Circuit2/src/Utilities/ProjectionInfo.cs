/*
 * Holds the point of view, the camera, the view bounds and whether the view is flipped, together
 * as one value used to project the scene into the view.
 */
using SceneKit;
using OpenTK;
using CoreGraphics;

namespace Circuit2.Utilities
{
	public readonly struct ProjectionInfo
	{
		public ProjectionInfo(SCNNode pov, SCNCamera camera, CGRect viewBounds, bool viewIsFlipped)
		{
			Pov = pov;
			Camera = camera;
			ViewBounds = viewBounds;
			ViewIsFlipped = viewIsFlipped;
		}

		public readonly SCNNode Pov;
		public readonly SCNCamera Camera;
		public readonly CGRect ViewBounds;
		public readonly bool ViewIsFlipped;
	}
}
