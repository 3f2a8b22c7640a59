/*
 * Lets .fzpz and .fzpm files be imported under the Fritzing and FZPZ types, turning each file into
 * a single part that holds its bytes under the given file name.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Circuit2.Elements;
using Circuit2.Elements.Boards;

namespace Circuit2.FileFormats
{
	public class FritzingPartImporter : Importer
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public FritzingPartImporter ()
		{
			Extensions.Add (".FZPZ");
			Extensions.Add (".FZPM");
			Types.Add ("Fritzing");
            Types.Add("FZPZ");
        }

		/// <summary>
		/// The part file becomes one part, which keeps it.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override Task<Element[]> CreateElementsAsync (Elements.Circuit circuit, string fileName, byte[] data)
		{
			// The bytes are stored as given; nothing here opens or checks the archive.
			return Task.FromResult (new Element[] { new FritzingPart { Name = Path.GetFileNameWithoutExtension (fileName), File = new FileData { FileName = fileName, Bytes = data } } });
		}
	}
}
