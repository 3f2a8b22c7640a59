using System;
using System.Linq;
using Foundation;

namespace Circuit2
{
    /// <summary>
    /// A file attached to a document, with its content, hash and compression format.
    /// </summary>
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

        double dpi = 72;

        /// <summary>
        /// The image's dots per inch, for a file that holds one.
        /// </summary>
        public double Dpi {
            get { return dpi; }
            set {
                dpi = value;
            }
        }

        /// <summary>
        /// The image the file holds.
        /// </summary>
        public UIKit.UIImage GetUIImage () => UIKit.UIImage.LoadFromData (NSData.FromArray (bytes ?? new byte[0]));

        /// <summary>
        /// The text after the last '.', lower-cased; a name with no dot returns the whole name, and
        /// a null name throws.
        /// </summary>
        public string Extension {
            get { return fileName.Split ('.').Last ().ToLowerInvariant (); }
        }
    }
}
