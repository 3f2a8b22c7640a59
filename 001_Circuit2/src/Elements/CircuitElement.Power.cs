using System;

namespace Circuit2.Elements
{
    public abstract partial class CircuitElement
    {
        static readonly string[] powerPrefixes = { "n", "µ", "m", "", "k", "M" };

        /// <summary>
        /// Watts in the prefix that keeps one to three digits before the point: 0.015 reads "15.0 mW".
        /// </summary>
        public static string PowerToString(double watts)
        {
            var i = 3;
            var v = Math.Abs(watts);
            while (v != 0 && v < 1 && i > 0)
            {
                v *= 1000;
                i--;
            }
            while (v >= 1000 && i < powerPrefixes.Length - 1)
            {
                v /= 1000;
                i++;
            }
            return $"{Math.Sign(watts) * v:0.0#} {powerPrefixes[i]}W";
        }
    }
}
