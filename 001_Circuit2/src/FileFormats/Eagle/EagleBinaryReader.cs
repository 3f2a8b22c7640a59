#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Graph3D.Vrml;
using Microsoft.AppCenter.Crashes;
using NGraphics;

namespace Circuit2.FileFormats.Eagle
{
    /// <summary>
    /// What a reader read: a library file's library, or a board with the libraries it carries,
    /// and the layers.
    /// </summary>
    public class EagleFile
    {
        public Library? Library      { set; get; }
        public Board?   Board        { set; get; }
        
        public List<Layer>? Layers     { set; get; } = new List<Layer>();

        public Grid Grid { get; } = new Grid();

        IEnumerable<Library> Libraries => (Board?.Libraries ?? new List<Library>()).Append(Library).OfType<Library>();

        public void AddElement(Layer layer) => Layers?.Add(layer);

        /// <summary>
        /// With create, a library not found is made: one of the board's, or the file's own.
        /// </summary>
        public Library? LibraryByName(string name, bool create)
        {
            var lib = Libraries.FirstOrDefault(l => l.Name == name);
            if (lib == null && create)
            {
                lib = new Library { Name = name };
                if (Board != null) Board.Libraries.Add(lib); else Library = lib;
            }
            return lib;
        }

        public Package? PackageByName(string name) => Libraries.SelectMany(l => l.Packages).FirstOrDefault(p => p.Name == name);
    }

    public abstract class EagleReader
    {
        public abstract EagleFile  Read();
    }

    public partial class EagleBinaryReader : EagleReader
    {
        private Library?                 library;
        private Board?                   board;
        private readonly List<Layer>     layers = new List<Layer>();
        private readonly Dictionary<int, Layer> layerIndex = new Dictionary<int, Layer>();
        private readonly ReadOnlyMemory<byte>   memory;
        private          EagleFile?             eagleFile;
        private          int                    stringIndex;
        private readonly string[]               strings;

        /// <summary>
        /// Scale for turning raw integer coordinates from the file into working units; for example,
        /// a raw value of 25400 gives 2.54.
        /// </summary>
        const float unitScale = 1E-04f;
        
        public EagleBinaryReader(Stream stream)
        {
            // The whole stream is loaded at once, so it must report its length; sizes above int
            // range overflow the array.
            var data = new byte[stream.Length];
            stream.ReadExactly(data);
            this.memory = new ReadOnlyMemory<byte>(data);
            var eDecompressor = new EDecompression(this.memory, 21000);
            var destination = eDecompressor.Decompress();
            // Only the first decompressed entry is used; its text is split on NUL, so each record
            // is one string, read in order through stringIndex.
            this.strings = System.Text.Encoding.Default.GetString(destination.FileEntries.First().FileData).Split('\0');
        }
        
        /// <summary>
        /// The records of the binary format (EAGLE before version 6) are laid down nowhere in this
        /// code; EDecompression stops the reader before it gets here.
        /// </summary>
        public override EagleFile Read() => throw new NotSupportedException(EDecompression.Unknown);

        int indent = 0;

        void Note(string f, params object[] args)
        {
            // Indentation comes from a fixed run of spaces, so indent beyond its length throws in
            // Substring.
            var s = "                                              ".Substring(0, indent);
            
            Console.WriteLine(s + $"{this.stringIndex.ToString("D3")}: "+f, args);
        }
        void Note(object f)
        {
            var s = "                                              ".Substring(0, indent);
            
            Console.WriteLine(s + $"{this.stringIndex.ToString("D3")}: "+f);
        }

        void ReadStart(ReadOnlySpan<byte> s, ref ReadOnlySpan<byte> rest)
        {
            // Takes the next string and advances the shared cursor; calls must happen in file
            // order, and reading past the end throws.
            var v = this.strings[this.stringIndex++];

            // Each start record deepens the indent by 2 before logging, so nested records print
            // one level further in.
            indent += 2;
            Note(v);
        }

        void ResolveContactRefs(Board e)
        {
        }

    }

}
