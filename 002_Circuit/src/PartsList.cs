/*
 * Builds a parts list from circuit elements. Each element becomes an item with count one, keyed by
 * its type name and edit parameters, and matching items merge by adding their counts. The list
 * stays sorted by type, name and properties, and Html renders it as a three-column table with
 * encoded text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Circuit {
	public partial class PartsList {
		List<PartsListItem> _items;

		public IList<PartsListItem> Items {
			get => _items;
		}

		public PartsList (IEnumerable<CircuitElm> elms) {
			_items = new List<PartsListItem> ();
			foreach (var e in elms) {
				Add (e);
			}
		}

		public string Html {
			get {
				var sb = new StringBuilder ();
				sb.Append ("<table>");
				foreach (var i in _items) {
					sb.Append ("<tr><td>").Append (i.Count).Append ("</td><td>");
					// Name and properties are HTML-encoded; the count is a number and goes in as
					// it is.
					sb.Append (WebUtility.HtmlEncode (i.Name)).Append ("</td><td>");
					sb.Append (WebUtility.HtmlEncode (i.PropertiesString)).Append ("</td></tr>");
				}
				sb.Append ("</table>");
				return sb.ToString ();
			}
		}

		public void Add (CircuitElm elm) {
			Add (new PartsListItem (elm));
		}

		void Add (PartsListItem item) {
			// Items merge only when type, name and properties all match, so two resistors with the
			// same settings give one item with count 2.
			var existing = _items.FirstOrDefault (x => x.Type == item.Type && x.Name == item.Name && x.PropertiesString == item.PropertiesString);
			if (existing != null) {
				existing.Count += item.Count;
			}
			else {
				_items.Add (item);
				// Sorting after each new item keeps Items ordered; a merge changes only a count,
				// so the order holds.
				_items.Sort (new PartsListItemComparer ());
			}
		}

		partial class PartsListItemComparer : IComparer<PartsListItem> {
			/// <summary>
			/// By type, then name, then properties.
			/// </summary>
			public int Compare (PartsListItem x, PartsListItem y) {
				int c = string.CompareOrdinal (x.Type, y.Type);
				if (c == 0)
					c = string.CompareOrdinal (x.Name, y.Name);
				// Ordinal comparison orders by character codes, whatever the culture.
				return c != 0 ? c : string.CompareOrdinal (x.PropertiesString, y.PropertiesString);
			}
		}
	}

	public class PartsListItem {
		public int Count;
		public string Name;
		public string Type;
		public List<KeyValuePair<string, string>> Properties;

		public string PropertiesString {
			get {
				var sb = new StringBuilder ();
				// Pairs are joined as "key: value" with ", " between them, in the order of the
				// edit entries.
				foreach (var p in Properties) {
					if (sb.Length > 0)
						sb.Append (", ");
					sb.Append (p.Key).Append (": ").Append (p.Value);
				}
				return sb.ToString ();
			}
		}

		public PartsListItem (CircuitElm e) {
			Count = 1;
			Type = e.GetType ().Name;
			// Name starts out as the type name.
			Name = Type;
			Properties = new List<KeyValuePair<string, string>> ();
			// The element's settings, as its edit entries give them.
			foreach (var p in e.EditParameters) {
				// Each entry is split at its first '=', so "Resistance=1k" gives key "Resistance"
				// and value "1k".
				int i = p.IndexOf ('=');
				Properties.Add (new KeyValuePair<string, string> (p.Substring (0, i), p.Substring (i + 1)));
			}
		}
	}
}
