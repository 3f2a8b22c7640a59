using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;

namespace Circuit
{
	/// <summary>
	/// Writes the element help pages, either to a file path or to a given writer.
	/// </summary>
	public class HelpGenerator
	{
		private AddElementViewModel _viewModel;
		private string path;

		/// <summary>
		/// Create an instance of HelpGenerator using a specific output path.   This is intended to
		/// support Desktop and Web, prior to the creation of a CirSim instance.
		/// </summary>
		/// <param name="path">The output path for HelpGenerator.Generate.</param>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public HelpGenerator (string path, bool supportsAccelerometer)
			: this (new AddElementViewModel (supportsAccelerometer: supportsAccelerometer))
		{
			this.path = path;
		}

		/// <summary>
		/// Create an instance of HelpGenerator based on an AddElementViewModel.  Intended for
		/// use in Mobile where CirSim isn't explicitly instantiated, but we want to ensure that
		/// the Help content matches up to what is supported by the AddElementControl.
		/// </summary>
		/// <param name="viewModel">The viewmodel from the AddElementControl.</param>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public HelpGenerator (AddElementViewModel viewModel)
		{
			_viewModel = viewModel;
		}

		/// <summary>
		/// Writes to the path given at construction: a folder with an index page and a page for
		/// each element of the catalogue.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Generate ()
		{
			Directory.CreateDirectory (path);
			var elements = _viewModel.Elements.ToList ();
			using (var index = new HtmlWriter (Path.Combine (path, "index.html"), Strings.Get ("Help"))) {
				index.Heading (1, Strings.Get ("Elements"));
				index.Begin ("ul");
				foreach (var e in elements) {
					index.Begin ("li");
					index.Link (e.Name, PageName (e));
					index.End ();
				}
				index.End ();
			}
			foreach (var e in elements)
				using (var page = new HtmlWriter (Path.Combine (path, PageName (e)), e.Name))
					WriteElement (page, e);
		}

		/// <summary>
		/// Generate help in HTML
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Generate (TextWriter textWriter)
		{
			using (var w = new HtmlWriter (textWriter, Strings.Get ("Help")))
				foreach (var e in _viewModel.Elements)
					WriteElement (w, e);
		}

		static string PageName (LibraryElement e) => e.Element.GetType ().Name + ".html";

		/// <summary>
		/// An element's entry: its name, its group, its picture, what it is and where to read more.
		/// </summary>
		static void WriteElement (HtmlWriter w, LibraryElement e)
		{
			var elm = e.Element;
			w.Begin ("section");
			w.Heading (2, e.Name);
			w.Text ("p", Strings.Get (e.Category.ToString ()));
			w.Write (Picture (elm));
			if (elm.DocumentationHtml != null)
				w.Write (elm.DocumentationHtml);
			foreach (var link in elm.Links) {
				w.Begin ("p");
				w.Link (link, link);
				w.End ();
			}
			w.End ();
		}

		/// <summary>
		/// The element drawn as it stands in the catalogue, as SVG.
		/// </summary>
		static string Picture (CircuitElm elm)
		{
			var box = elm.boundingBox;
			box.Inflate (8, 8);
			var sw = new StringWriter ();
			var g = new SvgGraphics (sw);
			g.BeginDocument (box.Width, box.Height, false);
			elm.Circuit.PrepareDrawing (g);
			g.Translate (-box.X, -box.Y);
			elm.Draw (g);
			g.EndDocument ();
			return sw.ToString ();
		}
	}
}
