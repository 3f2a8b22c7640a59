using System;
using System.Collections.Generic;

namespace Circuit2.FileFormats.Eagle
{
    /// <summary>
    /// Unpacks a binary EAGLE file (before version 6) into its entries. How those files are packed
    /// is laid down nowhere in this code, so none is unpacked: EAGLE 6 and later write XML, which
    /// EagleXDocumentReader reads.
    /// </summary>
    public class EDecompression
    {
        public const string Unknown = "Binary EAGLE files (before version 6) are not read: save the board with EAGLE 6 or later, which writes XML.";

        public class FileEntry
        {
            public byte[] FileData = Array.Empty<byte>();
        }

        public List<FileEntry> FileEntries { get; } = new List<FileEntry>();

        public EDecompression(ReadOnlyMemory<byte> data, int capacity)
        {
        }

        public EDecompression Decompress() => throw new NotSupportedException(Unknown);
    }
}
