using System.Linq;
using System.IO;
using CirSimLib;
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
		{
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
		}

		/// <summary>
		/// Writes to the path given at construction.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Generate ()
		{
		}

		/// <summary>
		/// Generate help in HTML
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Generate (TextWriter textWriter)
		{
		}
	}
}
