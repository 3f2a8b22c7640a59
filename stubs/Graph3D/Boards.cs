// Stand-in for the Graph3D library's board drawing and 3D package models (not served here), as a board's
// code calls them: a renderer and a model library that draw nothing and make empty nodes. Sizes and
// bounds keep their values.
using System;
using CoreGraphics;
using SceneKit;
using UIKit;

namespace Graph3D
{
	public struct Vector2i
	{
		public int X, Y;

		public Vector2i (int x, int y) { X = x; Y = y; }
	}

	/// <summary>A span of values, from Min to Max.</summary>
	public struct NBounds
	{
		public double Min, Max;

		public NBounds (double min, double max) { Min = min; Max = max; }
	}

	/// <summary>A pad as the renderer knows it, with the colour of its top.</summary>
	public abstract class PadBase
	{
		public int TopColor { get; set; }
	}

	/// <summary>A shape the renderer hit-tests; V.Tag is the drawing element it came from.</summary>
	public class CollisionPolygon
	{
		public class Vertex
		{
			public object Tag { get; set; }
		}

		public Vertex V { get; } = new Vertex ();
	}

	public class CacheablePixelBrushInfo
	{
		public class Lead
		{
			public static readonly Lead Instance = new Lead ();
		}
	}

	/// <summary>A brush that paints through a function of the board's elements.</summary>
	public class FunctionBrush
	{
		public FunctionBrush (object brushInfo, object board, object predicate, object info) { }
	}

	/// <summary>A brush made only when first painted with.</summary>
	public class DelayedBrush
	{
		public DelayedBrush (FunctionBrush brush) { }
	}

	public static class GnuPlot
	{
		/// <summary>Draws a board's copper, pads and shapes into the context; here nothing is drawn.</summary>
		public static void board (object board, CGContext context, Func<CollisionPolygon, bool> filter, Func<object, bool, int> color,
			bool fill, DelayedBrush brush, UIFont font, float fontSize, object clip, bool mirror, Action<object> spare = null, Action<object> spare2 = null)
		{
		}
	}

	/// <summary>Where a 3D package model stands: its id, geometry, place, turn and scale.</summary>
	public class MaterialNodeInfo
	{
		public MaterialNodeInfo (string id) { Id = id; }

		public string Id { get; }

		public MaterialNodeInfo WithGeo (object geometry) => this;

		public MaterialNodeInfo At (double x, double y, double degrees, bool mirror) => this;

		public MaterialNodeInfo WithScale (double x, double y, double z) => this;
	}

	/// <summary>The 3D model of a package, by the package's name; no models are here.</summary>
	public class GeoPackages
	{
		public GeoPackages (string name) { }

		public object NGeo => null;
	}

	public static class Generator
	{
		public static object BToM (MaterialNodeInfo info) => null;
	}

	public static class Scene
	{
		public static SCNNode New (string id, object model) => new SCNNode { Name = id };

		public static UIBezierPath Transformed (UIBezierPath path, CGAffineTransform transform)
		{
			var p = new UIBezierPath ();
			foreach (var point in path.Points)
				p.Points.Add (transform.TransformPoint (point));
			return p;
		}
	}
}
