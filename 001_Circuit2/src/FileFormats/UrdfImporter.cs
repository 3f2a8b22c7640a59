/*
 * Lets a .urdf file be imported under the URDF type, parsing the robot at once and returning its
 * link solids followed by its joints in an already finished task.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Circuit2.Elements;
using Circuit2.FileFormats.Urdf;

namespace Circuit2.FileFormats
{
	public class UrdfImporter : Importer
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public UrdfImporter ()
		{
			Extensions.Add (".URDF");
			Types.Add ("URDF");
		}

		/// <summary>
		/// The robot's links become solids and its joints join them.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override Task<Element[]> CreateElementsAsync (Elements.Circuit circuit, string fileName, byte[] data)
		{
			// A file that cannot be read throws from this call itself, not through the returned
			// task.
			return Task.FromResult (new UrdfDocument (data).CreateElements ());
		}
	}
}
