using System;
using System.Linq;

namespace Circuit2
{
    /// <summary>
    /// Something that can change itself a little at random.
    /// </summary>
    public interface IMutable
    {
        void Mutate(Random random);
    }

    /// <summary>
    /// Random small changes of values.
    /// </summary>
    public static class MutationEx
    {
        /// <summary>
        /// The value scaled by e to a normal deviate times rate, kept between min and max.
        /// </summary>
        public static double Mutation(this Random random, double value, double rate, double min, double max) =>
            Math.Max(min, Math.Min(max, value * Math.Exp(rate * random.NextGaussian())));

        /// <summary>
        /// Each character, with the given probability, replaced by what change makes of it and its index.
        /// </summary>
        public static string Mutation(this Random random, string value, double probability, Func<int, char, string> change) =>
            value == null ? null : string.Concat(value.Select((c, i) => random.NextDouble() < probability ? change(i, c) : c.ToString()));

        public static void Mutate(this Random random, IMutable mutable) => mutable.Mutate(random);
    }
}
