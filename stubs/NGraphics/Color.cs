// Stand-in for the maker's NGraphics vector graphics library (not served here): the colour value type.
namespace NGraphics
{
	public struct Color
	{
		public double R, G, B, A;

		public Color (double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; }
	}
}
