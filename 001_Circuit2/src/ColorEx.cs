using SceneKit;
using UIKit;

namespace Circuit2
{
    public static class ColorEx
    {
        extension(UIColor color)
        {
            /// <summary>
            /// The colour's lightness, from 0 (black) to 1 (white): the mean of its brightest and
            /// darkest components.
            /// </summary>
            public double Lightness
            {
                get
                {
                    var c = color.CGColor.Components;
                    return (System.Math.Max(c[0], System.Math.Max(c[1], c[2])) + System.Math.Min(c[0], System.Math.Min(c[1], c[2]))) / 2;
                }
            }
        }

        /// <summary>
        /// The colour with each component less its fraction of itself, a darker shade for
        /// fractions above 0.
        /// </summary>
        public static CoreGraphics.CGColor ValueWithBlend(this CoreGraphics.CGColor color, float r, float g, float b, float a)
        {
            var c = color.Components;
            return new CoreGraphics.CGColor(c[0] * (1 - r), c[1] * (1 - g), c[2] * (1 - b), c[3] * (1 - a));
        }

        static UIColor ToColor(SCNVector3 rgb) => new UIColor(rgb.X, rgb.Y, rgb.Z, 1);

        /// <summary>
        /// The light, or the material's surface, takes the colour whose red, green and blue are the
        /// vector's.
        /// </summary>
        public static void SetColor(this SCNLight light, SCNVector3 rgb) => light.Color = ToColor(rgb);

        public static void SetColor(this SCNMaterialProperty property, SCNVector3 rgb) => property.Contents = ToColor(rgb);
    }

    /// <summary>
    /// How bright the current dots show, from 0 to 1.
    /// </summary>
    public static class Dots
    {
        public static double Value = 1;
    }
}
