/*
 * Lets SceneKit and VRML model files be imported, wrapping each file, without parsing it, as one
 * imported geometry named after the file.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Circuit2.Elements;
using Circuit2.Elements.Geometries;

namespace Circuit2.FileFormats
{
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

		/// <summary>
		/// The model file becomes one imported geometry, which keeps it.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override Task<Element[]> CreateElementsAsync (Elements.Circuit circuit, string fileName, byte[] data)
		{
			// Only the last extension is dropped from the name, so a file called model.v2.wrl
			// gives a geometry named model.v2.
			return Task.FromResult (new Element[] { new ImportedGeometry { Name = Path.GetFileNameWithoutExtension (fileName), File = new FileData { FileName = fileName, Bytes = data } } });
		}
	}
}
