using System;
using System.Globalization;
using System.Linq;

namespace Circuit2
{
    /// <summary>
    /// Values as the instruments' screens show them: a number to the digits asked for, scaled to
    /// its engineering prefix (the simulator library's Evaluator.Scales), then the measure.
    /// </summary>
    public static class ValueDisplay
    {
        /// <summary>
        /// The measures shown: volts, ohms, amperes and watts.
        /// </summary>
        public static readonly string[] Measures = { "V", "Ω", "A", "W" };

        /// <summary>
        /// Spaces of growing width, put between a text and its measure: none (0) after a text that
        /// ends in its prefix's place, a full space (3) after one that has no magnitude.
        /// </summary>
        public static readonly string[] Units = { "", "\u2009", "\u2002", " " };

        /// <summary>
        /// The value to the significant digits given, scaled to its prefix, with a space and the
        /// prefix after it ("10.0 m" for 0.01). The magnitude is '_' plus the prefix's power of
        /// ten ('_' itself for none, '\' for milli), or '\0' where the value has no magnitude: zero,
        /// infinite or not a number, shown as they are.
        /// </summary>
        public static string Format(double value, int digits, out char magnitude)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                magnitude = '\0';
                return value.ToString(CultureInfo.InvariantCulture);
            }
            var scales = global::Circuit.Evaluator.Scales;
            var scale = scales.FirstOrDefault(s => Math.Abs(value) >= s.Scale) ?? scales[scales.Length - 1];
            magnitude = (char)('_' + (int)Math.Round(Math.Log10(scale.Scale)));
            var scaled = value / scale.Scale;
            var power = (int)Math.Floor(Math.Log10(Math.Abs(scaled)));
            var decimals = Math.Max(0, digits - 1 - power);
            // A value that rounds up to the next power of ten takes a digit less after the point.
            if (Math.Abs(Math.Round(scaled, decimals)) >= Math.Pow(10, power + 1))
            {
                decimals = Math.Max(0, decimals - 1);
            }
            return scaled.ToString("F" + decimals, CultureInfo.InvariantCulture) + " " + scale.Prefix;
        }
    }
}
