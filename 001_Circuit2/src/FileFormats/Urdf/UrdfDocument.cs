using System;
using System.IO;
using System.Xml.Linq;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Circuit2.Elements;
using Circuit2.Elements.Geometries;
using System.Collections.Generic;
using SceneKit;
using Circuit2.Model;
using System.Runtime.CompilerServices;
using UIKit;
using CoreGraphics;
using Foundation;

namespace Circuit2.FileFormats.Urdf
{
	public class UrdfDocument
	{
		readonly XDocument xdocument;
		readonly XNamespace ns;

		readonly Dictionary<string, SCNMaterial> materials = new Dictionary<string, SCNMaterial> ();

		/// <summary>
		/// Each link's frame (in the robot's, which stands Z up) and where its visual sits in it.
		/// </summary>
		readonly Dictionary<Element, (string Link, SCNMatrix4 Visual)> links = new Dictionary<Element, (string, SCNMatrix4)> ();
		readonly Dictionary<Joint, (string Parent, string Child, SCNMatrix4 Origin)> jointFrames = new Dictionary<Joint, (string, string, SCNMatrix4)> ();

		static readonly char[] WS = new[] { ' ', '\t', '\r', '\n' };

		[MethodImpl (MethodImplOptions.NoInlining)]
		public UrdfDocument (byte[] data)
		{
			// The namespace is taken from the root, so later lookups work whether or not the file
			// declares a default namespace.
			xdocument = XDocument.Load (new MemoryStream(data));
			ns = xdocument.Root.Name.Namespace;
		}

		/// <summary>
		/// The robot's links as solids (boxes, cylinders and spheres, in the colours of their
		/// materials) and its joints between them: revolute, continuous, prismatic and fixed.
		/// </summary>
		public Element[] CreateElements ()
		{
			ReadMaterials ();
			var elements = new List<Element> ();
			foreach (var link in xdocument.Root.Elements (ns + "link")) {
				var visual = link.Element (ns + "visual");
				var g = visual?.Element (ns + "geometry")?.Elements ().FirstOrDefault ();
				Func<string, double[]> numbers = a => Numbers (g.Attribute (a)?.Value ?? "").Select (x => x * 1000 * Global.mm).ToArray ();
				Solid solid = g?.Name.LocalName switch {
					"box" => new BoxSolid { Width = numbers ("size")[0], Height = numbers ("size")[1], Depth = numbers ("size")[2] },
					// A cylinder stands along its link's z; the scene's stands along its Y.
					"cylinder" => new CylinderSolid { Radius = numbers ("radius")[0], Length = numbers ("length")[0], GeometryTransform = SCNMatrix4.CreateRotationX ((float)Math.PI / 2) },
					"sphere" => new SphereSolid { Radius = numbers ("radius")[0] },
					_ => null,
				};
				if (solid == null)
					continue;
				solid.Name = link.Attribute ("name").Value;
				if (materials.TryGetValue (visual.Element (ns + "material")?.Attribute ("name")?.Value ?? "", out var m))
					solid.Color = (UIColor)m.Diffuse.Contents;
				links[solid] = (solid.Name, Origin (visual));
				elements.Add (solid);
			}
			var joints = new List<Joint> ();
			foreach (var j in xdocument.Root.Elements (ns + "joint")) {
				var parent = elements.FirstOrDefault (e => e.Name == j.Element (ns + "parent")?.Attribute ("link")?.Value);
				var child = elements.FirstOrDefault (e => e.Name == j.Element (ns + "child")?.Attribute ("link")?.Value);
				if (parent == null || child == null)
					continue;
				// Each joint joins a port of the parent at the joint's origin to one of the child at its own.
				var origin = Origin (j);
				var at = SCNVector3.TransformPosition (new SCNVector3 (origin.M41, origin.M42, origin.M43), SCNMatrix4.Invert (links[parent].Visual));
				var to = SCNVector3.TransformPosition (SCNVector3.Zero, SCNMatrix4.Invert (links[child].Visual));
				var start = new Port (at.X, at.Y, at.Z);
				var end = new Port (to.X, to.Y, to.Z);
				parent.Ports.Add (start);
				child.Ports.Add (end);
				var random = new Random (0);
				Joint joint = j.Attribute ("type")?.Value switch {
					"revolute" => new RevoluteJoint (start, end, random),
					"continuous" => new ContinuousJoint (start, end, random),
					"prismatic" => new PrismaticJoint (start, end, random),
					_ => new FixedJoint (start, end, random),
				};
				joint.Name = j.Attribute ("name")?.Value;
				var axis = Numbers (j.Element (ns + "axis")?.Attribute ("xyz")?.Value, 1, 0, 0);
				joint.Axis = new SCNVector3 ((float)axis[0], (float)axis[1], (float)axis[2]);
				var limit = j.Element (ns + "limit");
				if (joint is RevoluteJoint revolute && limit != null) {
					revolute.MinimumAngularLimit = Numbers (limit.Attribute ("lower")?.Value, 0)[0];
					revolute.MaximumAngularLimit = Numbers (limit.Attribute ("upper")?.Value, 0)[0];
				}
				jointFrames[joint] = (parent.Name, child.Name, origin);
				joints.Add (joint);
			}
			LayoutElements (elements, joints);
			return elements.Concat (joints).ToArray ();
		}

		static double[] Numbers (string text, params double[] defaults) =>
			text == null ? defaults : text.Split (WS, StringSplitOptions.RemoveEmptyEntries).Select (x => double.Parse (x, CultureInfo.InvariantCulture)).ToArray ();

		/// <summary>
		/// An element's origin: turned by roll, pitch and yaw about X, Y and Z, then moved by xyz
		/// (metres, in the scene's millimetres).
		/// </summary>
		static SCNMatrix4 Origin (XElement e)
		{
			var o = e?.Elements ().FirstOrDefault (x => x.Name.LocalName == "origin");
			var xyz = Numbers (o?.Attribute ("xyz")?.Value, 0, 0, 0).Select (v => v * 1000 * Global.mm).ToArray ();
			var rpy = Numbers (o?.Attribute ("rpy")?.Value, 0, 0, 0);
			return SCNMatrix4.CreateRotationX ((float)rpy[0]) * SCNMatrix4.CreateRotationY ((float)rpy[1]) * SCNMatrix4.CreateRotationZ ((float)rpy[2]) *
				SCNMatrix4.CreateTranslation ((float)xyz[0], (float)xyz[1], (float)xyz[2]);
		}

		/// <summary>
		/// Places each link where its joints put it: a child's frame is the joint's origin in its
		/// parent's frame; a link no joint moves stands at the robot's root, which is turned from Z
		/// up to the scene's Y up. Each solid sits at its visual's origin in its link's frame.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		void LayoutElements (List<Element> elements, List<Joint> joints)
		{
			var frames = new Dictionary<string, SCNMatrix4> ();
			SCNMatrix4 Frame (string link)
			{
				if (!frames.TryGetValue (link, out var f)) {
					var j = joints.FirstOrDefault (x => jointFrames[x].Child == link);
					// A link is placed once, so joints that loop back do not recurse.
					frames[link] = SCNMatrix4.CreateRotationX (-(float)Math.PI / 2);
					f = frames[link] = j == null ? frames[link] : jointFrames[j].Origin * Frame (jointFrames[j].Parent);
				}
				return f;
			}
			foreach (var e in elements)
				e.Transform = links[e].Visual * Frame (links[e].Link);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		void ReadMaterials ()
		{
			// Only top-level named materials are read; materials without a name are skipped.
			var ms = xdocument.Root.Elements (ns + "material").Where (x => x.Attribute ("name") != null);
			foreach (var m in ms) {
				try {
					var name = m.Attribute ("name").Value;
					// rgba may be split by any mix of spaces, tabs or newlines, and the empty
					// pieces are dropped.
					var cs = m.Element (ns + "color").Attribute ("rgba").Value.Split (WS, StringSplitOptions.RemoveEmptyEntries);
					// Any count other than four parts skips the material without an error, for
					// example "1 0 0".
					if (cs.Length == 4) {
						// Invariant parsing keeps "0.5" working on devices whose locale uses a
						// comma for decimals.
						var r = double.Parse (cs [0], CultureInfo.InvariantCulture);
						var gg = double.Parse (cs [1], CultureInfo.InvariantCulture);
						var b = double.Parse (cs [2], CultureInfo.InvariantCulture);
						var a = double.Parse (cs [3], CultureInfo.InvariantCulture);
						// A later material with the same name overwrites the earlier one.
						materials [name] = new SCNMaterial {
							Diffuse = { Contents = UIColor.FromRGBA ((nfloat)r, (nfloat)gg, (nfloat)b, (nfloat)a) },
							Ambient = { Contents = UIColor.FromRGBA ((nfloat)r, (nfloat)gg, (nfloat)b, (nfloat)a) },
							DoubleSided = false,
						};
					}
				}
				catch (Exception err) {
					// A missing color element or a bad number skips only that material; the
					// remaining ones are still read.
					Debug.WriteLine (err);
				}
			}
		}
	}
}
