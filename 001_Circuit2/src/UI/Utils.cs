using System;
using NGraphics;

namespace Circuit2.UI
{
	/// <summary>
	/// Colours as hue (in degrees), saturation, brightness and alpha, and linear maps between ranges.
	/// </summary>
	public static class Utils
	{
		public static void ColorToHSBA (Color color, out double hue, out double saturation, out double brightness, out double alpha)
		{
			var max = Math.Max (color.R, Math.Max (color.G, color.B));
			var min = Math.Min (color.R, Math.Min (color.G, color.B));
			var d = max - min;
			brightness = max;
			saturation = max == 0 ? 0 : d / max;
			alpha = color.A;
			if (d == 0) {
				hue = 0;
				return;
			}
			var h = max == color.R ? (color.G - color.B) / d : max == color.G ? 2 + (color.B - color.R) / d : 4 + (color.R - color.G) / d;
			hue = (h * 60 + 360) % 360;
		}

		public static Color ColorFromHSBA (double hue, double saturation, double brightness, double alpha)
		{
			return Color.FromHSB (hue / 360.0, saturation, brightness, alpha);
		}

		/// <summary>
		/// The value's place between inMin and inMax, taken to the same place between outMin and outMax.
		/// </summary>
		public static double Map (double value, double inMin, double inMax, double outMin, double outMax)
		{
			return inMax == inMin ? outMin : outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
		}
	}
}
