/*
 * Holds a file's name, raw bytes, hash string and compression format, with plain setters that
 * check or recompute nothing. The remaining members are views computed from those fields on each
 * call. Dpi parses the bytes with MetadataExtractor, GetUIImage decodes them with UIKit, and
 * Extension derives the type from the name.
 */
using System;
using System.Linq;
using Foundation;
using MetadataExtractor;
using MetadataExtractor.Formats.Jfif;
using MetadataExtractor.Formats.Png;

namespace Circuit2
{
    public class FileData : Entity
    {
        string fileName;
        byte[] bytes;
        string hash;
        CompressionFormat compression;

        public enum CompressionFormat
        {
            None,
            ZipArchive
        }

        public string FileName {
            get { return fileName; }
            set {
                fileName = value;
            }
        }

        public byte[] Bytes {
            get { return bytes; }
            set {
                bytes = value;
            }
        }

        public string Hash {
            get { return hash; }
            set {
                hash = value;
            }
        }

        public CompressionFormat Compression {
            get { return compression; }
            set {
                compression = value;
            }
        }

        /// <summary>
        /// The image's dots per inch, as the file gives them (a PNG's pHYs in dots a metre, a
        /// JPEG's JFIF density in dots an inch or a centimetre); 72 where it gives none.
        /// </summary>
        public double Dpi {
            get {
                try {
                    // Null bytes are parsed as an empty stream instead of throwing.
                    var dirs = ImageMetadataReader.ReadMetadata (new System.IO.MemoryStream (bytes ?? new byte[0]));
                    // Only unit specifier 1 (metres) is used; e.g. 2835 dots a metre × 0.0254 ≈
                    // 72.0 dpi.
                    foreach (var d in dirs.OfType<PngDirectory> ())
                        if (d.TryGetInt32 (PngDirectory.TagUnitSpecifier, out var unit) && unit == 1 && d.TryGetInt32 (PngDirectory.TagPixelsPerUnitX, out var perMetre))
                            return perMetre * 0.0254;
                    // Unit 0 (aspect ratio only) is skipped, and any unit other than 1 is scaled
                    // as centimetres; e.g. 118 dots a cm × 2.54 ≈ 299.7 dpi.
                    foreach (var d in dirs.OfType<JfifDirectory> ())
                        if (d.TryGetInt32 (JfifDirectory.TagUnits, out var unit) && unit > 0 && d.TryGetInt32 (JfifDirectory.TagResX, out var x))
                            return unit == 1 ? x : x * 2.54;
                }
                catch (Exception e) when (e is ImageProcessingException || e is System.IO.IOException) {
                }
                // Reached when no directory gave a density or parsing threw one of the two caught
                // types; any other exception propagates.
                return 72;
            }
        }

        /// <summary>
        /// The image the file holds.
        /// </summary>
        public UIKit.UIImage GetUIImage () => UIKit.UIImage.LoadFromData (NSData.FromArray (bytes ?? new byte[0]));

        /// <summary>
        /// The text after the last dot, lowercased: 'Board.PNG' gives 'png', a name with no dot
        /// gives the whole name lowercased, and a null fileName throws.
        /// </summary>
        public string Extension {
            get { return fileName.Split ('.').Last ().ToLowerInvariant (); }
        }
    }
}
