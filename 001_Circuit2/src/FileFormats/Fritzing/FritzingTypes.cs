/*
 * Classes that XmlSerializer fills from Fritzing's XML and writes back out: Boards holds one
 * Board, Views holds a list of generic view elements beside four named view types, and Board, View
 * and Property map their settings. Each public property is bound by name to an attribute, a child
 * element or the element's text. Attribute values are kept as the strings they were read as, with
 * nothing parsed, and an attribute missing from the XML leaves its property null.
 */
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace Circuit2.FileFormats.Fritzing
{
	/// <summary>
	/// Properties have both accessors, so XmlSerializer can fill them when reading and read them
	/// back.
	/// </summary>
	[XmlRoot (ElementName = "board")]
	public class Board
	{
		/// <summary>
		/// Private backing fields; XmlSerializer reads and writes only the public properties, so
		/// renaming these changes nothing in the XML.
		/// </summary>
		string moduleId;
		string title;
		string instance;
		string width;
		string height;

		/// <summary>
		/// The XmlAttribute name, not the property name, is what must match the file, and the match
		/// is case-sensitive: moduleID would not fill this.
		/// </summary>
		[XmlAttribute (AttributeName = "moduleId")]
		public string ModuleId
		{
			get
			{
				return moduleId;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				moduleId = value;
			}
		}

		[XmlAttribute (AttributeName = "title")]
		public string Title
		{
			get
			{
				return title;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				title = value;
			}
		}

		[XmlAttribute (AttributeName = "instance")]
		public string Instance
		{
			get
			{
				return instance;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				instance = value;
			}
		}

		/// <summary>
		/// Width and height stay as the attribute's text; whatever format the file writes them in,
		/// a caller has to parse it.
		/// </summary>
		[XmlAttribute (AttributeName = "width")]
		public string Width
		{
			get
			{
				return width;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				width = value;
			}
		}

		[XmlAttribute (AttributeName = "height")]
		public string Height
		{
			get
			{
				return height;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				height = value;
			}
		}
	}

	[XmlRoot (ElementName = "boards")]
	public class Boards
	{
		Board board;

		/// <summary>
		/// A single Board rather than a list, so this class maps one board child; a boards element
		/// with none leaves it null.
		/// </summary>
		[XmlElement (ElementName = "board")]
		public Board Board
		{
			get
			{
				return board;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				board = value;
			}
		}
	}

	/// <summary>
	/// A view's settings as raw strings: flags such as showGrid and viewFromBelow are not turned
	/// into booleans, so callers compare or parse the text.
	/// </summary>
	[XmlRoot (ElementName = "view")]
	public class View
	{
		string name;
		string backgroundColor;
		string gridSize;
		string showGrid;
		string alignToGrid;
		string viewFromBelow;
		string autorouteViaRingThickness;
		string gPG_Keepout;
		string dRC_Keepout;
		string autorouteViaHoleSize;
		string autorouteTraceWidth;

		[XmlAttribute (AttributeName = "name")]
		public string Name
		{
			get
			{
				return name;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				name = value;
			}
		}

		[XmlAttribute (AttributeName = "backgroundColor")]
		public string BackgroundColor
		{
			get
			{
				return backgroundColor;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				backgroundColor = value;
			}
		}

		[XmlAttribute (AttributeName = "gridSize")]
		public string GridSize
		{
			get
			{
				return gridSize;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				gridSize = value;
			}
		}

		[XmlAttribute (AttributeName = "showGrid")]
		public string ShowGrid
		{
			get
			{
				return showGrid;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				showGrid = value;
			}
		}

		[XmlAttribute (AttributeName = "alignToGrid")]
		public string AlignToGrid
		{
			get
			{
				return alignToGrid;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				alignToGrid = value;
			}
		}

		[XmlAttribute (AttributeName = "viewFromBelow")]
		public string ViewFromBelow
		{
			get
			{
				return viewFromBelow;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				viewFromBelow = value;
			}
		}

		[XmlAttribute (AttributeName = "autorouteViaRingThickness")]
		public string AutorouteViaRingThickness
		{
			get
			{
				return autorouteViaRingThickness;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				autorouteViaRingThickness = value;
			}
		}

		/// <summary>
		/// These two attribute names begin with capitals, unlike the rest, and must be written that
		/// way in the XML.
		/// </summary>
		[XmlAttribute (AttributeName = "GPG_Keepout")]
		public string GPG_Keepout
		{
			get
			{
				return gPG_Keepout;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				gPG_Keepout = value;
			}
		}

		[XmlAttribute (AttributeName = "DRC_Keepout")]
		public string DRC_Keepout
		{
			get
			{
				return dRC_Keepout;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				dRC_Keepout = value;
			}
		}

		[XmlAttribute (AttributeName = "autorouteViaHoleSize")]
		public string AutorouteViaHoleSize
		{
			get
			{
				return autorouteViaHoleSize;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				autorouteViaHoleSize = value;
			}
		}

		[XmlAttribute (AttributeName = "autorouteTraceWidth")]
		public string AutorouteTraceWidth
		{
			get
			{
				return autorouteTraceWidth;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				autorouteTraceWidth = value;
			}
		}
	}

	[XmlRoot (ElementName = "views")]
	public class Views
	{
		System.Collections.Generic.List<View> view;
		BreadboardView breadboardView;
		PcbView pcbView;
		SchematicView schematicView;
		IconView iconView;

		/// <summary>
		/// XmlElement on a list reads each repeated view child as one item, with no wrapping
		/// element around them.
		/// </summary>
		[XmlElement (ElementName = "view")]
		public System.Collections.Generic.List<View> View
		{
			get
			{
				return view;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				view = value;
			}
		}

		/// <summary>
		/// Each named view is a single child element read as its own type, separate from the view
		/// list.
		/// </summary>
		[XmlElement (ElementName = "breadboardView")]
		public BreadboardView BreadboardView
		{
			get
			{
				return breadboardView;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				breadboardView = value;
			}
		}

		[XmlElement (ElementName = "pcbView")]
		public PcbView PcbView
		{
			get
			{
				return pcbView;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				pcbView = value;
			}
		}

		[XmlElement (ElementName = "schematicView")]
		public SchematicView SchematicView
		{
			get
			{
				return schematicView;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				schematicView = value;
			}
		}

		[XmlElement (ElementName = "iconView")]
		public IconView IconView
		{
			get
			{
				return iconView;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				iconView = value;
			}
		}
	}

	/// <summary>
	/// One property element: its name and value attributes and any text between its tags, any of
	/// which may be missing.
	/// </summary>
	[XmlRoot (ElementName = "property")]
	public class Property
	{
		string name;
		string value;
		string text;

		[XmlAttribute (AttributeName = "name")]
		public string Name
		{
			get
			{
				return name;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				name = value;
			}
		}

		[XmlAttribute (AttributeName = "value")]
		public string Value
		{
			get
			{
				// The field shares its name with the setter's implicit value parameter, so this.
				// is needed to reach the field; in the setter, plain value is the incoming one.
				return this.value;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				this.value = value;
			}
		}

		/// <summary>
		/// XmlText maps the element's inner text, so text written between the property's tags fills
		/// Text, while Value comes only from the value attribute.
		/// </summary>
		[XmlText ()]
		public string Text
		{
			get
			{
				return text;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				text = value;
			}
		}
	}
}
