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
		public void TheBlankTemplateIsBuiltIn ()
		{
			var blank = Assert.Single (TemplateManager.Shared.BuiltinItems, t => t.Title == "Blank");
			Assert.True (System.IO.File.Exists (blank.FilePath));
			Assert.Equal ("Blank.icircuit3d", blank.FileName);
			Assert.EndsWith ("Blank.jpg", blank.ThumbnailUrl);
		}
	}
}
