using CoreGraphics;
using UIKit;
using Foundation;
using System.Runtime.CompilerServices;

namespace Circuit2
{
    public static class UIKitEx
    {
        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void DrawStringCentered (this string text, CGPoint center, UIFont font, CGContext c, bool reverse)
        {
            c.SaveState ();
            c.TranslateCTM ((float)center.X, (float)center.Y);
            c.ScaleCTM (0.01f, reverse ? -0.01f : 0.01f);
            text.DrawString (CoreGraphics.CGPoint.Empty, new UIStringAttributes {
                Font = font
            });
            c.RestoreState ();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void DrawStringCentered (this string text, CoreGraphics.CGRect frame, UIFont font, CGContext c, bool reverse)
        {
            // Midpoint of the frame; e.g. a frame at (10, 20) sized 4 x 2 gives (12, 21).
            var offsetX = frame.X + 0.5f * frame.Width;
            var offsetY = frame.Y + 0.5f * frame.Height;
            DrawStringCentered (text, new CGPoint (offsetX, offsetY), font, c, reverse);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void DrawStringRightAligned (this string text, CoreGraphics.CGRect frame, UIFont font)
        {
            var baseline = new CGPoint ((float)frame.Left, (float)frame.Bottom);
            const int Resolution = 1000;
            // On a 2x screen this is 1/2000, so 2000 text units span 1 unit of the frame.
            var SCALE = 1f / (Resolution * UIScreen.MainScreen.Scale);

            using (var c = UIGraphics.GetCurrentContext ()) {
                c.SaveState ();
                c.TranslateCTM ((float)baseline.X, (float)baseline.Y);
                c.ScaleCTM (SCALE, -SCALE);
                var attrs = new UIStringAttributes {
                    Font = font,
                };
                var textSize = font.MeasureString (text);
                // e.g. a frame 1 wide on a 2x screen gives 500 minus the text width.
                var xOffset = frame.Width * Resolution / UIScreen.MainScreen.Scale - textSize.Width;
                text.DrawString (new CGPoint (xOffset, 0), attrs);
                c.RestoreState ();
            }
        }
    }
}
