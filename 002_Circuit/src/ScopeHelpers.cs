using System.Globalization;
using CrossGraphics;

namespace Circuit
{
    /// <summary>
    /// The small colour button drawn beside a scope's values.
    /// </summary>
    public static class ColorFromColor
    {
        public const float SmartButtonWidth = 24;

        public static void DrawSmartButton(IGraphics g, float x, float y, Color color)
        {
            g.FillColor = color;
            g.FillOval(x, y, SmartButtonWidth, SmartButtonWidth);
        }
    }

    public static class DecodeHelpers
    {
        /// <summary>
        /// A number from a dump, which may carry an SI prefix such as "4.7k".
        /// </summary>
        public static double ParseDoubleLumped(string s, CultureInfo culture)
        {
            var r = new Evaluator(culture).Evaluate(s);
            return r.Success ? r.Value : double.Parse(s, culture);
        }
    }

    public static class ValueTextExtensions
    {
        public static string VoltageString(this double v) => CircuitElm.getVoltageText(v);
    }

    public partial class CirSim
    {
        /// <summary>
        /// A time in nanoseconds as text with its unit, such as "1.5 ms".
        /// </summary>
        public static string TimeString(uint nanoseconds) => CircuitElm.getUnitText(nanoseconds * 1e-9, "s");
    }
}
