/*
 * Base for the importers: each subclass fills its extension set and type list in its constructor,
 * and the static arrays hold one instance of each, grouped by kind. AllImporters joins the
 * circuit, robot, image and geometry groups in that order. AllTypes gathers every type of them,
 * compared without regard to case, so Fritzing, which two importers name, counts once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Circuit2.Elements;

namespace Circuit2.FileFormats
{
	public abstract class Importer
	{
		readonly HashSet<string> extensions = new HashSet<string>();
		readonly List<string> types = new List<string>();

		public static readonly Importer[] RobotImporters = new Importer[] {
			new UrdfImporter(),
		};

		public static readonly Importer[] ImageImporters = new Importer[] {
			new ImageImporter(),
		};

		public static readonly Importer[] GeometryImporters = new Importer[] {
			new GeometryImporter (),
		};

		public static readonly Importer[] CircuitImporters = new Importer[] {
			new EagleBoardImporter(),
			new FritzingPartImporter(),
			new FritzingImporter(),
		};

		/// <summary>
		/// This must stay below the four group arrays: static fields are set in text order, and
		/// placed above them it would read arrays that are still null.
		/// </summary>
		public static readonly Importer[] AllImporters = CircuitImporters.Concat(RobotImporters).Concat(ImageImporters).Concat(GeometryImporters).ToArray();

		public static readonly HashSet<string> AllTypes = new HashSet<string> (
			from i in AllImporters
			from t in i.Types
			select t, StringComparer.OrdinalIgnoreCase);

		[MethodImpl (MethodImplOptions.NoInlining)]
		public abstract Task<Element[]> CreateElementsAsync (Elements.Circuit circuit, string fileName, byte[] data);

		public HashSet<string> Extensions
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get
			{
				return extensions;
			}
		}

		public List<string> Types
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get
			{
				return types;
			}
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		protected Importer ()
		{
		}
	}
}
