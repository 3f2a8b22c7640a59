/*
 * Small numeric helpers: a finiteness test, rounding, and clamping to a range.
 */
using System;

namespace Circuit2
{
    public static class MathX
    {
        /// <summary>
        /// Neither NaN nor infinite.
        /// </summary>
        public static bool IsValid(double x) => !double.IsNaN(x) && !double.IsInfinity(x);

        /// <summary>
        /// Rounds halves to even, so 2.5 gives 2.
        /// </summary>
        public static double Round(double x) => Math.Round(x);

        /// <summary>
        /// Clamp(12, 0, 10) gives 10. If min exceeds max, min is returned.
        /// </summary>
        public static double Clamp(double x, double min, double max) => Math.Max(min, Math.Min(max, x));
    }
}
