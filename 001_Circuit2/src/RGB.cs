using UIKit;

namespace Circuit2
{
    /// <summary>
    /// A colour by its red, green and blue, each from 0 to 1.
    /// </summary>
    public struct RGB
    {
        public readonly double R, G, B;

        public RGB(double r, double g, double b)
        {
            R = r;
            G = g;
            B = b;
        }

        public UIColor UIColor => new UIColor(R, G, B, 1);
    }
}
