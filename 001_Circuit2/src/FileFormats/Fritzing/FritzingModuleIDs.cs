using System.Xml.Serialization;
using System.Collections.Generic;

namespace Circuit2.FileFormats.Fritzing
{
    /// <summary>
    /// Each matrix cell is kept as the raw attribute text; nothing here parses it into a number, so
    /// malformed values are only caught by whatever reads the fields later.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "transform")]
    public class Transform
    {

        /// <summary>
        /// Cells are named row then column, so m13 is row 1, column 3 of the 3x3 matrix.
        /// </summary>
        private string m11Field;

        private string m12Field;

        private string m13Field;

        private string m21Field;

        private string m22Field;

        private string m23Field;

        private string m31Field;

        private string m32Field;

        private string m33Field;

        /// <summary>
        /// XmlSerializer fills this on read and can write it back out.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "m11")]
        public string M11
        {
            get
            {
                return m11Field;
            }

            set
            {
                m11Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "m12")]
        public string M12
        {
            get
            {
                return m12Field;
            }

            set
            {
                m12Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "m13")]
        public string M13
        {
            get
            {
                return m13Field;
            }

            set
            {
                m13Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "m21")]
        public string M21
        {
            get
            {
                return m21Field;
            }

            set
            {
                m21Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "m22")]
        public string M22
        {
            get
            {
                return m22Field;
            }

            set
            {
                m22Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "m23")]
        public string M23
        {
            get
            {
                return m23Field;
            }

            set
            {
                m23Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "m31")]
        public string M31
        {
            get
            {
                return m31Field;
            }

            set
            {
                m31Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "m32")]
        public string M32
        {
            get
            {
                return m32Field;
            }

            set
            {
                m32Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "m33")]
        public string M33
        {
            get
            {
                return m33Field;
            }

            set
            {
                m33Field = value;
            }
        }
    }

    /// <summary>
    /// Extra drawing settings for a wire; all attributes stay strings, so "mils", "opacity" and
    /// "banded" are not range-checked on read.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "wireExtras")]
    public class WireExtras
    {

        private string milsField;

        private string colorField;

        private string opacityField;

        private string bandedField;

        private Bezier bezierField;

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "mils")]
        public string Mils
        {
            get
            {
                return milsField;
            }

            set
            {
                milsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "color")]
        public string Color
        {
            get
            {
                return colorField;
            }

            set
            {
                colorField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "opacity")]
        public string Opacity
        {
            get
            {
                return opacityField;
            }

            set
            {
                opacityField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "banded")]
        public string Banded
        {
            get
            {
                return bandedField;
            }

            set
            {
                bandedField = value;
            }
        }

        /// <summary>
        /// Left null when the wire has no "bezier" child, which should be read as a straight wire.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "bezier")]
        public Bezier Bezier
        {
            get
            {
                return bezierField;
            }

            set
            {
                bezierField = value;
            }
        }
    }

    /// <summary>
    /// First control point of a wire curve; coordinates are kept as unparsed strings.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "cp0")]
    public class Cp0
    {

        private string xField;

        private string yField;

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "x")]
        public string X
        {
            get
            {
                return xField;
            }

            set
            {
                xField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "y")]
        public string Y
        {
            get
            {
                return yField;
            }

            set
            {
                yField = value;
            }
        }
    }

    /// <summary>
    /// Second control point; it has the same shape as Cp0 but is a separate type so each maps to
    /// its own element name.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "cp1")]
    public class Cp1
    {

        private string xField;

        private string yField;

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "x")]
        public string X
        {
            get
            {
                return xField;
            }

            set
            {
                xField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "y")]
        public string Y
        {
            get
            {
                return yField;
            }

            set
            {
                yField = value;
            }
        }
    }

    /// <summary>
    /// Either control point stays null if its element is absent, so users must not assume both are
    /// set.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "bezier")]
    public class Bezier
    {

        private Cp0 cp0Field;

        private Cp1 cp1Field;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "cp0")]
        public Cp0 Cp0
        {
            get
            {
                return cp0Field;
            }

            set
            {
                cp0Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "cp1")]
        public Cp1 Cp1
        {
            get
            {
                return cp1Field;
            }

            set
            {
                cp1Field = value;
            }
        }
    }

    /// "instances" only occur in "schematicView" views
    /// NOTE: This part is undocumented yet.
    /// From the example "res-dip-sc" part:
    /// "Instanecs does not only display the mpn for the schematic part, but also
    /// can apparently change the display setting; by changing the max-width of
    /// the view_layer_sch attribute, longer mnpn-strings can be displayed on the schematic."
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "instances")]
    public class Instances
    {

        /// <summary>
        /// XmlElement on a list maps repeated "instance" children directly, with no wrapper
        /// element; the list stays null when none appear.
        /// </summary>
        private List<Instance> instanceField;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "instance")]
        public List<Instance> Instance
        {
            get
            {
                return instanceField;
            }

            set
            {
                instanceField = value;
            }
        }
    }

    /// A "module" is equivalent to a part
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "module")]
    public class Module
    {

        private Boards boardsField;

        private Views viewsField;

        private Instances instancesField;

        /// <summary>
        /// Attributes of the "module" element itself, unlike Version, Date and the others below,
        /// which are child elements.
        /// </summary>
        private string fritzingVersionField;

        private string iconField;

        private string versionField;

        private string dateField;

        private string authorField;

        private string descriptionField;

        private string titleField;

        private List<string> tagsField;

        private Properties propertiesField;

        private Connectors connectorsField;

        private Buses busesField;

        private string urlField;

        private string referenceFileField;

        private string moduleIdField;

        /// <summary>
        /// https://github.com/fritzing/fritzing-app/wiki/Fritzing-part-XML-reference#the-boards-section
        /// In addition to the views section, there is another section called boards.
        /// The boards section contains the information which boards are being
        /// emulated and the width and height of the board measured in centimeters.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "boards")]
        public Boards Boards
        {
            get
            {
                return boardsField;
            }

            set
            {
                boardsField = value;
            }
        }

        /// <summary>
        /// https://github.com/fritzing/fritzing-app/wiki/Fritzing-part-XML-reference#the-fzp-views-section
        /// Following up is the views section. We see five different subsections "iconView",
        /// "breadboardView", "schematicView", "pcbView" and "symbolView".
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "views")]
        public Views Views
        {
            get
            {
                return viewsField;
            }

            set
            {
                viewsField = value;
            }
        }

        /// <summary>
        /// NOTE: This part is undocumented yet.
        /// From the example "res-dip-sc" part:
        /// "Instanecs does not only display the mpn for the schematic part, but also
        /// can apparently change the display setting; by changing the max-width of
        /// the view_layer_sch attribute, longer mnpn-strings can be displayed on the schematic."
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "instances")]
        public Instances Instances
        {
            get
            {
                return instancesField;
            }

            set
            {
                instancesField = value;
            }
        }

        ///  https://github.com/fritzing/fritzing-app/wiki/Fritzing-part-XML-reference#the-module-element
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "fritzingVersion")]
        public string FritzingVersion
        {
            get
            {
                return fritzingVersionField;
            }

            set
            {
                fritzingVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "icon")]
        public string Icon
        {
            get
            {
                return iconField;
            }

            set
            {
                iconField = value;
            }
        }

        /// <summary>
        /// Mapped as a child element, not as an attribute like FritzingVersion, so the two are
        /// never confused on read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "version")]
        public string Version
        {
            get
            {
                return versionField;
            }

            set
            {
                versionField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "date")]
        public string Date
        {
            get
            {
                return dateField;
            }

            set
            {
                dateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "author")]
        public string Author
        {
            get
            {
                return authorField;
            }

            set
            {
                authorField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "description")]
        public string Description
        {
            get
            {
                return descriptionField;
            }

            set
            {
                descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "title")]
        public string Title
        {
            get
            {
                return titleField;
            }

            set
            {
                titleField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayAttribute(ElementName = "tags")]
        [System.Xml.Serialization.XmlArrayItemAttribute(ElementName = "tag")]
        public List<string> Tags
        {
            get
            {
                return tagsField;
            }

            set
            {
                tagsField = value;
            }
        }

        /// <summary>
        /// https://github.com/fritzing/fritzing-app/wiki/Fritzing-part-XML-reference#properties
        /// New since 0.8.1 and beta:
        /// https://github.com/fritzing/fritzing-app/wiki/Fzp-news
        /// "Fritzing part properties". This section allows to specify “technical properties”
        /// which can be used for filters and sorting in "bin" trees. </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "properties")]
        public Properties Properties
        {
            get
            {
                return propertiesField;
            }

            set
            {
                propertiesField = value;
            }
        }

        /// <summary>
        ///https://github.com/fritzing/fritzing-app/wiki/Fritzing-part-XML-reference#connectors
        ///Then connectors are being declared.
        ///
        ///The connectors section defines the connectors of the schematic and pcb part.
        ///Before it corresponds to the id of the schematic, pcb and other images.
        ///Since Fritzing 0.7.9 a text can be displayed at connectors in the schematic instead of a leg. In the attribute name the desired text needs to be inserted.
        ///
        ///The type attribute defines which kind of connector it is. female connectors are being shipped as single parts in many cases.
        ///
        ///Fritzing version 0.8.0 allows the definition of multiple connection points via using different layers for the connectors.
        ///Currently a resistor has two connectors, one on the left and one on the right.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "connectors")]
        public Connectors Connectors
        {
            get
            {
                return connectorsField;
            }

            set
            {
                connectorsField = value;
            }
        }

        /// <summary>
        /// https://github.com/fritzing/fritzing-app/wiki/Fritzing-part-XML-reference#buses
        /// new since 0.8.0
        /// http://fritzing.org/wiki/you-are-here:-fzp-xml/#buses
        /// For some kind of complex parts, we might need more than two connectors,
        /// since there are bus connections such as RS232, RS485, USB, I2C, SPI.
        /// More specifically, new tag in "connector" is introduced for this purpose
        /// as well as new tag "buses" which defines those bus connections.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "buses")]
        public Buses Buses
        {
            get
            {
                return busesField;
            }

            set
            {
                busesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "url")]
        public string Url
        {
            get
            {
                return urlField;
            }

            set
            {
                urlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "referenceFile")]
        public string ReferenceFile
        {
            get
            {
                return referenceFileField;
            }

            set
            {
                referenceFileField = value;
            }
        }

        /// <summary>
        /// The part's identifier, read from an attribute; no uniqueness check is made here when
        /// many modules are loaded together.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "moduleId")]
        public string ModuleId
        {
            get
            {
                return moduleIdField;
            }

            set
            {
                moduleIdField = value;
            }
        }
    }

    /// <summary>
    /// the "properties" section is inside the "module" section and separate from "view" sections
    /// It seems like "properties" are sometimes required (needed for sorting), e.g. LEDs.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "properties")]
    public class Properties
    {

        /// <summary>
        /// Repeated "property" children are collected straight into this list; an empty section
        /// leaves it null rather than empty.
        /// </summary>
        private List<Property> propertyField;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "property")]
        public List<Property> Property
        {
            get
            {
                return propertyField;
            }

            set
            {
                propertyField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "layer")]
    public class Layer
    {

        /// <summary>
        /// The layer name is kept as text and not checked against any known set of layers.
        /// </summary>
        private string layerIdField;

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "layerId")]
        public string LayerId
        {
            get
            {
                return layerIdField;
            }

            set
            {
                layerIdField = value;
            }
        }
    }

    /// The fzp part's "layers" section can be found inside the "iconView -> layers" section,
    /// there is no "layers" definition at other places within the fzp file.
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "layers")]
    public class Layers
    {

        /// <summary>
        /// Repeated "layer" children sit beside the "image" attribute on the same element.
        /// </summary>
        private List<Layer> layerField;

        private string imageField;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "layer")]
        public List<Layer> Layer
        {
            get
            {
                return layerField;
            }

            set
            {
                layerField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "image")]
        public string Image
        {
            get
            {
                return imageField;
            }

            set
            {
                imageField = value;
            }
        }
    }

    /// "iconView" defines the appearance of the part as a tiny "icon",
    /// similar to emojis, e.g. next to the partname or as in a "bin".
    /// NOTE: This might be blank in some parts.
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "iconView")]
    public class IconView
    {

        private Layers layersField;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "layers")]
        public Layers Layers
        {
            get
            {
                return layersField;
            }

            set
            {
                layersField = value;
            }
        }
    }

    /// <summary>
    /// Per-view connector geometry: ties a connector to an SVG element id on a given layer, with an
    /// optional terminal id.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "p")]
    public class P
    {

        private string svgIdField;

        private string layerField;

        private string terminalIdField;

        private string hybridField;

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "svgId")]
        public string SvgId
        {
            get
            {
                return svgIdField;
            }

            set
            {
                svgIdField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "layer")]
        public string Layer
        {
            get
            {
                return layerField;
            }

            set
            {
                layerField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "terminalId")]
        public string TerminalId
        {
            get
            {
                return terminalIdField;
            }

            set
            {
                terminalIdField = value;
            }
        }

        /// <summary>
        /// Kept as raw text; no boolean parsing is done here.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "hybrid")]
        public string Hybrid
        {
            get
            {
                return hybridField;
            }

            set
            {
                hybridField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "nodeMember")]
    public class NodeMember
    {

        /// <summary>
        /// A bus groups connectors by id; these ids are not resolved against the part's connectors
        /// here.
        /// </summary>
        private string connectorIdField;

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "connectorId")]
        public string ConnectorId
        {
            get
            {
                return connectorIdField;
            }

            set
            {
                connectorIdField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "bus")]
    public class Bus
    {

        private List<NodeMember> nodeMemberField;

        private string idField;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "nodeMember")]
        public List<NodeMember> NodeMember
        {
            get
            {
                return nodeMemberField;
            }

            set
            {
                nodeMemberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id")]
        public string Id
        {
            get
            {
                return idField;
            }

            set
            {
                idField = value;
            }
        }
    }

    /// New tag in "connector" is introduced for this purpose as well as new tag "buses"
    /// which defines those bus connections.
    /// Fritzing can't handle bus connection automatically, so we need to tell Fritzing
    /// that they are bus connection, at the same time so that we can perform DRC.
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "buses")]
    public class Buses
    {

        private List<Bus> busField;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "bus")]
        public List<Bus> Bus
        {
            get
            {
                return busField;
            }

            set
            {
                busField = value;
            }
        }
    }

    /// <summary>
    /// https://github.com/fritzing/fritzing-app/wiki/Fritzing-part-XML-reference#modules-loading-modules-in-submoduleid
    /// "2) Uploading many parts in one file
    /// It is also possible to combine many parts in one file, e.g. for uploading
    /// all parts of a manufacturer in one file."
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "modules")]
    public class Modules
    {

        /// <summary>
        /// Lets one file carry several parts; each entry maps the same way as a standalone "module"
        /// root.
        /// </summary>
        private List<Module> moduleField;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "module")]
        public List<Module> Module
        {
            get
            {
                return moduleField;
            }

            set
            {
                moduleField = value;
            }
        }
    }
}
