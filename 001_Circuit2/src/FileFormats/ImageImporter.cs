using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Circuit2.Elements;

namespace Circuit2.FileFormats
{
	/// <summary>
	/// Raster images; JPG and JPEG both map to the one Image type.
	/// </summary>
	public class ImageImporter : Importer
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public ImageImporter ()
		{
			Extensions.Add (".PNG");
			Extensions.Add (".JPG");
			Extensions.Add (".JPEG");
			Types.Add ("Image");
		}

		/// <summary>
		/// The picture becomes an image part at the file's dots per inch, 0.1 mm thick.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override Task<Element[]> CreateElementsAsync (Elements.Circuit circuit, string fileName, byte[] data)
		{
			var file = new FileData { FileName = fileName, Bytes = data };
			return Task.FromResult (new Element[] { new Image { Name = Path.GetFileNameWithoutExtension (fileName), File = file, Dpi = file.Dpi, Thickness = 0.1 } });
		}
	}
}
