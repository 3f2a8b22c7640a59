using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Serialization;
using Circuit2.FileFormats.Fritzing;
using SceneKit;

namespace Circuit2.Elements.Boards
{
    public partial class FritzingPart
    {
        /// <summary>
        /// Shows the part read from its file in its colour.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowInColor()
        {
            UpdateColor();
        }

        /// <summary>
        /// Reads a part: a .fzpz archive of the part's .fzp and its pictures (or the .fzp alone).
        /// The template is a plate the size of the breadboard picture, once in each colour of the
        /// palette (child "Row{n}" in colour n); each connector is a port at the middle of its shape
        /// in that picture, or else in a row along the plate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static LoadedBoard LoadPart(FileData file)
        {
            var entries = new Dictionary<string, byte[]>();
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(file.Bytes)))
                {
                    foreach (var e in zip.Entries)
                    {
                        using (var s = e.Open())
                        using (var m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            entries[e.FullName] = m.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                entries[file.FileName + ".fzp"] = file.Bytes;
            }
            var module = (Module)new XmlSerializer(typeof(Module)).Deserialize(new MemoryStream(entries.First(e => e.Key.EndsWith(".fzp", StringComparison.OrdinalIgnoreCase)).Value));
            var image = Path.GetFileName(module.Views?.BreadboardView?.Layers?.Image ?? "");
            var svg = entries.Where(e => image != "" && e.Key.EndsWith(image, StringComparison.OrdinalIgnoreCase)).Select(e => XDocument.Load(new MemoryStream(e.Value)).Root).FirstOrDefault();

            // The picture's size in millimetres, and millimetres per unit of its drawing.
            var width = Length(svg?.Attribute("width")?.Value) ?? 10;
            var height = Length(svg?.Attribute("height")?.Value) ?? 10;
            var box = svg?.Attribute("viewBox")?.Value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            var scale = box?.Length == 4 && box[2] > 0 ? width / box[2] : 1;

            var connectors = module.Connectors?.Connector ?? new List<Connector>();
            var portDefs = connectors.Select((c, i) =>
            {
                var shape = svg?.Descendants().FirstOrDefault(x => (string)x.Attribute("id") == c.Views?.BreadboardView?.P?.SvgId);
                double Get(string name) => double.Parse((string)shape?.Attribute(name) ?? "0", CultureInfo.InvariantCulture);
                var (x, y) = shape == null ? (width * (i + 1) / (connectors.Count + 1), height / 2) :
                    shape.Attribute("cx") != null ? (Get("cx") * scale, Get("cy") * scale) :
                    ((Get("x") + Get("width") / 2) * scale, (Get("y") + Get("height") / 2) * scale);
                return new BoardPortDef(c.Name ?? c.Id, new SCNVector3((x - width / 2) * Global.mm, 0.8 * Global.mm, (y - height / 2) * Global.mm));
            }).ToArray();

            var template = new SCNNode { Name = module.Title };
            for (var n = 0; n < PartsLibrary.Colors.Length; n++)
            {
                var plate = SCNBox.Create(width * Global.mm, 1.6 * Global.mm, height * Global.mm, 0);
                plate.FirstMaterial.Diffuse.Contents = PartsLibrary.Colors[n].ui;
                template.AddChildNode(new SCNNode { Name = "Row" + n, Geometry = plate });
            }
            return new LoadedBoard(template, portDefs, new BoardLedDef[0]);
        }

        /// <summary>
        /// "0.3in", "7.62mm" or "1cm" in millimetres; null for none.
        /// </summary>
        static double? Length(string text)
        {
            var m = Regex.Match(text ?? "", @"^([0-9.]+)(in|mm|cm)$");
            return m.Success ? double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * (m.Groups[2].Value == "in" ? 25.4 : m.Groups[2].Value == "cm" ? 10 : 1) : (double?)null;
        }
    }
}
