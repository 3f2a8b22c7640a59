using System;
using System.Globalization;

namespace Circuit
{
    /// <summary>
    /// Text shown to the user. The library bundles no translation tables, so a key stands for its
    /// own text.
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
        public string Localize(string text) => text;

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
