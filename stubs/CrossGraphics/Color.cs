// Stand-in for CrossGraphics (the maker's 2D drawing library), which can't be had here.
// Written from this program's calls only: colours are plain values, compared by their components.
using System;

namespace CrossGraphics
{
	public struct Color : IEquatable<Color>
	{
		public int R, G, B, A;

		public Color (int red, int green, int blue, int alpha = 255)
		{
			R = red; G = green; B = blue; A = alpha;
		}

		/// <summary>Components from 0 to 1.</summary>
		public Color (float red, float green, float blue, float alpha = 1f)
			: this ((int)Math.Round (red * 255), (int)Math.Round (green * 255), (int)Math.Round (blue * 255), (int)Math.Round (alpha * 255))
		{
		}

		public Color alpha (int a) => new Color (R, G, B, a);
		public Color WithAlpha (int a) => new Color (R, G, B, a);

		public static Color RGB (double r, double g, double b, double a = 1) => new Color ((float)r, (float)g, (float)b, (float)a);
		public static Color FromArgb (int r, int g, int b) => new Color (r, g, b);

		public static readonly Color White = new Color (255, 255, 255);
		public static readonly Color Black = new Color (0, 0, 0);
		public static readonly Color Gray = new Color (128, 128, 128);
		public static readonly Color gray = Gray;
		public static readonly Color Red = new Color (255, 0, 0);
		public static readonly Color Blue = new Color (0, 0, 255);
		public static readonly Color Yellow = new Color (255, 255, 0);
		public static readonly Color Magenta = new Color (255, 0, 255);
		public static readonly Color Cyan = new Color (0, 255, 255);
		public static readonly Color MidnightBlue = new Color (25, 25, 112);
		public static readonly Color Clear = new Color (0, 0, 0, 0);

		public bool Equals (Color o) => R == o.R && G == o.G && B == o.B && A == o.A;
		public override bool Equals (object obj) => obj is Color c && Equals (c);
		public override int GetHashCode () => HashCode.Combine (R, G, B, A);
		public static bool operator == (Color a, Color b) => a.Equals (b);
		public static bool operator != (Color a, Color b) => !a.Equals (b);
		public override string ToString () => $"#{R:X2}{G:X2}{B:X2}{A:X2}";
	}

	public static class Colors
	{
		public static readonly Color White = Color.White;
		public static readonly Color Black = Color.Black;
		public static readonly Color Red = Color.Red;
		public static readonly Color Pink = new Color (255, 192, 203);
		public static readonly Color DarkGrey = new Color (64, 64, 64);
	}
}

namespace CrossGraphics
{
	public static class ColorExtensions
	{
		/// <summary>
		/// The same colour as a CrossGraphics colour.
		/// </summary>
		public static Color ToXFColor (this System.Drawing.Color c) => new Color (c.R, c.G, c.B, c.A);
	}
}
