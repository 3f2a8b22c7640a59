using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Circuit
{
    /// <summary>
    /// Text shown to the user: a key's English text from the library's table, or the key itself
    /// where the table has none.
    /// </summary>
    public static class Strings
    {
        public static readonly StringLocalizer Localizer = new StringLocalizer();

        public static string Get(string key) => Localizer.Localize(key);

        public static string Localize(string key) => Localizer.Localize(key);

        /// <summary>
        /// A short label for a value, with an SI prefix: 4700 gives "4.7k".
        /// </summary>
        public static string Shorten(double value) => CircuitElm.getShortUnitText(value, "");
    }

    public class StringLocalizer
    {
        /// <summary>
        /// The texts of Strings.txt, shipped in the assembly: a line each, the key, a tab and its text.
        /// </summary>
        static readonly Dictionary<string, string> Texts = new StreamReader(typeof(StringLocalizer).Assembly.GetManifestResourceStream("Circuit.Strings.txt"))
            .ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r').Split('\t')).Where(f => f.Length == 2).ToDictionary(f => f[0], f => f[1]);

        public string Localize(string text) => text != null && Texts.TryGetValue(text, out var s) ? s : text;

        /// <summary>
        /// Fills "@1" in the localised format with the value, as in "I = @1 A". A value that
        /// already ends with the format's unit takes the unit's place too.
        /// </summary>
        public string LocalizeAndFormatUnit(string format, string value)
        {
            var f = Localize(format);
            int i = f.IndexOf("@1", StringComparison.Ordinal);
            if (i < 0)
                return f;
            var unit = f.Substring(i + 2).Trim();
            if (unit.Length > 0 && value.EndsWith(unit, StringComparison.Ordinal))
                return f.Substring(0, i) + value;
            return f.Replace("@1", value);
        }
    }

    public static class AppLocalizer
    {
        /// <summary>
        /// The smallest side, in points, of an element's box that a finger can still hit.
        /// </summary>
        public const int MinTouchBbPoints = 22;

        public static string GetString(string text) => Strings.Localize(text);
    }
}
