using System.Runtime.CompilerServices;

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
	}
}
