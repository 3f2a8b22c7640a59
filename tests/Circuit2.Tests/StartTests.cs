/*
 * Runs the app on its own thread with a temporary document path as its only argument, waits up to
 * ten seconds for Document.Path to report that path, then checks the delegates, the root document
 * browser and the document's path and description.
 */
using System;
using System.IO;
using System.Threading;
using Circuit2;
using Circuit2.Views;
using Foundation;
using UIKit;
using Xunit;

namespace Circuit2.Tests
{
	/// <summary>
	/// xUnit runs tests in the "Document" collection one at a time, so they never share Document
	/// state concurrently.
	/// </summary>
	[Collection ("Document")]
	public class StartTests
	{
		[Fact]
		public void MainShowsTheDocumentBrowserAndHandsItThePickedDocument ()
		{
			var path = Path.Combine (Path.GetTempPath (), "start-test.circuit");
			var main = new Thread (() => UIApplication.Main (new[] { path }, null, "AppDelegate"));
			main.Start ();
			try {
				var deadline = DateTime.UtcNow.AddSeconds (10);
				// If the deadline passes first, the loop ends anyway and the path assertion below
				// fails.
				while (Document.Path != path && DateTime.UtcNow < deadline)
					Thread.Sleep (10);

				var app = UIApplication.SharedApplication;
				Assert.IsType<AppDelegate> (app.Delegate);
				var browser = Assert.IsType<UIDocumentBrowserViewController> (app.KeyWindow.RootViewController);
				Assert.IsType<DocumentsBrowserDelegate> (browser.Delegate);
				Assert.True (browser.AllowsDocumentCreation);
				Assert.Equal (path, Document.Path);
				// The description is the file name without its extension: "start-test.circuit"
				// gives "start-test".
				Assert.Equal ("start-test", Document.Description);
			}
			finally {
				// Runs even when an assertion throws, so the app thread is always joined.
				NSRunLoop.Main.Stop ();
				main.Join ();
			}
		}
	}
}
