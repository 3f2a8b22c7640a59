using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Circuit.Tests
{
	/// <summary>
	/// Loads the example's circuits (002_Circuit/example/circuits) and runs them.
	/// </summary>
	static class Circuits
	{
		public static string Dir => Path.Combine (AppContext.BaseDirectory, "circuits");

		public static IEnumerable<string> Files => Directory.GetFiles (Dir, "*.txt").OrderBy (f => f);

		/// <summary>
		/// The dump of a circuit file; a subcircuit's path is made to point at the copy here.
		/// </summary>
		public static string Text (string name) => File.ReadAllText (Path.Combine (Dir, name)).Replace ("002_Circuit/example/circuits/", Dir + "/");

		public static CirSim Load (string name, List<string> errors = null) => LoadDump (Text (name), errors);

		public static CirSim LoadDump (string dump, List<string> errors = null)
		{
			var sim = new CirSim (new NoCircuitRepo ());
			sim.Error += (s, e) => errors?.Add (e.GetException ().Message);
			sim.ReadDump (dump, false);
			return sim;
		}

		/// <summary>
		/// Runs until the time or a stop; a circuit with nothing to solve has no time steps.
		/// </summary>
		public static CirSim Run (this CirSim sim, double seconds)
		{
			while (sim.SimTime < seconds && !sim.IsStopped) {
				double before = sim.SimTime;
				sim.Update ();
				if (sim.SimTime == before)
					break;
			}
			return sim;
		}

		public static T Nth<T> (this CirSim sim, int n = 0) => sim.Elements.OfType<T> ().ElementAt (n);
	}
}
