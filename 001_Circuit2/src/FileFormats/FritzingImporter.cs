using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Circuit2.Elements;
using Circuit2.Elements.Boards;

namespace Circuit2.FileFormats
{
	/// <summary>
	/// Fritzing sketch files; the type name is shared with FritzingPartImporter.
	/// </summary>
	public class FritzingImporter : Importer
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public FritzingImporter ()
		{
			Extensions.Add (".FZZ");
			Types.Add ("Fritzing");
		}

		/// <summary>
		/// Each part file the sketch carries (.fzp, with the sketch's pictures) becomes a part.
		/// Fritzing's own parts, which a sketch names but does not carry, are not here.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override Task<Element[]> CreateElementsAsync (Elements.Circuit circuit, string fileName, byte[] data)
		{
			using (var zip = new ZipArchive (new MemoryStream (data))) {
				var pictures = zip.Entries.Where (e => e.Name.EndsWith (".svg", System.StringComparison.OrdinalIgnoreCase)).ToList ();
				return Task.FromResult (zip.Entries.Where (e => e.Name.EndsWith (".fzp", System.StringComparison.OrdinalIgnoreCase)).Select (fzp => {
					var part = new MemoryStream ();
					using (var partZip = new ZipArchive (part, ZipArchiveMode.Create, true))
						foreach (var e in pictures.Prepend (fzp))
							using (var from = e.Open ())
							using (var to = partZip.CreateEntry (e.FullName).Open ())
								from.CopyTo (to);
					return (Element)new FritzingPart { Name = Path.GetFileNameWithoutExtension (fzp.Name), File = new FileData { FileName = fzp.Name + "z", Bytes = part.ToArray () } };
				}).ToArray ());
			}
		}
	}
}
