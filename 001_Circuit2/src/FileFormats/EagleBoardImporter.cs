using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using Circuit2.Elements;
using Circuit2.Elements.Boards;
using Circuit2.FileFormats.Eagle;

namespace Circuit2.FileFormats
{
	public class EagleBoardImporter : Importer
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public EagleBoardImporter ()
		{
			Extensions.Add (".BRD");
#if DEBUG
			Extensions.Add (".BRD_XML");
#endif
			Types.Add ("EAGLE");
		}

		/// <summary>
		/// The board file becomes one board, which keeps it. It is read here, into the boards' cache
		/// of read files, so a file that cannot be read fails the import: one that is no XML is a
		/// binary board of EAGLE before 6.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override Task<Element[]> CreateElementsAsync (Elements.Circuit circuit, string fileName, byte[] data)
		{
			var file = new FileData { FileName = fileName, Bytes = data };
			try {
				_ = EagleBoard.readerCache[file];
			}
			catch (XmlException) {
				new EagleBinaryReader (new MemoryStream (data)).Read ();
			}
			return Task.FromResult (new Element[] { new EagleBoard { Name = Path.GetFileNameWithoutExtension (fileName), File = file } });
		}
	}
}
