using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
	public class SupportTests
	{
		[Fact]
		public void UpdaterRunsPausesAndStopsOnItsThread ()
		{
			var sim = Circuits.Load ("rc.txt");
			var updater = new CircuitUpdater (sim);
			updater.Run ();
			// Times out after 5 s; the assert that follows then fails rather than hanging.
			SpinWait.SpinUntil (() => sim.SimTime > 0, 5000);
			Assert.True (sim.SimTime > 0);
			updater.Pause ();
			// The sleeps give the updater thread time to advance if it were still running, so
			// equal times show that nothing ran.
			Thread.Sleep (300);
			double paused = sim.SimTime;
			Thread.Sleep (300);
			Assert.Equal (paused, sim.SimTime);
			updater.Run ();
			SpinWait.SpinUntil (() => sim.SimTime > paused, 5000);
			Assert.True (sim.SimTime > paused);
			updater.Stop ();
			Thread.Sleep (300);
			double stopped = sim.SimTime;
			Thread.Sleep (300);
			Assert.Equal (stopped, sim.SimTime);
		}

		[Fact]
		public void ExpressionsParseAndEvaluate ()
		{
			Expression e = null;
			Assert.True (Expression.Parse ("2*sin(t) + 4.7k", ref e));
			// "4.7k" reads as 4700, so at t = 0.5 the value is 2·sin 0.5 + 4700.
			Assert.Equal (2 * Math.Sin (0.5) + 4700, e.Eval (0.5), 9);
			// An unclosed bracket fails the parse and does not throw.
			Assert.False (Expression.Parse ("2*(", ref e));
			// An element's voltage, by its place in the list.
			var sim = Circuits.Load ("divider.txt").Run (1e-5);
			var elms = sim.Elements.ToList ();
			var v = Expression.Parse ("#4.v", CultureInfo.InvariantCulture, elms);
			Assert.Equal (20.0 / 3, v.Eval (0), 6);
			// The reference dumps back in the same "#index.v" form it was parsed from.
			Assert.Equal ("#4.v", v.Dump (CultureInfo.InvariantCulture, elms));
		}

		[Fact]
		public void ValuesReadAndPrintWithTheirPrefixes ()
		{
			var ev = new Evaluator (CultureInfo.InvariantCulture);
			Assert.Equal (4700, ev.Evaluate ("4.7k").Value);
			// "10 uF" reads as 10 × 1e-6 = 1e-5; the unit after the prefix leaves the number as it
			// is.
			Assert.Equal (1e-5, ev.Evaluate ("10 uF").Value, 12);
			// A prefix with no number is rejected.
			Assert.False (ev.Evaluate ("k").Success);
			var f = new DecimalFormat ();
			f.setMaximumFractionDigits (2);
			// Two fraction digits with grouping: 1234.567 prints as "1,234.57".
			Assert.Equal ("1,234.57", f.format (1234.567));
			Assert.Equal ("4.7 kΩ", CircuitElm.getUnitText (4700, CirSim.OhmString));
			var ei = new EditInfo ("R", 1000);
			ei.ValueText = "2.2M";
			Assert.Equal (2.2e6, ei.Value);
			// Setting Value rewrites ValueText, and setting ValueText rewrites Value.
			ei.Value = 47;
			Assert.Equal ("47", ei.ValueText);
			Assert.Equal (new[] { "a", "b" }, new Choice ("a", "b").Items);
		}
	}
}
