/*
 * A resistor that also plays sound: it keeps the resistor's stamp, current and value, and draws a
 * speaker image in place of the zigzag. At each iteration start it updates a decaying peak of its
 * voltage; once the host supplies a player factory, it creates a player at the simulation's sample
 * rate and copies the circuit's audio buffer into it. reset and delete stop and drop the player,
 * so the next iteration creates a new one.
 */
using System;
using CrossGraphics;
using System.Linq;

namespace Circuit.Elements {
    public class SpeakerElm : ResistorElm
    {
        #region Fields

        AudioPlayer _player;
        double _peakAmplitude;
        Polygon _shape;

        #endregion

        #region Properties

        /// <summary>
        /// The tokenizer is passed on, so the resistor reads its resistance from it.
        /// </summary>
        public SpeakerElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override int GetTypeId() => 424;

        public override string DescriptionText => Strings.Get("speaker");

        public override string WikipediaUrl => "Speaker_(audio).html";

        public override bool IsPolarityReversible => false;

        public override double MinSimBandwidth => 600;
        public override bool NeedsAudioSimBandwidth => true;

        #endregion

        public override void startIteration()
        {
            base.startIteration();
            // The peak shrinks by 0.1% each iteration unless the present voltage is higher; a 2 V
            // peak with 1 V across the speaker becomes 1.998 V.
            _peakAmplitude = Math.Max(_peakAmplitude * 0.999, Math.Abs(volts[0] - volts[1]));
            // The player the host hands in plays the circuit's samples, one a time step.
            if (_player == null && Circuit?.NewAudioPlayer != null)
            {
                // One sample per time step: a time step of 5e-6 s gives 200000 samples per second.
                _player = Circuit.NewAudioPlayer((int)Math.Round(1 / Circuit.SimTimeStep));
                _player?.Start();
            }
            if (_player != null)
            {
                var src = Circuit.GetAudioBuffer();
                // Only as many samples as both buffers hold are copied, each one halved.
                var limit = Math.Min(src.Length, _player.nodeVoltageBuf.Length);
                foreach (var i in Enumerable.Range(0, limit))
	                _player.nodeVoltageBuf[i] = (float)(src[i] / 2.0);

                _player.UpdateBuffer();
            }
        }
        public override void delete()
        {
            base.delete();
            KillPlayer();
        }
        public override void reset()
        {
            base.reset();
            _peakAmplitude = 0;
            KillPlayer();
        }
        void KillPlayer()
        {
            if (_player == null)
                return;
            _player.Stop();
            _player = null;
        }

        #region CircuitElm Interface

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // The zigzag corners are cleared because this element draws an image.
            VolatePoints = null;
		}

		protected override void draw(IGraphics g)
		{
            var speakerImage = ElementFactory.LoadImage("/svgs/speaker.svg");
            g.Draw(speakerImage, new ErcRectangle(boundingBox.X, boundingBox.Y, boundingBox.Width, boundingBox.Height));
			// The dots move by the current itself rather than by the resistor's dot count.
			drawDots(g, PostPosition[0], PostPosition[1], current);
			drawPosts(g);
		}

        public override void getInfo(string[] arr)
        {
            arr[0] = "speaker";
            getBasicInfo(arr);
            arr[3] = "P = " + getUnitText(getPower(), "W");
        }
        #endregion
    }
}
