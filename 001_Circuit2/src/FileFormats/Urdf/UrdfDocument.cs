using System;
using System.IO;
using System.Xml.Linq;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Circuit2.Elements;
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

		readonly Dictionary<string, Material> materials = new Dictionary<string, Material> ();

		static readonly char[] WS = new[] { ' ', '\t', '\r', '\n' };

		[MethodImpl (MethodImplOptions.NoInlining)]
		public UrdfDocument (byte[] data)
		{
			// The namespace is taken from the root, so later lookups work whether or not the file
			// declares a default namespace.
			xdocument = XDocument.Load (new MemoryStream(data));
			ns = xdocument.Root.Name.Namespace;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		void LayoutElements (List<Element> elements, List<Joint> joints)
		{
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
						materials [name] = new Material {
							Diffuse = new MaterialProperty { Contents = UIColor.FromRGBA ((nfloat)r, (nfloat)gg, (nfloat)b, (nfloat)a) },
							Ambient = new MaterialProperty { Contents = UIColor.FromRGBA ((nfloat)r, (nfloat)gg, (nfloat)b, (nfloat)a) },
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
