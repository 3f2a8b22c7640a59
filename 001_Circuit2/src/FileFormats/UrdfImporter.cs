using System.Runtime.CompilerServices;

namespace Circuit2.FileFormats
{
	/// <summary>
	/// Robot description files, the one entry in RobotImporters.
	/// </summary>
	public class UrdfImporter : Importer
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public UrdfImporter ()
		{
			Extensions.Add (".URDF");
			Types.Add ("URDF");
		}
	}
}
