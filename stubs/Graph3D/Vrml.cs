// Stand-in for the Graph3D library's VRML reader (Graph3D.Vrml, not served here): it reads VRML 2.0 text into a
// tree of nodes, each a type name with its fields (numbers, strings, nodes, lists), DEF names and USE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Graph3D.Vrml.Nodes;
using Graph3D.Vrml.Nodes.Appearance;

namespace Graph3D.Vrml
{
	public class VrmlScene
	{
		public List<Node> Root { get; } = new List<Node> ();

		readonly Dictionary<string, Node> defs = new Dictionary<string, Node> ();
		readonly string[] tokens;
		int next;

		VrmlScene (string text)
		{
			// Comments are cut before the text is split into tokens, so a # inside a quoted string
			// also drops the rest of that line, where VRML 2.0 keeps it as part of the string.
			tokens = Regex.Matches (Regex.Replace (text, "#[^\n]*", ""), @"""(?:\\.|[^""])*""|[\[\]{}]|[^\s,\[\]{}""]+").Select (m => m.Value).ToArray ();
		}

		public static VrmlScene Parse (string text)
		{
			var scene = new VrmlScene (text);
			while (scene.next < scene.tokens.Length)
				scene.Root.Add (scene.ReadNode ());
			return scene;
		}

		string Take () => next < tokens.Length ? tokens[next++] : throw new FormatException ("The VRML text ends inside a node.");

		string Peek => next < tokens.Length ? tokens[next] : "";

		Node ReadNode ()
		{
			// Statements that VRML 2.0 allows beside nodes, such as ROUTE or PROTO, are read here
			// as a node's type name and end in a FormatException when no { follows.
			var word = Take ();
			if (word == "USE")
				return defs[Take ()];
			string def = null;
			if (word == "DEF") {
				def = Take ();
				word = Take ();
			}
			var node = word == "Material" ? new MaterialNode () : new Node ();
			node.TypeName = word;
			if (def != null)
				defs[def] = node;
			if (Take () != "{")
				throw new FormatException ($"{word} has no fields.");
			while (Peek != "}") {
				var field = Take ();
				node.Fields[field] = ReadValue ();
			}
			Take ();
			return node;
		}

		object ReadValue ()
		{
			if (Peek == "[") {
				Take ();
				var items = new List<object> ();
				while (Peek != "]")
					items.Add (IsNumber (Peek) ? double.Parse (Take (), CultureInfo.InvariantCulture) : ReadValue ());
				Take ();
				return items.All (i => i is double) ? items.Cast<double> ().ToList () : (object)items.OfType<Node> ().ToList ();
			}
			if (IsNumber (Peek)) {
				var numbers = new List<double> ();
				while (IsNumber (Peek))
					numbers.Add (double.Parse (Take (), CultureInfo.InvariantCulture));
				return numbers;
			}
			if (Peek.StartsWith ("\"") || Peek == "TRUE" || Peek == "FALSE")
				return Take ().Trim ('"');
			if (Peek == "NULL") {
				Take ();
				return null;
			}
			return ReadNode ();
		}

		static bool IsNumber (string token) => double.TryParse (token, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
	}
}

namespace Graph3D.Vrml.Nodes
{
	public class Node
	{
		public string TypeName { get; set; }

		public Dictionary<string, object> Fields { get; } = new Dictionary<string, object> ();

		/// <summary>
		/// The field's numbers, or the defaults when the node leaves it out.
		/// </summary>
		public double[] Numbers (string field, params double[] defaults) =>
			Fields.TryGetValue (field, out var v) && v is List<double> l ? l.ToArray () : defaults;

		public Node Child (string field) => Fields.TryGetValue (field, out var v) ? v as Node : null;

		public IEnumerable<Node> Children (string field) =>
			Fields.TryGetValue (field, out var v) ? (v as List<Node> ?? (v is Node n ? new List<Node> { n } : new List<Node> ())) : Enumerable.Empty<Node> ();
	}
}

namespace Graph3D.Vrml.Nodes.Appearance
{
	public class MaterialNode : Node
	{
		public double[] DiffuseColor => Numbers ("diffuseColor", 0.8, 0.8, 0.8);
		public double[] EmissiveColor => Numbers ("emissiveColor", 0, 0, 0);
		public double[] SpecularColor => Numbers ("specularColor", 0, 0, 0);
		public double Shininess => Numbers ("shininess", 0.2)[0];
		public double Transparency => Numbers ("transparency", 0)[0];
	}
}
