using System;
using System.Linq;
using SceneKit;
using UIKit;

namespace Circuit2.Elements
{
	public partial class Connection
	{
		/// <summary>
		/// Distance between current dots along a connection, in world units.
		/// </summary>
		const double DotSeparation = 0.5;

		SCNNode pulsorNode;

		/// <summary>
		/// The conductance the connection stamps between its nets, all its posts together.
		/// </summary>
		public override double Conductance => connectionType.Conductance * connectionType.PostCount;

		/// <summary>
		/// The glowing node at the connection's middle control point.
		/// </summary>
		SCNNode PulsorNode {
			get {
				if (pulsorNode == null) {
					pulsorNode = SCNNode.FromGeometry (SCNSphere.Create (Radius * 1.5f));
					nodes [16].AddChildNode (pulsorNode);
				}
				return pulsorNode;
			}
		}

		/// <summary>
		/// The points of the curve through the control nodes, in the space the matrix maps them to.
		/// </summary>
		static SCNVector3[] BuildBezierCurve (SCNCurveType type, SCNMatrix4 transform, SCNNode[] controlNodes)
		{
			var inverse = SCNMatrix4.Invert (transform);
			return controlNodes.Select (n => SCNVector3.TransformPosition (n.Position, inverse)).ToArray ();
		}

		static SCNMatrix4 ConvertToMatrix (SCNMatrix4 matrix) => matrix;

		/// <summary>
		/// The point one unit out from p in the direction theta on the ground plane.
		/// </summary>
		static SCNVector3 OneUnitOut (SCNVector3 p, double theta) => p + new SCNVector3 ((float)Math.Cos (theta), 0, (float)Math.Sin (theta));

		/// <summary>
		/// The squared distance between two points.
		/// </summary>
		static double DistanceSquared (SCNVector3 a, SCNVector3 b) => (a - b).LengthSquared;

		/// <summary>
		/// A hinge keeps its middle control point halfway between its ends.
		/// </summary>
		void UpdateControlPoint ()
		{
			nodes [16].Position = (start.Element.PositionNode.Position + end.Element.PositionNode.Position) / 2;
		}
	}

	public enum SCNCurveType
	{
		Bezier,
	}

	/// <summary>
	/// A curve made of segments, each a run of points.
	/// </summary>
	public class SCNHermiteCurve
	{
		public readonly SCNVector3[][] Segments;

		public SCNHermiteCurve (SCNVector3[][] segments)
		{
			Segments = segments;
		}

		public SCNVector3[] Points => Segments.SelectMany (s => s).ToArray ();
	}

	/// <summary>
	/// The line of a wire along its curve.
	/// </summary>
	public static class WireGeometry
	{
		public static SCNGeometry GeometryWithCurve (SCNHermiteCurve curve)
		{
			var points = curve.Points;
			var indices = Enumerable.Range (0, Math.Max (0, points.Length - 1)).SelectMany (i => new[] { (short)i, (short)(i + 1) }).ToArray ();
			var bytes = new byte[indices.Length * 2];
			Buffer.BlockCopy (indices, 0, bytes, 0, bytes.Length);
			return SCNGeometry.Create (new[] { SCNGeometrySource.FromVertices (points) },
				new[] { SCNGeometryElement.FromData (Foundation.NSData.FromArray (bytes), SCNGeometryPrimitiveType.Line, indices.Length / 2, 2) });
		}
	}

	/// <summary>
	/// The current dots of a wire: points along its curve, DotSeparation apart from offset on.
	/// </summary>
	public static class DotGeometry
	{
		public static SCNGeometry GeometryWithCurve (SCNHermiteCurve curve, double scale, double offset, float totalLength)
		{
			var points = curve.Points;
			var dots = new System.Collections.Generic.List<SCNVector3> ();
			double along = 0, next = offset;
			for (var i = 1; i < points.Length; i++) {
				var seg = (points [i] - points [i - 1]).Length;
				while (seg > 0 && next <= along + seg) {
					dots.Add (SCNVector3.Lerp (points [i - 1], points [i], (float)((next - along) / seg)));
					next += DotSeparation;
				}
				along += seg;
			}
			return SCNGeometry.Create (new[] { SCNGeometrySource.FromVertices (dots.ToArray ()) },
				new[] { SCNGeometryElement.FromData (Foundation.NSData.FromArray (new byte[0]), SCNGeometryPrimitiveType.Point, dots.Count, 2) });
		}

		const double DotSeparation = 0.5;
	}
}
