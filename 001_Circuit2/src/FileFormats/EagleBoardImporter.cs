using System.Runtime.CompilerServices;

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
	}
}
