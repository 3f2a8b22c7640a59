/*
 * Tests the element catalogue's view model, the help generator and the parts list. The catalogue
 * is checked for search, the digital filter and subsystem support; the help output for one page
 * per catalogue element, plus an index, with display names and links rather than resource keys.
 * The parts list is checked for merging and sorting.
 */
using System.IO;
using System.Linq;
using Circuit;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
	public class CatalogueTests
	{
		[Fact]
		public void SearchAndCategoriesFilterTheCatalogue ()
		{
			var vm = new AddElementViewModel ();
			// Unfiltered count, used later to prove that clearing every filter restores the full
			// list.
			int all = vm.Elements.Count ();
			vm.SearchText = "res";
			Assert.Contains (vm.Elements, e => e.Element is ResistorElm);
			Assert.True (vm.Elements.Count () < all);
			vm.SearchText = "";
			vm.FilterDigital = true;
			// With the search cleared, the digital filter alone leaves only gate elements.
			Assert.All (vm.Elements, e => Assert.IsAssignableFrom<GateElm> (e.Element));
			vm.FilterDigital = false;
			Assert.Equal (all, vm.Elements.Count ());
			// Without subsystem support, no entry of the Circuit category is offered.
			Assert.DoesNotContain (new AddElementViewModel (supportsSubsystems: false).Elements, e => e.Category == LibraryCategory.Circuit);
		}

		[Fact]
		public void HelpHasAPagePerElement ()
		{
			// A fresh temp folder, so the exact file comparison below sees only this run's output.
			var dir = Path.Combine (Path.GetTempPath (), "help-" + System.Guid.NewGuid ());
			new HelpGenerator (dir, true).Generate ();
			var names = new AddElementViewModel ().Elements.Select (e => e.Element.GetType ().Name + ".html");
			// Sorted on both sides, so this checks file names as a set: one page per element, plus
			// index.html, and nothing else.
			Assert.Equal (names.Append ("index.html").OrderBy (n => n), Directory.GetFiles (dir).Select (Path.GetFileName).OrderBy (n => n));
			Assert.Contains ("<svg ", File.ReadAllText (Path.Combine (dir, "ResistorElm.html")));
			Directory.Delete (dir, true);
		}

		[Fact]
		public void CatalogueAndHelpShowWordsNotKeys ()
		{
			var vm = new AddElementViewModel ();
			Assert.Contains ("Resistor", vm.Elements.Select (e => e.Name));
			Assert.Contains ("AND Gate", vm.Elements.Select (e => e.Name));
			var help = new StringWriter ();
			new HelpGenerator (vm).Generate (help);
			Assert.Contains ("href=\"https://en.wikipedia.org/wiki/Capacitor\"", help.ToString ());
			Assert.DoesNotContain ("ElementDescriptionUrl", help.ToString ());
		}

		[Fact]
		public void PartsListMergesAndSorts ()
		{
			var parts = new PartsList (DrawingTests.Divided ().Elements);
			// Items must already be in ordinal order by type.
			Assert.Equal (parts.Items.OrderBy (i => i.Type, System.StringComparer.Ordinal).Select (i => i.Type), parts.Items.Select (i => i.Type));
			Assert.Equal (2, parts.Items.Single (i => i.Type == "WireElm").Count);
			Assert.StartsWith ("<table><tr><td>1</td><td>GroundElm</td>", parts.Html);
		}

		[Fact]
		public void PartsListKeepsResistances ()
		{
			var sim = Circuits.LoadDump ("r 0 0 0 32 0 1000\nr 16 0 16 32 0 1000\nr 32 0 32 32 0 1000\nr 48 0 48 32 0 2200\n");
			var parts = new PartsList (sim.Elements);
			// The three 1000 Ω resistors merge into one row with a count of 3, while the 2200 Ω
			// one keeps its own row, so rows split on properties as well as type.
			Assert.Equal (new[] { "3 Resistance: 1000", "1 Resistance: 2200" }, parts.Items.Select (i => i.Count + " " + i.PropertiesString));
		}
	}
}
