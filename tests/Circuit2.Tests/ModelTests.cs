using System.Linq;
using Circuit2.Elements;
using Circuit2.Elements.Actuators;
using Circuit2.Elements.Batteries;
using Circuit2.Elements.Circuit1;
using Circuit2.Model;
using Foundation;
using Xunit;

namespace Circuit2.Tests
{
	public class ModelTests
	{
		[Fact]
		public void WorkspaceSettingsAreStoredAndRestored ()
		{
			var w = new Workspace ();
			w.FastRendering ();
			w.FStop = 8;
			w.SurfaceType = SurfaceType.Grid;

			var stored = NSUserDefaults.StandardUserDefaults.StringForKey ("Workspace_" + w.Uid);
			var restored = new Workspace ();
			using (var s = new Scanner (stored))
				restored.DeserializeMembers (s);

			Assert.Equal (8, restored.FStop);
			Assert.Equal (SurfaceType.Grid, restored.SurfaceType);
			Assert.False (restored.HDR);
			Assert.True (new Workspace ().HDR);
		}

		[Fact]
		public void TheLibraryListsItsCategoriesAndEveryItemCreatesItsPart ()
		{
			var library = Library.Load ();

			Assert.Equal (new[] { "Physical Elements", "Symbols", "Chips" }, library.Items.Select (c => c.Title));
			Assert.Equal (library.All.Count, library.Items.Sum (c => c.Children.Count));
			Assert.All (library.All, i => Assert.NotNull (i.Create ().Node));
			Assert.IsType<DCMotor> (library.All.Single (i => i.Title == "DC Motor").Create ());
			Assert.Equal (14, library.All.Single (i => i.Title == "IC4000").Create ().Ports.Count);
		}

		[Fact]
		public void AFlatChipTakesPartInTheCircuitThroughItsElement ()
		{
			var c = new Elements.Circuit ();
			var b = new AABattery { Voltage = 3 };
			var r = Assert.IsType<Chip> (Library.Load ().All.Single (i => i.Title == "Resistor").Create ());
			c.Add (b);
			c.Add (r);
			c.Add (new Wire (b.Ports[0], r.Ports[0]));
			c.Add (new Wire (r.Ports[1], b.Ports[1]));

			var s = new Simulation (c.Children.OfType<Wire> ().ToList (), true);
			s.Update (true);

			Assert.Equal (3, r.Ports[0].Voltage, 3);
			Assert.Equal (0.003, r.Current, 6);
		}

		[Fact]
		public void TheBlankTemplateIsBuiltIn ()
		{
			var blank = Assert.Single (TemplateManager.Shared.BuiltinItems, t => t.Title == "Blank");
			Assert.True (System.IO.File.Exists (blank.FilePath));
			Assert.Equal ("Blank.icircuit3d", blank.FileName);
			Assert.EndsWith ("Blank.jpg", blank.ThumbnailUrl);
		}
	}
}
