using SceneKit;
using UIKit;

namespace Circuit2.Elements
{
	/// <summary>
	/// Physical is 0 and therefore the default value.
	/// </summary>
	public class ConnectionType
	{
		readonly int kind;

		ConnectionType(int kind, int postCount, double conductance, UIColor wireColor)
		{
			this.kind = kind;
			PostCount = postCount;
			Conductance = conductance;
			WireColor = wireColor;
		}

		/// <summary>
		/// Each read gives a new instance, as a connection keeps its own colour and joint frame.
		/// </summary>
		public static ConnectionType Physical => new ConnectionType(0, 0, 0, UIColor.Gray);
		public static ConnectionType Electrical => new ConnectionType(1, 1, 1e6, UIColor.Red);
		public static ConnectionType Handle => new ConnectionType(2, 0, 0, UIColor.Gray);
		public static ConnectionType Wireless => new ConnectionType(3, 1, 1e6, UIColor.Clear);
		public static ConnectionType Hinge => new ConnectionType(4, 0, 0, UIColor.Gray);

		/// <summary>
		/// How many conductances a connection stamps between its two nets.
		/// </summary>
		public int PostCount { get; }

		/// <summary>
		/// In siemens.
		/// </summary>
		public double Conductance { get; }

		public UIColor WireColor { get; set; }

		/// <summary>
		/// A joint's frame, axis and the anchor on its end element.
		/// </summary>
		public SCNMatrix4 Origin { get; set; } = SCNMatrix4.Identity;
		public SCNVector3 Axis { get; set; } = SCNVector3.UnitZ;
		public SCNVector3 EndAnchor { get; set; }

		/// <summary>
		/// The material of a wire of this kind in the colour, shining while current dots show.
		/// </summary>
		public SCNMaterial WireMaterial(UIColor color, bool dots)
		{
			var m = SCNMaterial.Create();
			m.Diffuse.Contents = color ?? WireColor;
			m.Specular.Contents = WireColor;
			m.Emission.Contents = dots ? UIColor.White : UIColor.Black;
			m.LightingModelName = SCNLightingModel.Blinn;
			return m;
		}

		public static bool operator ==(ConnectionType a, ConnectionType b) => a?.kind == b?.kind;
		public static bool operator !=(ConnectionType a, ConnectionType b) => !(a == b);
		public override bool Equals(object obj) => obj is ConnectionType t && t.kind == kind;
		public override int GetHashCode() => kind;
	}
}
