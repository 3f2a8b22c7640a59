using System;
using System.Linq;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;

namespace Circuit2.Elements
{
	/// <summary>
	/// A connection as a touch meets it: a connector at each end, and its middle.
	/// </summary>
	public abstract partial class Connection
	{
		Element[] parts;

		[JsonIgnore]
		[InspectorIgnore]
		public Element[] Parts => parts ?? (parts = new Element[] { new Wire.Connector(this, 0), new Wire.Middle(this), new Wire.Connector(this, 1) });

		/// <summary>
		/// A world point in the connection's own coordinates.
		/// </summary>
		public SCNVector3 WorldToElement(SCNVector3 worldPosition) => Node.ConvertPositionFromNode(worldPosition, null);

		/// <summary>
		/// Where the segment between two points of the connection's coordinates first meets it: the
		/// part met (a connector within a fifth of the length from its end, else the middle), how far
		/// along from the start it is (0 to 1), and the hit itself. Null when it misses.
		/// </summary>
		public Tuple<Element, float, SCNHitTestResult> FindTouchedModel(SCNVector3 from, SCNVector3 to)
		{
			var hit = Node.HitTestWithSegment(from, to, new SCNHitTestOptions { BackFaceCulling = false }).FirstOrDefault();
			if (hit == null)
			{
				return null;
			}
			var a = ActiveStartPort?.Node.WorldPosition ?? Node.WorldPosition;
			var b = ActiveEndPort?.Node.WorldPosition ?? Node.WorldPosition;
			var ab = b - a;
			var len2 = SCNVector3.Dot(ab, ab);
			var t = len2 > 0 ? Math.Clamp(SCNVector3.Dot(hit.WorldCoordinates - a, ab) / len2, 0, 1) : 0.5f;
			var part = t < 0.2f ? Parts[0] : t > 0.8f ? Parts[2] : Parts[1];
			return Tuple.Create(part, t, hit);
		}
	}

	public partial class Wire
	{
		/// <summary>
		/// The end of a connection at one of its ports.
		/// </summary>
		public class Connector : Element
		{
			public Connection Connection { get; }

			/// <summary>
			/// 0 at the start port, 1 at the end port.
			/// </summary>
			public int End { get; }

			public Connector(Connection connection, int end)
			{
				Connection = connection;
				End = end;
			}
		}

		/// <summary>
		/// The stretch of a connection between its connectors.
		/// </summary>
		public class Middle : Element
		{
			public Connection Connection { get; }

			public Middle(Connection connection)
			{
				Connection = connection;
			}
		}
	}
}
