using System.Drawing;


using CrossGraphics;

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
            // nowIndex is 0, nowIndex - 1 wraps to uint.MaxValue.
            if (timeOffset >= _nowTime) {
                NumOffsetSamples = nowIndex - 1;
                NumDisplaySamples = 1;
            }

        }

        public TimeGraph(Scope scope, TrackValues times, ScopeTrackRetentionPolicy retentionPolicy)
        {
            _times = times;
        }

        /// <summary>
        /// The sample at the middle of the view, and the number of samples it spans.
        /// </summary>
        public uint Center { get; set; }
        public uint Time { get; set; }

        public void Draw(IGraphics g, float frameTop, bool showFrequency)
        {
        }
    }
}
