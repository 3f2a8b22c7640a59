using UIKit;

namespace Circuit2.UI
{
    /// <summary>
    /// A colour as four bytes: red, green, blue and alpha.
    /// </summary>
    public struct UIColor32
    {
        public byte R, G, B, A;

        public static explicit operator UIColor32 (UIColor color)
        {
            color.GetRGBA (out var r, out var g, out var b, out var a);
            return new UIColor32 { R = ToByte (r), G = ToByte (g), B = ToByte (b), A = ToByte (a) };
        }

        static byte ToByte (nfloat v) => (byte)System.Math.Round (System.Math.Clamp ((double)v, 0, 1) * 255);

        /// <summary>
        /// "#RRGGBB", with "AA" after it when the colour is not opaque.
        /// </summary>
        public string ToHexString () => A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{R:X2}{G:X2}{B:X2}{A:X2}";
    }
}
