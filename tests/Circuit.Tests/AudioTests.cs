using System.Collections.Generic;
using System.Linq;
using Circuit;
using Xunit;

namespace Circuit.Tests
{
	public class AudioTests
	{
		class Player : AudioPlayer
		{
			public Player (int f) : base (f) { }
			public readonly List<double> Samples = new List<double> ();
			public bool Started;
			public override void Start () => Started = true;
			public override void EmitSample (CirSim circuit, double volts) => Samples.Add (volts);
			public override void Stop () { }
		}

		static List<Player> Play (string dump)
		{
			var players = new List<Player> ();
			var sim = new CirSim (new NoCircuitRepo ()) { NewAudioPlayer = f => { var p = new Player (f); players.Add (p); return p; } };
			sim.ReadDump ("$ 0 1e-5 10 1 50\ng 0 64 0 80 0\n" + dump + "w 0 0 64 0 0\nw 64 64 0 64 0\n", false);
			while (sim.SimTime < 0.005)
				sim.Update ();
			return players;
		}

		[Fact]
		public void BuzzerAndSpeakerPlayThroughTheHostsPlayer ()
		{
			// 5 V makes the buzzer sound two and a half octaves over middle C.
			var buzzer = Play ("v 0 64 0 0 0 0 40 5 0 0 0.5\n413 64 0 64 64 0 1000\n").Last ();
			Assert.True (buzzer.Started);
			Assert.Equal (1480, buzzer.SimFrequency);
			Assert.Equal (0.001, buzzer.SampleVolume, 9);

			// The speaker plays the samples of its own voltage (not a buzzer's before it), halved,
			// at the simulation's rate: one a time step.
			var speaker = Play ("v 200 64 200 0 0 0 40 5 0 0 0.5\n413 200 0 200 64 0 1000\ng 200 64 200 80 0\nv 0 64 0 0 0 1 440 2 0 0 0.5\n424 64 0 64 64 0 8\n").Single (p => p.SimFrequency == 100000);
			Assert.Equal (1, speaker.Samples.Max (), 2);
			Assert.InRange (speaker.Samples.Count, 500, 510);
		}
	}
}
