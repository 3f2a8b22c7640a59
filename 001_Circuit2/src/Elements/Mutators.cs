using System;

namespace Circuit2.Elements.Mutators
{
    /// <summary>
    /// The values a mutation draws for a part.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The value the fraction t of the way from min to max on a logarithmic scale: 0 gives min,
        /// 1 gives max, 0.5 their geometric mean.
        /// </summary>
        public static double ScaleRand(double min, double max, double t) => min * Math.Pow(max / min, t);

        /// <summary>
        /// One of the values, each as likely.
        /// </summary>
        public static double RandomCategory(Random random, params double[] values) => values[random.Next(values.Length)];
    }
}
