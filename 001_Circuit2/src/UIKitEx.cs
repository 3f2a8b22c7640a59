using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using UIKit;
using Foundation;
using SceneKit;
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
            new NSString (text).DrawString (CoreGraphics.CGPoint.Empty, new UIStringAttributes {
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
                var textSize = new NSString (text).GetSizeUsingAttributes (attrs);
                // e.g. a frame 1 wide on a 2x screen gives 2000 minus the text width.
                var xOffset = frame.Width * Resolution * UIScreen.MainScreen.Scale - textSize.Width;
                new NSString (text).DrawString (new CGPoint (xOffset, 0), attrs);
                c.RestoreState ();
            }
        }
    
        /// <summary>
        /// The view's subviews of the type, at any depth.
        /// </summary>
        public static IEnumerable<T> GetSubviews<T> (this UIView view) where T : UIView
        {
            foreach (var v in view.Subviews) {
                if (v is T t)
                    yield return t;
                foreach (var d in v.GetSubviews<T> ())
                    yield return d;
            }
        }

        /// <summary>
        /// A point the scene view projected, as a point of the view.
        /// </summary>
        public static CGPoint ToCGPoint (this SCNVector3 v) => new CGPoint (v.X, v.Y);

        /// <summary>
        /// Sends the error to the crash reports, and on to the debug output.
        /// </summary>
        public static void Report (this Exception ex)
        {
            System.Diagnostics.Debug.WriteLine (ex);
            Microsoft.AppCenter.Crashes.Crashes.TrackError (ex);
        }
    
        /// <summary>
        /// Does the action to each item in turn; done when all are.
        /// </summary>
        public static System.Threading.Tasks.Task ForEachInArrayAsync<T> (this T[] items, Action<T> action)
        {
            foreach (var x in items)
                action (x);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
