using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Circuit
{
	/// <summary>
	/// Writes nested HTML; elmStack records open tags so End can close them in order.
	/// </summary>
	public class HtmlWriter: IDisposable
	{
		private TextWriter w;
		private Stack<string> elmStack;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public HtmlWriter (TextWriter w, string title)
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public HtmlWriter (TextWriter w)
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public HtmlWriter (string path, string title)
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public HtmlWriter (string path)
		{
		}

		/// <summary>
		/// Disposing should come after every Begin has a matching End so all tags close.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Dispose ()
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Begin (string name)
		{
		}

		/// <summary>
		/// Closes the most recently begun element.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void End ()
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Text (string name, string text)
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Heading (int hlevel, string text)
		{
		}

		/// <summary>
		/// maxSize bounds the image dimension in pixels, defaulting to 96.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Image (string src, int maxSize = 96, string alt = "")
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Link (string text, string url)
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Write (string html)
		{
		}
	}
}
