using System.Drawing;


using CrossGraphics;

using Color = CrossGraphics.Color;
using Font = CrossGraphics.Font;

namespace Circuit
{
    public class TimeGraph 
    {
        TrackValues _times;
        uint _nowIndex;
        double _nowTime;

        double _pixelsPerSec;
        public readonly float Right;
        public readonly float Left;
        public readonly double TimeOffset;
        public const float ControlPanelHeight = 33f;

        /// <summary>
        /// Number of samples aligned to the left edge of the scope.
        /// </summary>
        public readonly uint NumOffsetSamples;

        /// <summary>
        /// Number of samples currently being displayed.  Want to avoid 0 samples.
        /// </summary>
        public readonly uint NumDisplaySamples;

        public readonly uint NumRecordedSamples;

        public readonly double DisplayDuration;
        public readonly double RecordDuration;
        public readonly double TotalRecordDuration;
        readonly double MaximumRecordDuration = 10;

        public double PixelsPerSec { get; }

        /// <summary>
        /// The time of a sample.
        /// </summary>
        public double TimeAt (uint index) => _times[index];
        public double MaxFrequency { get; }

        static readonly Font _timeFont = Font.SmallFont.WithTrait(Text.FontTrait.Monospace);
        static readonly Font _timeSmallFont = Font.Monospace;
        double _timeBarStartTime;

        double _timeBarDuration;

        public const float TimeCommandAreaWidth = 200;

        public TimeGraph(
            uint nowIndex,
            TrackValues times, uint numRecords, double totalRecordDuration,
            double displayDuration, double timeOffset,
            float left, float right, double maxFrequency)
        {
            _nowIndex = nowIndex;
            _times = times;
            // nowIndex must already have been written, otherwise this reads a stale or zero time.
            _nowTime = times[_nowIndex];
            Right = right;
            Left = left;
            TimeOffset = timeOffset;

            // The record duration is taken from the display duration.
            RecordDuration = displayDuration;
            DisplayDuration = displayDuration;

            NumRecordedSamples = numRecords;
            TotalRecordDuration = totalRecordDuration;

            MaxFrequency = maxFrequency;

            // When the offset is at or past the current time, a single sample is shown. If
            // nowIndex is 0, the offset sample count is 0.
            if (timeOffset >= _nowTime) {
                NumOffsetSamples = nowIndex > 0 ? nowIndex - 1 : 0;
                NumDisplaySamples = 1;
            } else {
                // The view ends timeOffset before now and spans the display duration; the samples
                // after its end are the offset ones.
                uint i = nowIndex;
                while (i > 0 && nowIndex - i < numRecords && times[i] > _nowTime - timeOffset)
                    i--;
                NumOffsetSamples = nowIndex - i;
                uint j = i;
                while (j > 0 && nowIndex - j + 1 < numRecords && times[j - 1] >= _nowTime - timeOffset - displayDuration)
                    j--;
                NumDisplaySamples = System.Math.Max (1, i - j + 1);
            }
            PixelsPerSec = (right - left) / displayDuration;
            _timeBarDuration = displayDuration;
            _timeBarStartTime = _nowTime - timeOffset - displayDuration;
        }

        /// <summary>
        /// The index of the first sample shown.
        /// </summary>
        public uint FirstIndex => _nowIndex - NumOffsetSamples - (NumDisplaySamples - 1);

        /// <summary>
        /// The sample shown at x, the first whose time is not before the time there.
        /// </summary>
        public uint IndexAt (float x)
        {
            double t = _timeBarStartTime + (x - Left) / PixelsPerSec;
            uint i = FirstIndex, last = FirstIndex + NumDisplaySamples - 1;
            while (i < last && _times[i] < t)
                i++;
            return i;
        }

        /// <summary>
        /// Where a time stands across the graph.
        /// </summary>
        public float X (double time) => (float)(Left + (time - _timeBarStartTime) * PixelsPerSec);

        public TimeGraph(Scope scope, TrackValues times, ScopeTrackRetentionPolicy retentionPolicy)
        {
            _times = times;
        }

        /// <summary>
        /// The sample at the middle of the view, and the number of samples it spans.
        /// </summary>
        public uint Center { get; set; }
        public uint Time { get; set; }

        /// <summary>
        /// The time axis: a tick and a label at each tenth of the view, or the frequency axis up
        /// to the highest frequency the samples hold.
        /// </summary>
        public void Draw(IGraphics g, float frameTop, bool showFrequency)
        {
            g.SetColor (Color.White);
            g.LineWidth = 1;
            g.DrawLine (Left, frameTop + ControlPanelHeight, Right, frameTop + ControlPanelHeight);
            for (int i = 0; i <= 10; i++) {
                float x = Left + (Right - Left) * i / 10;
                g.DrawLine (x, frameTop + ControlPanelHeight - 4, x, frameTop + ControlPanelHeight);
                if (i % 2 != 0)
                    continue;
                var label = showFrequency ? CircuitElm.getUnitText (MaxFrequency * i / 10, "Hz") : CircuitElm.getUnitText (_timeBarStartTime + _timeBarDuration * i / 10, "s");
                var m = g.MeasureString (label, _timeFont);
                g.DrawAndFillTextLine (label, x - m.Width / 2, frameTop + 4, 0, _timeFont, Color.White, Color.Clear);
            }
        }
    }
}
