using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Foundation;
using UIKit;
using Circuit2.Elements;

namespace Circuit2
{
    /// <summary>
    /// Reads and writes circuits as BSON documents, and copies of elements as BSON on the
    /// pasteboard. Elements keep their types and the references between them (a wire's ports
    /// name the elements they belong to).
    /// </summary>
    public static class CircuitLoader
    {
        public static JsonSerializer CreateSerializer()
        {
            var s = JsonSerializer.Create(new JsonSerializerSettings {
                TypeNameHandling = TypeNameHandling.Auto,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ContractResolver = new ReadBackContractResolver(),
                ObjectCreationHandling = ObjectCreationHandling.Auto,
            });
            s.Converters.Add(new UIColorConverter());
            return s;
        }

        /// <summary>
        /// True when the stream holds a BSON document with a circuit.
        /// </summary>
        public static bool TryLoadBson(Stream stream)
        {
            try
            {
                using (var reader = new BsonDataReader(stream) { CloseInput = false })
                {
                    var doc = JToken.ReadFrom(reader) as JObject;
                    return doc?[nameof(CircuitDocument.SaveData.Circuit)] is JObject;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Elements.Circuit LoadBson(Stream stream)
        {
            using (var reader = new BsonDataReader(stream) { CloseInput = false })
            {
                var data = CreateSerializer().Deserialize<CircuitDocument.SaveData>(reader);
                var circuit = data?.Circuit;
                // Building the circuit registered undos for every part added; a loaded circuit
                // starts with nothing to undo.
                circuit?.ClearUndo();
                return circuit;
            }
        }

        public static void SaveBson(Elements.Circuit circuit, Stream stream)
        {
            using (var writer = new BsonDataWriter(stream) { CloseOutput = false })
            {
                CreateSerializer().Serialize(writer, new CircuitDocument.SaveData { Circuit = circuit });
            }
        }

        /// <summary>
        /// An Eagle board (an XML file whose root is eagle) converted to a circuit holding the
        /// board, its pads the board's pins; other XML gives no circuit, and a file that is not
        /// XML gives the reader's error.
        /// </summary>
        public static (Elements.Circuit Circuit, Exception Error) TryConvertFromEagle(Stream stream)
        {
            try
            {
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                var bytes = copy.ToArray();
                var root = XDocument.Load(new MemoryStream(bytes)).Root;
                if (root?.Name.LocalName != "eagle")
                {
                    return (null, null);
                }
                var circuit = new Elements.Circuit();
                circuit.Add(new Elements.Boards.EagleBoard { File = new FileData { FileName = "board.brd", Bytes = bytes } });
                return (circuit, null);
            }
            catch (Exception ex)
            {
                return (null, ex);
            }
        }

        public static byte[] ToBson<T>(T value)
        {
            using (var mem = new MemoryStream())
            {
                using (var writer = new BsonDataWriter(mem))
                {
                    CreateSerializer().Serialize(writer, value, typeof(T));
                }
                return mem.ToArray();
            }
        }

        public static T FromBson<T>(byte[] data)
        {
            using (var reader = new BsonDataReader(new MemoryStream(data)))
            {
                // A top-level array is read as a BSON document whose members are its items.
                reader.ReadRootValueAsArray = typeof(T).IsArray;
                return CreateSerializer().Deserialize<T>(reader);
            }
        }

        /// <summary>
        /// Puts the elements on the pasteboard under the BSON pasteboard type.
        /// </summary>
        public static void Copy(UIPasteboard pasteboard, Element[] elements)
        {
            pasteboard.SetData(NSData.FromArray(ToBson(new Element.PasteboardData(elements))), Element.BsonPasteboardType);
        }

        /// <summary>
        /// New elements made from those on the pasteboard, or null when it holds none.
        /// </summary>
        public static Element[] Paste(UIPasteboard pasteboard)
        {
            var data = pasteboard.DataForPasteboardType(Element.BsonPasteboardType);
            return data == null ? null : FromBson<Element.PasteboardData>(data.ToArray())?.Elements;
        }

        public static T Clone<T>(T value)
        {
            return FromBson<T>(ToBson(value));
        }

        /// <summary>
        /// Only what can be set again is written: members without a public setter are left out,
        /// unless marked with JsonProperty.
        /// </summary>
        class ReadBackContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (member is PropertyInfo pi && !p.Writable && pi.GetCustomAttribute<JsonPropertyAttribute>() == null)
                {
                    p.ShouldSerialize = _ => false;
                }
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                // PasteboardData is made through its constructor, from its Elements.
                if (objectType == typeof(Element.PasteboardData))
                {
                    c.Properties[nameof(Element.PasteboardData.Elements)].ShouldSerialize = _ => true;
                }
                return c;
            }
        }

        class UIColorConverter : JsonConverter<UIColor>
        {
            public override void WriteJson(JsonWriter writer, UIColor value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, value.CGColor.Components);
            }

            public override UIColor ReadJson(JsonReader reader, Type objectType, UIColor existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var c = serializer.Deserialize<double[]>(reader);
                return c == null ? null : new UIColor(c[0], c[1], c[2], c[3]);
            }
        }
    }
}
