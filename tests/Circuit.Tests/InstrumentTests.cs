using System.IO;
using System.Linq;
using Circuit;
using Circuit.Elements;
using CrossGraphics;
using Xunit;

namespace Circuit.Tests
{
	public class InstrumentTests
	{
		[Fact]
		public void MeterShowsReadingsAndATouchPutsOneOnTheScope ()
		{
			var sim = DrawingTests.Divided ();
			var r2 = sim.Elements.OfType<ResistorElm> ().Last ();
			var scope = new Scope ();
			sim.AddScope (scope);
			var meter = new Multimeter { Element = r2, Bounds = new System.Drawing.RectangleF (0, 0, 300, 400), DrawElementTitle = false };
			// The handler lets a touched reading add its track to the scope.
			meter.ToggleScopeValue += (e, i) => scope.AddTrack (e, i);
			var w = new StringWriter ();
			meter.Draw (new SvgGraphics (w));
			// R2's 20/3 V is shown rounded to 6.67.
			Assert.Contains (">6.67</text>", w.ToString ());
			meter.TouchesBegan (new[] { new CanvasTouch { Location = new System.Drawing.PointF (10, 5) } }, CanvasKeys.None);
			// The touch near the meter's top adds exactly one plot, of current.
			Assert.Equal (ScopeValueType.Current, Assert.Single (scope.Plots).Type);

			// The mini scope shows the scope's tracks and is tapped.
			var mini = new MiniScope { Scope = scope, Bounds = new System.Drawing.RectangleF (0, 0, 100, 60) };
			Assert.True (mini.IsVisible);
			bool tapped = false;
			mini.Tapped += (s, e) => tapped = true;
			// The centre of the mini scope's bounds.
			mini.TouchesBegan (new[] { new CanvasTouch { Location = new System.Drawing.PointF (50, 30) } }, CanvasKeys.None);
			Assert.True (tapped);
		}
	}
}
