// Stand-in for the maker's NGraphics vector graphics library (not served here), written from its callers:
// colours, rectangles and points are plain values; canvases draw nothing, so sizes, pens and brushes keep
// nothing of what they are given.
using System;
using System.Globalization;
using System.Linq;

namespace NGraphics
{
	public struct Color
	{
		public double R, G, B, A;

		public Color (double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; }

		/// <summary>Hue, saturation and brightness from 0 to 1.</summary>
		public static Color FromHSB (double hue, double saturation, double brightness, double alpha = 1) =>
			UIKit.UIColor.FromHSBA (hue, saturation, brightness, alpha).ToNGColor ();

		/// <summary>Reads "#RRGGBB" or "#RRGGBBAA", or three or four components from 0 to 1 after any words.</summary>
		public static bool TryParse (string s, out Color color)
		{
			color = default;
			if (string.IsNullOrWhiteSpace (s))
				return false;
			s = s.Trim ().Trim ('"');
			if (s.StartsWith ("#", StringComparison.Ordinal)) {
				var hex = s.Substring (1);
				if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse (hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
					return false;
				if (hex.Length == 6)
					v = (v << 8) | 0xff;
				color = new Color ((v >> 24) / 255.0, ((v >> 16) & 0xff) / 255.0, ((v >> 8) & 0xff) / 255.0, (v & 0xff) / 255.0);
				return true;
			}
			var parts = s.Split (new[] { ' ', ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
			var nums = parts.Select (p => double.TryParse (p, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (double?) d : null).SkipWhile (d => d == null).ToArray ();
			if ((nums.Length != 3 && nums.Length != 4) || nums.Any (d => d == null))
				return false;
			color = new Color (nums[0].Value, nums[1].Value, nums[2].Value, nums.Length == 4 ? nums[3].Value : 1);
			return true;
		}
	}

	public static class Colors
	{
		public static readonly Color White = new Color (1, 1, 1);
		public static readonly Color Black = new Color (0, 0, 0);
	}

	public struct Size
	{
		public Size (double width, double height) { }
	}

	public struct Point
	{
		public double X, Y;

		public Point (double x, double y) { X = x; Y = y; }
	}

	public struct Rect
	{
		public double X, Y, Width, Height;

		public Rect (double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }

		public double Left => X;
		public double Top => Y;
		public double Right => X + Width;
		public double Bottom => Y + Height;
	}

	public class Pen
	{
		public Pen (Color color, double width = 1) { }
	}

	public abstract class Brush
	{
	}

	public class SolidBrush : Brush
	{
		public SolidBrush (Color color) { }
	}
}
