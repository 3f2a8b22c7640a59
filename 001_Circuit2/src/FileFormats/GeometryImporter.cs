using System.Runtime.CompilerServices;

namespace Circuit2.FileFormats
{
	/// <summary>
	/// Covers both SceneKit scenes and VRML models, with .WRL accepted as VRML.
	/// </summary>
	public class GeometryImporter : Importer
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public GeometryImporter ()
		{
			Extensions.Add (".SCN");
            Extensions.Add(".VRML");
            Extensions.Add(".WRL");
			Types.Add ("SceneKit");
            Types.Add("VRML");
        }
	}
}
