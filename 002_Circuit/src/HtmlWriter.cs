/*
 * Writes HTML to a TextWriter and keeps a stack of open elements, so End closes the most recent
 * Begin and Dispose closes whatever is still open. Constructors with a title start a full page and
 * leave body open. Those with a path open the file themselves and close it on Dispose, while a
 * writer passed in is only flushed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;

namespace Circuit
{
	public class HtmlWriter: IDisposable
	{
		private TextWriter w;
		/// <summary>
		/// Names of elements opened by Begin and not yet ended. End on an empty stack throws, as
		/// Stack.Pop does.
		/// </summary>
		private Stack<string> elmStack;

		/// <summary>
		/// Whether the writer was opened here, and so is closed here.
		/// </summary>
		private bool ownsWriter;

		/// <summary>
		/// A whole page: its head with the title, and its body open for writing.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public HtmlWriter (TextWriter w, string title)
			: this (w)
		{
			w.WriteLine ("<!DOCTYPE html>");
			Begin ("html");
			// Raw markup written through Write is not on the stack, so head is opened and closed
			// by hand here.
			Write ("<head><meta charset=\"utf-8\">");
			Text ("title", title);
			Write ("</head>");
			Begin ("body");
		}

		/// <summary>
		/// A part of a page.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public HtmlWriter (TextWriter w)
		{
			this.w = w;
			elmStack = new Stack<string> ();
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public HtmlWriter (string path, string title)
			: this (new StreamWriter (path), title)
		{
			// Set after chaining, because only this constructor knows it created the StreamWriter.
			ownsWriter = true;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public HtmlWriter (string path)
			: this (new StreamWriter (path))
		{
			ownsWriter = true;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Dispose ()
		{
			// The page's own html and body, begun by the constructor, close here.
			while (elmStack.Count > 0)
				End ();
			if (ownsWriter)
				w.Dispose ();
			else
				w.Flush ();
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Begin (string name)
		{
			w.Write ("<" + name + ">");
			elmStack.Push (name);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void End ()
		{
			w.WriteLine ("</" + elmStack.Pop () + ">");
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Text (string name, string text)
		{
			// The text is HTML-encoded, and null is written as empty.
			w.WriteLine ("<" + name + ">" + WebUtility.HtmlEncode (text ?? "") + "</" + name + ">");
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Heading (int hlevel, string text)
		{
			Text ("h" + hlevel, text);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Image (string src, int maxSize = 96, string alt = "")
		{
			// maxSize caps both width and height, in pixels.
			w.WriteLine ("<img src=\"" + WebUtility.HtmlEncode (src) + "\" alt=\"" + WebUtility.HtmlEncode (alt) + "\" style=\"max-width:" + maxSize + "px;max-height:" + maxSize + "px\">");
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Link (string text, string url)
		{
			w.WriteLine ("<a href=\"" + WebUtility.HtmlEncode (url) + "\">" + WebUtility.HtmlEncode (text) + "</a>");
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Write (string html)
		{
			// Written unescaped and outside the element stack, so the caller must pass complete
			// markup.
			w.Write (html);
		}
	}
}
