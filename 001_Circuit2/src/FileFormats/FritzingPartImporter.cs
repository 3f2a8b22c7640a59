using System.Runtime.CompilerServices;

namespace Circuit2.FileFormats
{
	/// <summary>
	/// Accepts single Fritzing part files in both the zipped and the plain form.
	/// </summary>
	public class FritzingPartImporter : Importer
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public FritzingPartImporter ()
		{
			Extensions.Add (".FZPZ");
			Extensions.Add (".FZPM");
			Types.Add ("Fritzing");
            // This importer shares the "Fritzing" type name with FritzingImporter and adds FZPZ.
            Types.Add("FZPZ");
        }
	}
}
