using System;
using CrossGraphics;

namespace Circuit
{
    /// <summary>
    /// The colours elements are drawn in for what they carry: voltages, currents, power.
    /// </summary>
    public static class CircuitRenderer
    {
        public static readonly Color HighVoltageColor = Color.Magenta;
        public static readonly Color PositiveColor = new Color(0, 255, 0);
        public static readonly Color NegativeColor = new Color(255, 0, 0);
        public static readonly Color ForwardColor = new Color(255, 255, 0);
        public static readonly Color WrongWayColor = new Color(128, 192, 255);

        /// <summary>
        /// How many pixels a current of an ampere moves the dots.
        /// </summary>
        public const double currentMult = 100;

        /// <summary>
        /// Whether lines are drawn only as their end points.
        /// </summary>
        public static bool DrawAsPoints;

        /// <summary>
        /// A colour for a value between low and high: from gray at the middle towards color at
        /// high and its opposite at low; offset shifts the middle.
        /// </summary>
        public static Color selectColor(IGraphics g, double value, double low, double high, Color color, double offset = 0)
        {
            double f = high == low ? 0 : Math.Max(-1, Math.Min(1, (value - offset - (high + low) / 2) * 2 / (high - low)));
            var c = f >= 0 ? color : new Color(255 - color.R, 255 - color.G, 255 - color.B, color.A);
            double a = Math.Abs(f);
            return new Color((int)(128 + (c.R - 128) * a), (int)(128 + (c.G - 128) * a), (int)(128 + (c.B - 128) * a));
        }

        /// <summary>
        /// An alpha from a level in decibels: 0 dB is opaque, every 20 dB down divides it by ten.
        /// </summary>
        public static double convertLevelToColorValue(double floor, double level) => 255 * Math.Pow(10, (Math.Max(level, floor) - Math.Max(0, level)) / 20);

        /// <summary>
        /// How bright the forward part of a bar is for a level (1 full scale): up to 1 at full
        /// scale; the reverse part lights only past it, up to 1 at twice full scale.
        /// </summary>
        public static float TransitionForwardBrightness(float level) => Math.Min(1f, Math.Max(0f, level));
        public static float TransitionReverseBrightness(float level) => Math.Min(1f, Math.Max(0f, level - 1f));

        /// <summary>
        /// The colour a fraction t of the way from a to b, alpha included.
        /// </summary>
        public static Color TransitionAlphaColor(Color a, Color b, float t) =>
            new Color((int)(a.R + (b.R - a.R) * t), (int)(a.G + (b.G - a.G) * t), (int)(a.B + (b.B - a.B) * t), (int)(a.A + (b.A - a.A) * t));

        /// <summary>
        /// A change from one colour to another; its colour is the one halfway.
        /// </summary>
        public readonly struct Transition
        {
            public readonly Color From, To;

            public Transition(Color from, Color to)
            {
                From = from;
                To = to;
            }

            public Color color => TransitionAlphaColor(From, To, 0.5f);
        }

        public static Transition TransitionColor(Color from, Color to) => new Transition(from, to);
    }
}
