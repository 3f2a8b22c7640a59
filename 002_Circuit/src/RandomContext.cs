using System;
using System.Diagnostics;

namespace Circuit
{
    /// <summary>
    /// A subcircuit dump that ends with a "%randomseed n" line: its random elements draw from a
    /// generator seeded with n, so every load of it behaves alike.
    /// </summary>
    public class RandomContext
    {
        public readonly CircuitDump dump;
        public readonly Random Random;

        public RandomContext(string seed, string dump)
        {
            this.dump = new CircuitDump(null, dump);
            Random = new Random(int.TryParse(seed, out var n) ? n : seed.GetHashCode());
        }
    }

    public static class ElementImportUtilities
    {
        /// <summary>
        /// The random context of the subcircuit being imported, if it has one.
        /// </summary>
        public static RandomContext randomContext;
    }

    public static class TextExtensions
    {
        /// <summary>
        /// The text before the first place of marker, or all of it when marker does not occur.
        /// </summary>
        public static string SubstringUntilNext(this string s, string marker)
        {
            int i = s.IndexOf(marker, StringComparison.Ordinal);
            return i < 0 ? s : s.Substring(0, i);
        }

        public static double ToDouble(this string s) => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Writes the error where a developer sees it.
        /// </summary>
        public static void Report(this Exception ex)
        {
            Debug.WriteLine(ex);
        }
    }
}
