/*
 * Maps a circuit sketch's XML onto plain classes that System.Xml.Serialization.XmlSerializer can
 * read and write, with one class per element kind. The XmlElement and XmlAttribute marks on each
 * property fix the names, and each scalar is kept as the raw attribute or element text, so turning
 * text into numbers or flags is left to the code that reads these objects. The view classes each
 * nest a Geometry, a Connectors wrapper and further pieces, and Connector in turn nests its own
 * Geometry, Connects and Views. Instance ties a title and a list of properties to a Views object.
 * The classes store only what the serializer assigns and do no checking.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Circuit2.FileFormats.Fritzing
{
    /// <summary>
    /// The XmlRoot name applies only when Geometry is the root of a serialize call. When it is
    /// nested, the element name comes from the parent property's XmlElement mark, which in every
    /// class here is also "geometry".
    /// </summary>
    [XmlRoot(ElementName = "geometry")]
    public class Geometry
    {
        /// <summary>
        /// Coordinates are held as strings, not numbers, so a value such as "12.5" round-trips
        /// exactly as written. An absent attribute leaves its field null rather than 0, so callers
        /// must check before parsing.
        /// </summary>
        string z;
        string x;
        string y;
        /// <summary>
        /// Unlike the coordinates, transform is filled from a child element rather than an
        /// attribute. It stays null when the geometry element has no transform child.
        /// </summary>
        Transform transform;
        /// <summary>
        /// x1, y1, x2 and y2 are optional attributes kept beside x and y. An element may carry
        /// either set, both or neither, and nothing here checks which combination is present.
        /// </summary>
        string x1;
        string y1;
        string x2;
        string y2;
        /// <summary>
        /// wireFlags is kept as text, so any numeric or bit meaning must be parsed by the reader.
        /// An element without the attribute leaves it null.
        /// </summary>
        string wireFlags;

        /// <summary>
        /// Each accessor is a plain pass-through to its field, so a value set here is exactly what
        /// XmlSerializer writes on the next serialize, with no range or format check.
        /// </summary>
        [XmlAttribute(AttributeName = "z")]
        public string Z
        {
            get
            {
                return z;
            }

            set
            {
                z = value;
            }
        }
        [XmlAttribute(AttributeName = "x")]
        public string X
        {
            get
            {
                return x;
            }

            set
            {
                x = value;
            }
        }
        [XmlAttribute(AttributeName = "y")]
        public string Y
        {
            get
            {
                return y;
            }

            set
            {
                y = value;
            }
        }
        [XmlElement(ElementName = "transform")]
        public Transform Transform
        {
            get
            {
                return transform;
            }

            set
            {
                transform = value;
            }
        }
        [XmlAttribute(AttributeName = "x1")]
        public string X1
        {
            get
            {
                return x1;
            }

            set
            {
                x1 = value;
            }
        }
        [XmlAttribute(AttributeName = "y1")]
        public string Y1
        {
            get
            {
                return y1;
            }

            set
            {
                y1 = value;
            }
        }
        [XmlAttribute(AttributeName = "x2")]
        public string X2
        {
            get
            {
                return x2;
            }

            set
            {
                x2 = value;
            }
        }
        [XmlAttribute(AttributeName = "y2")]
        public string Y2
        {
            get
            {
                return y2;
            }

            set
            {
                y2 = value;
            }
        }
        [XmlAttribute(AttributeName = "wireFlags")]
        public string WireFlags
        {
            get
            {
                return wireFlags;
            }

            set
            {
                wireFlags = value;
            }
        }
    }

    /// <summary>
    /// BreadboardView has geometry, layer, connectors, wire extras, layers and p, but no
    /// titleGeometry. PcbView and SchematicView add a titleGeometry member.
    /// </summary>
    [XmlRoot(ElementName = "breadboardView")]
    public class BreadboardView
    {
        Geometry geometry;
        string layer;
        Connectors connectors;
        WireExtras wireExtras;
        Layers layers;
        /// <summary>
        /// BreadboardView holds a single P, while PcbView keeps a List&lt;P&gt;. Code that moves
        /// data between view classes has to convert between the two shapes.
        /// </summary>
        P p;

        [XmlElement(ElementName = "geometry")]
        public Geometry Geometry
        {
            get
            {
                return geometry;
            }

            set
            {
                geometry = value;
            }
        }
        [XmlAttribute(AttributeName = "layer")]
        public string Layer
        {
            get
            {
                return layer;
            }

            set
            {
                layer = value;
            }
        }
        [XmlElement(ElementName = "connectors")]
        public Connectors Connectors
        {
            get
            {
                return connectors;
            }

            set
            {
                connectors = value;
            }
        }
        [XmlElement(ElementName = "wireExtras")]
        public WireExtras WireExtras
        {
            get
            {
                return wireExtras;
            }

            set
            {
                wireExtras = value;
            }
        }
        [XmlElement(ElementName = "layers")]
        public Layers Layers
        {
            get
            {
                return layers;
            }

            set
            {
                layers = value;
            }
        }
        /// <summary>
        /// Marked as an element named p, so a p child of breadboardView is read into this one
        /// object rather than into a list.
        /// </summary>
        [XmlElement(ElementName = "p")]
        public P P
        {
            get
            {
                return p;
            }

            set
            {
                p = value;
            }
        }
    }

    /// <summary>
    /// PcbView has the same members as SchematicView, except that it holds its p children as a list
    /// instead of a single object.
    /// </summary>
    [XmlRoot(ElementName = "pcbView")]
    public class PcbView
    {
        Geometry geometry;
        string layer;
        Connectors connectors;
        TitleGeometry titleGeometry;
        WireExtras wireExtras;
        Layers layers;
        /// <summary>
        /// Because XmlElement is placed on a List, the p children are read straight into this list
        /// without a wrapping element, in the order they appear in the document.
        /// </summary>
        List<P> p;

        [XmlElement(ElementName = "geometry")]
        public Geometry Geometry
        {
            get
            {
                return geometry;
            }

            set
            {
                geometry = value;
            }
        }
        [XmlAttribute(AttributeName = "layer")]
        public string Layer
        {
            get
            {
                return layer;
            }

            set
            {
                layer = value;
            }
        }
        [XmlElement(ElementName = "connectors")]
        public Connectors Connectors
        {
            get
            {
                return connectors;
            }

            set
            {
                connectors = value;
            }
        }
        [XmlElement(ElementName = "titleGeometry")]
        public TitleGeometry TitleGeometry
        {
            get
            {
                return titleGeometry;
            }

            set
            {
                titleGeometry = value;
            }
        }
        [XmlElement(ElementName = "wireExtras")]
        public WireExtras WireExtras
        {
            get
            {
                return wireExtras;
            }

            set
            {
                wireExtras = value;
            }
        }
        [XmlElement(ElementName = "layers")]
        public Layers Layers
        {
            get
            {
                return layers;
            }

            set
            {
                layers = value;
            }
        }
        /// <summary>
        /// The setter swaps in the caller's list object as given, so later changes made through
        /// that reference show up when this view is serialized.
        /// </summary>
        [XmlElement(ElementName = "p")]
        public List<P> P
        {
            get
            {
                return p;
            }

            set
            {
                p = value;
            }
        }
    }

    [XmlRoot(ElementName = "schematicView")]
    public class SchematicView
    {
        Geometry geometry;
        string layer;
        Connectors connectors;
        TitleGeometry titleGeometry;
        WireExtras wireExtras;
        Layers layers;
        /// <summary>
        /// SchematicView holds one P, like BreadboardView and unlike PcbView.
        /// </summary>
        P p;

        [XmlElement(ElementName = "geometry")]
        public Geometry Geometry
        {
            get
            {
                return geometry;
            }

            set
            {
                geometry = value;
            }
        }
        [XmlAttribute(AttributeName = "layer")]
        public string Layer
        {
            get
            {
                return layer;
            }

            set
            {
                layer = value;
            }
        }
        [XmlElement(ElementName = "connectors")]
        public Connectors Connectors
        {
            get
            {
                return connectors;
            }

            set
            {
                connectors = value;
            }
        }
        [XmlElement(ElementName = "titleGeometry")]
        public TitleGeometry TitleGeometry
        {
            get
            {
                return titleGeometry;
            }

            set
            {
                titleGeometry = value;
            }
        }
        [XmlElement(ElementName = "wireExtras")]
        public WireExtras WireExtras
        {
            get
            {
                return wireExtras;
            }

            set
            {
                wireExtras = value;
            }
        }
        [XmlElement(ElementName = "layers")]
        public Layers Layers
        {
            get
            {
                return layers;
            }

            set
            {
                layers = value;
            }
        }
        [XmlElement(ElementName = "p")]
        public P P
        {
            get
            {
                return p;
            }

            set
            {
                p = value;
            }
        }
    }

    /// <summary>
    /// Instance combines attributes (moduleIdRef, modelIndex, path) with child elements (property,
    /// title, views), so a serialized instance writes the three attribute values on the instance
    /// tag itself and the rest as nested elements.
    /// </summary>
    [XmlRoot(ElementName = "instance")]
    public class Instance
    {
        /// <summary>
        /// Each property child element is appended to this list. The field starts null, and no
        /// getter in this document creates a list on demand, so an instance read without property
        /// children may return null here.
        /// </summary>
        List<Property> property;
        string title;
        Views views;
        string moduleIdRef;
        string modelIndex;
        string path;

        [XmlElement(ElementName = "property")]
        public List<Property> Property
        {
            get
            {
                return property;
            }

            set
            {
                property = value;
            }
        }
        /// <summary>
        /// Title is taken from the text of a title child element, not from an attribute of
        /// instance.
        /// </summary>
        [XmlElement(ElementName = "title")]
        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
            }
        }
        [XmlElement(ElementName = "views")]
        public Views Views
        {
            get
            {
                return views;
            }

            set
            {
                views = value;
            }
        }
        [XmlAttribute(AttributeName = "moduleIdRef")]
        public string ModuleIdRef
        {
            get
            {
                return moduleIdRef;
            }

            set
            {
                moduleIdRef = value;
            }
        }
        /// <summary>
        /// ModelIndex is held as text, so "5" and "05" are distinct values. Connect.ModelIndex uses
        /// the same string form, and matching the two needs no conversion only when both keep the
        /// same spelling.
        /// </summary>
        [XmlAttribute(AttributeName = "modelIndex")]
        public string ModelIndex
        {
            get
            {
                return modelIndex;
            }

            set
            {
                modelIndex = value;
            }
        }
        [XmlAttribute(AttributeName = "path")]
        public string Path
        {
            get
            {
                return path;
            }

            set
            {
                path = value;
            }
        }
    }

    /// <summary>
    /// Connect has only attributes and no children, so a self-closing connect tag carrying
    /// connectorId, modelIndex and layer fills it completely.
    /// </summary>
    [XmlRoot(ElementName = "connect")]
    public class Connect
    {
        string connectorId;
        string modelIndex;
        string layer;

        [XmlAttribute(AttributeName = "connectorId")]
        public string ConnectorId
        {
            get
            {
                return connectorId;
            }

            set
            {
                connectorId = value;
            }
        }
        [XmlAttribute(AttributeName = "modelIndex")]
        public string ModelIndex
        {
            get
            {
                return modelIndex;
            }

            set
            {
                modelIndex = value;
            }
        }
        [XmlAttribute(AttributeName = "layer")]
        public string Layer
        {
            get
            {
                return layer;
            }

            set
            {
                layer = value;
            }
        }
    }

    /// <summary>
    /// Every connect child is held in ConnectList in document order. Connect gives only the first
    /// of them.
    /// </summary>
    [XmlRoot(ElementName = "connects")]
    public class Connects
    {
        /// <summary>
        /// One list backs both Connect and ConnectList, so writing through either property changes
        /// what the other returns.
        /// </summary>
        List<Connect> connect;

        /// <summary>
        /// XmlIgnore leaves ConnectList as the only member mapped to connect elements, so each
        /// child is read into the list once. This property serves as a single-item view over that
        /// list.
        /// </summary>
        [XmlIgnore]
        public Connect Connect
        {
            get
            {
                // Returns null both when the list is null and when it is empty, so a null result
                // does not tell the two cases apart.
                return connect != null && connect.Count > 0 ? connect[0] : null;
            }

            set
            {
                // Assigning one Connect replaces the whole list with a new one-item list and drops
                // any other entries. For example, a list of three connects becomes a list holding
                // only the assigned item. Assigning null sets the list to null, not to an empty
                // list.
                connect = value == null ? null : new List<Connect> { value };
            }
        }
        /// <summary>
        /// This is the member XmlSerializer actually reads and writes. Each connect child is
        /// appended here, and serializing writes one connect element per entry.
        /// </summary>
        [XmlElement(ElementName = "connect")]
        public List<Connect> ConnectList
        {
            get
            {
                return connect;
            }

            set
            {
                connect = value;
            }
        }
    }

    /// <summary>
    /// Connector takes connectorId, layer, id, type and name from attributes of its own tag. It
    /// takes geometry, connects, description and views from child elements.
    /// </summary>
    [XmlRoot(ElementName = "connector")]
    public class Connector
    {
        Geometry geometry;
        /// <summary>
        /// Connects wraps the connect children, so reaching the first entry goes through
        /// Connector.Connects.Connect, and either step can yield null.
        /// </summary>
        Connects connects;
        string connectorId;
        string layer;
        string description;
        Views views;
        /// <summary>
        /// id and connectorId are separate attributes stored in separate fields. A connector
        /// element may fill one, both or neither.
        /// </summary>
        string id;
        string type;
        string name;

        [XmlElement(ElementName = "geometry")]
        public Geometry Geometry
        {
            get
            {
                return geometry;
            }

            set
            {
                geometry = value;
            }
        }
        [XmlElement(ElementName = "connects")]
        public Connects Connects
        {
            get
            {
                return connects;
            }

            set
            {
                connects = value;
            }
        }
        [XmlAttribute(AttributeName = "connectorId")]
        public string ConnectorId
        {
            get
            {
                return connectorId;
            }

            set
            {
                connectorId = value;
            }
        }
        [XmlAttribute(AttributeName = "layer")]
        public string Layer
        {
            get
            {
                return layer;
            }

            set
            {
                layer = value;
            }
        }
        /// <summary>
        /// Description is read from the text of a description child element, not from an attribute
        /// of connector.
        /// </summary>
        [XmlElement(ElementName = "description")]
        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
            }
        }
        [XmlElement(ElementName = "views")]
        public Views Views
        {
            get
            {
                return views;
            }

            set
            {
                views = value;
            }
        }
        [XmlAttribute(AttributeName = "id")]
        public string Id
        {
            get
            {
                return id;
            }

            set
            {
                id = value;
            }
        }
        [XmlAttribute(AttributeName = "type")]
        public string Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }
        [XmlAttribute(AttributeName = "name")]
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }
    }

    /// <summary>
    /// Connectors exists to hold the repeated connector children of a connectors element. Each view
    /// class reaches its connectors through this wrapper.
    /// </summary>
    [XmlRoot(ElementName = "connectors")]
    public class Connectors
    {
        /// <summary>
        /// Null until the serializer or a caller assigns a list. The getter returns the field as
        /// is.
        /// </summary>
        List<Connector> connector;

        [XmlElement(ElementName = "connector")]
        public List<Connector> Connector
        {
            get
            {
                return connector;
            }

            set
            {
                connector = value;
            }
        }
    }

    /// <summary>
    /// DisplayKey carries only a key attribute. TitleGeometry keeps a list of them in document
    /// order.
    /// </summary>
    [XmlRoot(ElementName = "displayKey")]
    public class DisplayKey
    {
        string key;

        [XmlAttribute(AttributeName = "key")]
        public string Key
        {
            get
            {
                return key;
            }

            set
            {
                key = value;
            }
        }
    }

    /// <summary>
    /// TitleGeometry stores its position, offsets and text styling as attributes and its displayKey
    /// entries as child elements, all as unparsed strings.
    /// </summary>
    [XmlRoot(ElementName = "titleGeometry")]
    public class TitleGeometry
    {
        List<DisplayKey> displayKey;
        /// <summary>
        /// visible holds the literal attribute text. A caller testing it must compare the string,
        /// for example against "true", since no bool conversion happens here.
        /// </summary>
        string visible;
        string x;
        string y;
        string z;
        string xOffset;
        string yOffset;
        string textColor;
        string fontSize;

        [XmlElement(ElementName = "displayKey")]
        public List<DisplayKey> DisplayKey
        {
            get
            {
                return displayKey;
            }

            set
            {
                displayKey = value;
            }
        }
        [XmlAttribute(AttributeName = "visible")]
        public string Visible
        {
            get
            {
                return visible;
            }

            set
            {
                visible = value;
            }
        }
        [XmlAttribute(AttributeName = "x")]
        public string X
        {
            get
            {
                return x;
            }

            set
            {
                x = value;
            }
        }
        [XmlAttribute(AttributeName = "y")]
        public string Y
        {
            get
            {
                return y;
            }

            set
            {
                y = value;
            }
        }
        [XmlAttribute(AttributeName = "z")]
        public string Z
        {
            get
            {
                return z;
            }

            set
            {
                z = value;
            }
        }
        /// <summary>
        /// The offsets, textColor and fontSize stay as written in the file. For example, a fontSize
        /// value keeps any unit or number format it had, and a missing attribute leaves its field
        /// null.
        /// </summary>
        [XmlAttribute(AttributeName = "xOffset")]
        public string XOffset
        {
            get
            {
                return xOffset;
            }

            set
            {
                xOffset = value;
            }
        }
        [XmlAttribute(AttributeName = "yOffset")]
        public string YOffset
        {
            get
            {
                return yOffset;
            }

            set
            {
                yOffset = value;
            }
        }
        [XmlAttribute(AttributeName = "textColor")]
        public string TextColor
        {
            get
            {
                return textColor;
            }

            set
            {
                textColor = value;
            }
        }
        [XmlAttribute(AttributeName = "fontSize")]
        public string FontSize
        {
            get
            {
                return fontSize;
            }

            set
            {
                fontSize = value;
            }
        }
    }
}
