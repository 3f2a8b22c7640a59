using System.Runtime.CompilerServices;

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
	}
}
