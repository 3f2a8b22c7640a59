/*
 * Describes a wheel as a box sized by its width and radius, with one port on its side and a
 * texture chosen from its proportions. Setting Width or Radius moves the port first and then
 * rebuilds the geometry and the material, so all three follow the new size.
 */
using System;
using SceneKit;
using CircuitTouchLib;
using Circuit2.Utilities;
using Metal;

namespace Circuit2.Elements.Geometries {
	public sealed class Wheel : GeometryBase {
		double width = 40, radius = 20;

		public double Width {
			get => width;
			set {
				width = value;
				SetPorts();
				UpdateGeometryAndMaterial();
			}
		}

		public double Radius {
			get => radius;
			set {
				radius = value;
				SetPorts();
				UpdateGeometryAndMaterial();
			}
		}

		public Wheel() {
			SetPorts();
		}

		const double spokeThickness = 4, tireThickness = 6;
		
		/// <summary>
		/// The port is created only on the first call and is moved after that, so the same Port
		/// object is kept. P0 is one unit from Position along (cos 90°, 0, sin 90°), which is about
		/// (0, 0, 1).
		/// </summary>
		void SetPorts() {
			var ports = Ports;
			if (ports.Count == 0)
				ports.Add(new Port());
			var normal = 90 * CircuitTouchLib.MathUtil.DegToRad;
			ports[0].Position = new SCNVector3((float)(-width / 2), 0, (float)radius);
			ports[0].P0 = ports[0].Position - new SCNVector3((float)Math.Cos(normal), 0, (float)Math.Sin(normal));
		}

		protected override void UpdateGeometry() {
			var node = Node;
			var geometry = new SCNBox();
			// The radius is truncated to an int here, so a radius of 20.7 gives a 40 by 40
			// cross-section.
			int radius = (int)this.radius;
			var size = new[] { width, 2*radius, 2  *radius };
			geometry.Length = (float)size[0];
			geometry.Width = (float)size[1];
			geometry.Height = (float)size[2];
			node.Geometry = geometry;
		}

		protected override void UpdateMaterial() {
			int radius = (int)this.radius;
			// The radius is truncated to an int before the division, which is done in double: a
			// radius of 20 gives (20 - 6) / 4 = 3.5, and the 'H' type needs a width over 3.5 * 5 *
			// 4 = 70.
			var nRadial = (radius - tireThickness) / spokeThickness;
			char type = width > nRadial * 5 * spokeThickness ? 'H' : ' ';
			var texture = $"wheel{width:.#}x{radius}x{type}.* " +
				(type == 'H' ? $"{(int)(width / spokeThickness / 5) - 1}H" : $"{(int)(2 * Math.PI * (radius + tireThickness/2) / spokeThickness / 5) - 1}A") + ".png";
			Set(PropertyIDs.wheel, RC.GraphicsFile(texture));
		}

		/// <summary>
		/// The surface shows the contents, on the wheel's body.
		/// </summary>
		void Set(int propertyId, Foundation.NSObject contents) {
			// The contents are always stored on the material, but the material is attached only
			// when the node already has geometry.
			materials[propertyId].Diffuse.Contents = contents;
			if (Node.Geometry != null)
				Node.Geometry.FirstMaterial = materials[propertyId];
		}
	}
}
