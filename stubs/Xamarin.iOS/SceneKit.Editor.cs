// Stand-in for Apple's SceneKit as Xamarin.iOS names it (iOS is not on these machines): what the editor's
// scene uses. Nothing is rendered and no physics runs, but what the app reads back is worked out for real: a
// view projects points through its point of view's camera (perspective or orthographic), and hit tests
// follow a ray or a segment through the nodes' geometry, taken as the geometry's bounding box.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using UIKit;

namespace SceneKit
{
	public class SCNHitTestOptions
	{
		public bool BackFaceCulling { get; set; } = true;
		public bool IgnoreHiddenNodes { get; set; } = true;
		public SCNNode RootNode { get; set; }
	}

	public class SCNHitTestResult : NSObject
	{
		public SCNNode Node { get; internal set; }
		public SCNVector3 WorldCoordinates { get; internal set; }
		public SCNVector3 WorldNormal { get; internal set; }
	}

	public class SCNLookAtConstraint : SCNConstraint
	{
		public static SCNLookAtConstraint Create (SCNNode target) => new SCNLookAtConstraint ();
	}

	[Flags]
	public enum SCNDebugOptions { ShowPhysicsShapes = 1 }

	public class SCNPhysicsContact : NSObject
	{
		public SCNNode NodeA { get; set; }
		public SCNNode NodeB { get; set; }
	}

	public class SCNPhysicsContactEventArgs : EventArgs
	{
		public SCNPhysicsContact Contact { get; }
	}

	public partial class SCNPhysicsWorld
	{
		/// <summary>No physics runs here, so no two bodies ever touch.</summary>
		public event EventHandler<SCNPhysicsContactEventArgs> DidBeginContact;
	}

	public partial class SCNScene
	{
		public NSObject FogColor { get; set; }
	}

	public partial class SCNCamera
	{
		public nfloat BloomIntensity { get; set; }
		public nfloat BloomThreshold { get; set; } = 1;
		public nfloat ExposureOffset { get; set; }
	}

	public partial class SCNNode
	{
		public void LocalRotate (SCNQuaternion rotation) => Orientation = rotation * Orientation;

		/// <summary>The hits along the segment between two points given in this node's coordinates, nearest first.</summary>
		public SCNHitTestResult[] HitTestWithSegment (SCNVector3 pointA, SCNVector3 pointB, SCNHitTestOptions options)
		{
			var w = WorldTransform;
			var a = SCNVector3.TransformPosition (pointA, w);
			var b = SCNVector3.TransformPosition (pointB, w);
			var length = (b - a).Length;
			return length == 0 ? new SCNHitTestResult[0] : HitTestRay (this, a, (b - a) / length, length, options);
		}

		internal static SCNHitTestResult[] HitTestRay (SCNNode root, SCNVector3 origin, SCNVector3 direction, float maxDistance, SCNHitTestOptions options)
		{
			var hits = new List<(float t, SCNHitTestResult r)> ();
			Collect (root, origin, direction, maxDistance, options ?? new SCNHitTestOptions (), hits);
			return hits.OrderBy (h => h.t).Select (h => h.r).ToArray ();
		}

		static void Collect (SCNNode node, SCNVector3 origin, SCNVector3 direction, float maxDistance, SCNHitTestOptions options, List<(float, SCNHitTestResult)> hits)
		{
			if (options.IgnoreHiddenNodes && node.Hidden)
				return;
			SCNVector3 min = SCNVector3.Zero, max = SCNVector3.Zero;
			if (node.Geometry != null && node.GetBoundingBox (ref min, ref max)) {
				var toWorld = node.WorldTransform;
				var toLocal = SCNMatrix4.Invert (toWorld);
				var o = SCNVector3.TransformPosition (origin, toLocal);
				var d = SCNVector3.TransformVector (direction, toLocal);
				if (RayBox (o, d, min, max, out var tl, out var normal)) {
					var local = o + d * tl;
					var world = SCNVector3.TransformPosition (local, toWorld);
					var t = (world - origin).Length;
					if (t <= maxDistance) {
						var wn = SCNVector3.TransformVector (normal, toWorld);
						hits.Add ((t, new SCNHitTestResult {
							Node = node, WorldCoordinates = world, WorldNormal = wn.Length > 0 ? wn / wn.Length : wn,
						}));
					}
				}
			}
			foreach (var c in node.ChildNodes)
				Collect (c, origin, direction, maxDistance, options, hits);
		}

		/// <summary>Where the ray first meets the box (a flat box is met on its plane), with the face's normal.</summary>
		static bool RayBox (SCNVector3 o, SCNVector3 d, SCNVector3 min, SCNVector3 max, out float t, out SCNVector3 normal)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			normal = SCNVector3.Zero;
			t = 0;
			float[] os = { o.X, o.Y, o.Z }, ds = { d.X, d.Y, d.Z }, mins = { min.X, min.Y, min.Z }, maxs = { max.X, max.Y, max.Z };
			var axis = -1;
			var sign = 1f;
			for (var i = 0; i < 3; i++) {
				if (Math.Abs (ds[i]) < 1e-12f) {
					if (os[i] < mins[i] - 1e-6f || os[i] > maxs[i] + 1e-6f)
						return false;
					continue;
				}
				var t1 = (mins[i] - os[i]) / ds[i];
				var t2 = (maxs[i] - os[i]) / ds[i];
				var s = -1f;
				if (t1 > t2) {
					(t1, t2) = (t2, t1);
					s = 1f;
				}
				if (t1 > tmin) {
					tmin = t1;
					axis = i;
					sign = s;
				}
				tmax = Math.Min (tmax, t2);
			}
			if (tmax < tmin || tmax < 0)
				return false;
			t = tmin >= 0 ? tmin : tmax;
			if (axis >= 0)
				normal = new SCNVector3 (axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
			return true;
		}
	}

	/// <summary>
	/// Projection through the point of view's camera: view points run right and down from the view's top left,
	/// and the depth runs from 0 at the camera's near plane to 1 at its far plane.
	/// </summary>
	public partial class SCNView
	{
		public SCNDebugOptions DebugOptions { get; set; }

		public SCNVector3 ProjectPoint (SCNVector3 point)
		{
			var eye = PointOfView;
			if (eye == null)
				return SCNVector3.Zero;
			var cam = eye.Camera ?? new SCNCamera ();
			var c = SCNVector3.TransformPosition (point, SCNMatrix4.Invert (eye.WorldTransform));
			var (w, h) = ((float) Bounds.Width, (float) Bounds.Height);
			float x, y;
			if (cam.UsesOrthographicProjection) {
				var s = (float) cam.OrthographicScale;
				x = c.X / (s * w / h);
				y = c.Y / s;
			}
			else {
				var f = (float) Math.Tan (cam.FieldOfView * Math.PI / 360);
				var depth = Math.Max (-c.Z, 1e-6f);
				x = c.X / depth / f / (w / h);
				y = c.Y / depth / f;
			}
			var z = (float) ((-c.Z - cam.ZNear) / (cam.ZFar - cam.ZNear));
			return new SCNVector3 ((x + 1) / 2 * w, (1 - y) / 2 * h, z);
		}

		public SCNVector3 UnprojectPoint (SCNVector3 point)
		{
			var eye = PointOfView;
			if (eye == null)
				return SCNVector3.Zero;
			var cam = eye.Camera ?? new SCNCamera ();
			var (w, h) = ((float) Bounds.Width, (float) Bounds.Height);
			var x = point.X / w * 2 - 1;
			var y = 1 - point.Y / h * 2;
			var depth = (float) (cam.ZNear + point.Z * (cam.ZFar - cam.ZNear));
			SCNVector3 c;
			if (cam.UsesOrthographicProjection) {
				var s = (float) cam.OrthographicScale;
				c = new SCNVector3 (x * s * w / h, y * s, -depth);
			}
			else {
				var f = (float) Math.Tan (cam.FieldOfView * Math.PI / 360);
				c = new SCNVector3 (x * f * (w / h) * depth, y * f * depth, -depth);
			}
			return SCNVector3.TransformPosition (c, eye.WorldTransform);
		}

		/// <summary>What lies under the view point, nearest first: up to the camera's far plane, or all of the scene
		/// where the camera adjusts its range to the scene.</summary>
		public SCNHitTestResult[] HitTest (CGPoint point, SCNHitTestOptions options)
		{
			if (Scene == null || PointOfView == null)
				return new SCNHitTestResult[0];
			var near = UnprojectPoint (new SCNVector3 ((float) point.X, (float) point.Y, 0));
			var far = UnprojectPoint (new SCNVector3 ((float) point.X, (float) point.Y, 1));
			var length = (far - near).Length;
			var range = PointOfView.Camera?.AutomaticallyAdjustsZRange == true ? float.MaxValue : length;
			return SCNNode.HitTestRay (options?.RootNode ?? Scene.RootNode, near, (far - near) / length, range, options);
		}

		/// <summary>Nothing is rendered, so the snapshot is an image with nothing in it.</summary>
		public UIImage Snapshot () => new UIImage ();
	}
}

namespace SceneKit
{
	/// <summary>Text as geometry: it keeps its string and font; its box is its container's frame, or its string measured at 0.6 em a character.</summary>
	public class SCNText : SCNGeometry
	{
		public static SCNText Create (NSObject str, nfloat extrusionDepth) => new SCNText { String = str, ExtrusionDepth = extrusionDepth };

		public NSObject String { get; set; }

		public nfloat ExtrusionDepth { get; set; }

		public UIFont Font { get; set; } = UIFont.FromName ("Helvetica", 36);

		public string AlignmentMode { get; set; }

		public CGRect ContainerFrame { get; set; }

		protected override bool GetShapeBoundingBox (ref SCNVector3 min, ref SCNVector3 max)
		{
			var frame = ContainerFrame;
			if (frame.IsEmpty) {
				var size = (float) Font.PointSize;
				frame = new CGRect (0, 0, (String?.ToString () ?? "").Length * size * 0.6, size);
			}
			min = new SCNVector3 ((float) frame.X, (float) frame.Y, 0);
			max = new SCNVector3 ((float) frame.Right, (float) frame.Bottom, (float) ExtrusionDepth);
			return true;
		}
	}
}
