/*
 * A resistor that also plays a tone. At the start of each iteration it refreshes the current and
 * maps the voltage magnitude across it to a pitch. It creates a new audio player from the host's
 * factory when there is none or the pitch has changed, and sets the volume from the voltage. Reset
 * and delete dispose the player. It is drawn as a sine wiggle between the leads.
 */
using System;
using System.Collections.Generic;

using CrossGraphics;

namespace Circuit.Elements
{
    // This implements a variable-frequency buzzer with the frequency set
    // by the voltage applied by the voltage points

    public class BuzzerElm : ResistorElm
    {
        AudioPlayer _player;

        /// <summary>
        /// The pitch at 2.5 V across the buzzer.
        /// </summary>
        const double DefaultFrequency = 261.63;
        double _frequency;
        double _omega;

        public BuzzerElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override int GetTypeId() => 413;

        /// <summary>
        /// The size of a breadboard hole, which the buzzer's wave is drawn against.
        /// </summary>
        const double boardPieceSize = 8;

        public override string DescriptionText => Strings.Localize("BuzzerText");
        public override bool IsPolarityReversible => true;

        /// <summary>
        /// Twice _frequency, which UpdatePoints sets to the default, so the floor is about 523 Hz.
        /// </summary>
        public override double MinSimBandwidth =>
            Math.Max(2 * _frequency, base.MinSimBandwidth);
        
        public override bool NeedsAudioSimBandwidth => true;

        public override void startIteration()
        {
            // Refreshes the current first, using the node voltages from the last step.
            calculateCurrent();
            var voltage = Math.Abs(volts[0] - volts[1]);
            var frequency = getFrequency(voltage);

            // A player is replaced only when its frequency no longer matches. The old one is
            // disposed first, so two players never run at once.
            if (_player == null || _player.SampleFrequency != frequency)
            {
                if (_player != null)
                    KillPlayer();

                // A host without sound gives no player; the buzzer is then silent.
                _player = Circuit.NewAudioPlayer?.Invoke((int)frequency);
                _player?.Start();
            }

            // Volume is the voltage over 5000; for example, 5 V gives 0.001.
            if (_player != null)
                _player.SampleVolume = voltage / (5 * 1000);
            // _omega is taken from _frequency, the value set in UpdatePoints, not from the
            // frequency computed above.
            _omega = 2 * Math.PI * _frequency;
        }

        public override void delete()
        {
            KillPlayer();
        }

        public override void reset()
        {
            base.reset();
            KillPlayer();
        }

        void KillPlayer()
        {
            _player?.Dispose();
            _player = null;
        }

        double getFrequency(double voltage)
        {
            // Voltages above 5 V are clamped to 5 V, and each volt doubles the pitch, rounded to
            // whole Hz. For example, 2.5 V gives 262 Hz, 3.5 V gives 523 Hz, 5 V gives 1480 Hz and
            // 0 V gives 46 Hz.
            voltage = Math.Min(5, voltage);
            return (int)Math.Round(DefaultFrequency * Math.Pow(2.0, (voltage - 2.5)));
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();

            _frequency = DefaultFrequency;
            _omega = 2.0 * Math.PI * _frequency;
        }

        protected override void draw(IGraphics g)
        {
            const int segments = 60;
            var segF = (double)segments;
            var points = new CircuitPoint[segments + 1];
            const double hs = 8.0;

            int i;
            // 61 points span the gap between the leads, offset by 0.8·8 = 6.4 units. The sine
            // argument runs to 12π, which gives six full periods.
            for (i = 0; i <= segments; i++)
                points[i] = InterpolateSpiral(distance(point1, lead1) + distance(lead1, lead2) * i / segF, (boardPieceSize * 0.8) * Math.Sin((Math.PI * 12) * i / segF));

            setBbox(points[0], points[segments], hs);

            for (i = 0; i < segments; i++)
                g.DrawLine(points[i], points[i + 1]);

            curcount = updateDotCount(-current, curcount);
            // Dots run on both leads outside the wiggle.
            drawDots(g, lead1, points[0], curcount);
            drawDots(g, points[segments], lead2, curcount);
            draw2Leads(g);
            drawPolarity(g, lead1, lead2, point2, (_flags & FLAG_SWAP) != 0);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = Strings.Localize("buzzer");
            getBasicInfo(arr, 1);
            // Here the frequency comes from the signed voltage difference, while startIteration
            // uses its magnitude. A reversed voltage therefore shows a lower frequency than the
            // one played.
            arr[2] = Strings.Localize("frequency") + ": " + getUnitText(getFrequency(getVoltageDiff()), "Hz");
        }

        /// <summary>
        /// The buzzer has no edit fields, so setEditValue does nothing.
        /// </summary>
        public override IEnumerable<EditInfo> EditInfos => Numbered();

        public override void setEditValue(int n, EditInfo ei)
        {
        }
    }
}
