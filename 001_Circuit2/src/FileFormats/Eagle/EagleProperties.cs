/*
 * Reads EAGLE XML attributes into model objects. Each static map below belongs to one element kind
 * and is passed with the element to SetProperties. The XElement and XmlReader entry points first
 * gather attribute name/value pairs, then share one private loop that converts each value to its
 * property's type. Rotation strings get a parser of their own. The ParseVector overloads fill a
 * polygon's vertex list from its child vertex elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CoreGraphics;

namespace Circuit2.FileFormats.Eagle
{
	/// <summary>
	/// Copies an element's attributes onto an object's properties. Each map names, for an attribute,
	/// the property it fills ("x" fills X); attributes a map does not name are passed over. Numbers
	/// parse with the culture given, the invariant one when none is.
	/// </summary>
	public static class EagleProperties
	{
		/// <summary>
		/// An entry with "=" sends the attribute to the property named after it, so "layer" fills
		/// LayerIndex and "rot" fills Rotation; the other entries take the default name.
		/// </summary>
		public static readonly Dictionary<string, string> text = Map ("x", "y", "size", "layer=LayerIndex", "font", "align", "rot=Rotation");
		public static readonly Dictionary<string, string> pin = Map ("name", "x", "y", "rot=Rotation");
		public static readonly Dictionary<string, string> pad = Map ("name=Number", "x", "y", "drill", "diameter", "rot=Rotation");
		public static readonly Dictionary<string, string> polygon = Map ("width", "layer=LayerIndex");
		public static readonly Dictionary<string, string> wire = Map ("x1", "y1", "x2", "y2", "width", "layer=LayerIndex", "curve");
		public static readonly Dictionary<string, string> rectangle = Map ("x1", "y1", "x2", "y2", "layer=LayerIndex", "rot=Rotation");
		public static readonly Dictionary<string, string> circle = Map ("x", "y", "radius", "width", "layer=LayerIndex");
		public static readonly Dictionary<string, string> smd = Map ("name", "x", "y", "dx=DX", "dy=DY", "layer=LayerIndex", "rot=Rotation");
		public static readonly Dictionary<string, string> via = Map ("x", "y", "extent", "drill");
		public static readonly Dictionary<string, string> dimension = Map ("layer=LayerIndex");
		public static readonly Dictionary<string, string> hole = Map ("x", "y", "drill");
		public static readonly Dictionary<string, string> frame = Map ("layer=LayerIndex");
		public static readonly Dictionary<string, string> layer = Map ("number", "name", "color");
		/// <summary>
		/// An empty map matches no attribute, so SetProperties leaves the target as it was for
		/// eaglefile, grid and board.
		/// </summary>
		public static readonly Dictionary<string, string> eaglefile = Map ();
		public static readonly Dictionary<string, string> grid = Map ();
		public static readonly Dictionary<string, string> library = Map ("name");
		public static readonly Dictionary<string, string> package = Map ("name");
		public static readonly Dictionary<string, string> board = Map ();
		public static readonly Dictionary<string, string> instance = Map ("name", "package=PackageName", "value", "x", "y", "rot=Rotation");
		public static readonly Dictionary<string, string> deviceset = Map ("name");
		public static readonly Dictionary<string, string> device = Map ("name");
		public static readonly Dictionary<string, string> signal = Map ("name");

		/// <summary>
		/// Without "=", the property name is the attribute name with its first letter upper-cased:
		/// "x1" gives X1 and "size" gives Size. A name given twice would make ToDictionary throw
		/// while the class is being loaded.
		/// </summary>
		static Dictionary<string, string> Map (params string[] names) =>
			names.Select (n => n.Split ('=')).ToDictionary (n => n[0], n => n.Length > 1 ? n[1] : char.ToUpperInvariant (n[0][0]) + n[0].Substring (1));

		/// <summary>
		/// Only the local name is matched, so a namespace on an attribute does not stop it from
		/// being found in the map.
		/// </summary>
		public static void SetProperties (XElement element, object target, Dictionary<string, string> map, CultureInfo culture) =>
			SetProperties (element.Attributes ().Select (a => (a.Name.LocalName, a.Value)), target, map, culture);

		public static void SetProperties (XmlReader reader, object target, Dictionary<string, string> map, CultureInfo culture = null)
		{
			var attributes = new List<(string, string)> ();
			for (var more = reader.MoveToFirstAttribute (); more; more = reader.MoveToNextAttribute ())
				attributes.Add ((reader.Name, reader.Value));
			// Returns the reader from its last attribute to the element, so the caller can go on
			// to read the element's children, as ParseVector does.
			reader.MoveToElement ();
			SetProperties (attributes, target, map, culture);
		}

		static void SetProperties (IEnumerable<(string Name, string Value)> attributes, object target, Dictionary<string, string> map, CultureInfo culture)
		{
			foreach (var a in attributes.Where (a => map.ContainsKey (a.Name))) {
				// The target's type must have a public property with the mapped name; otherwise p
				// is null and the next line throws.
				var p = target.GetType ().GetProperty (map[a.Name]);
				// A nullable property such as double? converts to its underlying type.
				var type = Nullable.GetUnderlyingType (p.PropertyType) ?? p.PropertyType;
				// Any other property goes through Convert.ChangeType, so "1.27" fills a double
				// with 1.27 under the invariant culture. For a Rotation, "MR90" gives 90 degrees,
				// mirrored and not spun.
				p.SetValue (target, type == typeof (Rotation) ? ParseRotation (a.Value, culture) : Convert.ChangeType (a.Value, type, culture ?? CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// "R90" turns by 90°, "MR180" mirrors too, "SR45" spins too.
		/// </summary>
		static Rotation ParseRotation (string rot, CultureInfo culture) => new Rotation {
			Degrees = double.Parse (rot.TrimStart ('S', 'M', 'R'), culture ?? CultureInfo.InvariantCulture),
			Mirror = rot.Contains ('M'),
			Spin = rot.Contains ('S'),
		};

		/// <summary>
		/// A missing coordinate passes null to double.Parse, which throws.
		/// </summary>
		static CGPoint Vertex (string x, string y, CultureInfo culture) =>
			new CGPoint (double.Parse (x, culture ?? CultureInfo.InvariantCulture), double.Parse (y, culture ?? CultureInfo.InvariantCulture));

		public static void ParseVector (Polygon polygon, XElement element, XNamespace ns, CultureInfo culture)
		{
			// Only direct children named vertex in the namespace ns are read, in document order.
			foreach (var v in element.Elements (ns + "vertex"))
				polygon.Vertices.Add (Vertex (v.Attribute ("x").Value, v.Attribute ("y").Value, culture));
		}

		/// <summary>
		/// Reads the vertices up to the polygon's end tag.
		/// </summary>
		public static void ParseVector (Polygon polygon, XmlReader reader, CultureInfo culture)
		{
			// An empty element has no children and no end tag, so reading on would run into the
			// elements that follow it.
			if (reader.IsEmptyElement)
				return;
			// The first end tag met stops the loop, so this expects each vertex to be an empty
			// element such as <vertex x="1" y="2"/>.
			while (reader.Read () && reader.NodeType != XmlNodeType.EndElement)
				if (reader.Name == "vertex")
					polygon.Vertices.Add (Vertex (reader.GetAttribute ("x"), reader.GetAttribute ("y"), culture));
		}

		/// <summary>
		/// "12" gives true and 12. A missing or non-numeric attribute gives false, with value still
		/// set to a boxed 0.
		/// </summary>
		public static bool ParseIntegerAttribute (XmlReader reader, string name, out object value)
		{
			var ok = int.TryParse (reader.GetAttribute (name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i);
			value = i;
			return ok;
		}
	}
}
