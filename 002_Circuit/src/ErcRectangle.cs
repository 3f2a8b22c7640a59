using CrossGraphics;

namespace Circuit
{
    /// <summary>
    /// A rectangle in circuit units where an element draws a picture.
    /// </summary>
    public struct ErcRectangle
    {
        public readonly double X, Y, Width, Height;

        public ErcRectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Pictures elements draw in place of their symbols. The library bundles none, so there is no
    /// picture for any path.
    /// </summary>
    public static class ElementFactory
    {
        public static IImage LoadImage(string path) => null;
    }
}
