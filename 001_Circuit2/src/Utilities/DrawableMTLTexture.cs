using System;
using System.Diagnostics;
using CoreGraphics;
using UIKit;

namespace Circuit2.Utilities
{
    /// <summary>
    /// An image a part draws with CoreGraphics, kept with the time it was drawn and the colour it
    /// shows from afar, for the part's materials.
    /// </summary>
    public class DrawableMTLTexture
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public readonly int Width, Height;

        DrawableMTLTexture(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// A texture width by height with what the callback draws.
        /// </summary>
        public static DrawableMTLTexture getTexture(int width, int height, Action<CGContext> draw)
        {
            var t = new DrawableMTLTexture(width, height);
            t.Draw(draw);
            return t;
        }

        void Draw(Action<CGContext> draw)
        {
            UIGraphics.BeginImageContextWithOptions(new CGSize(Width, Height), false, 1);
            try
            {
                draw(UIGraphics.GetCurrentContext());
                LowResDiffuse = UIGraphics.GetImageFromCurrentImageContext();
            }
            finally
            {
                UIGraphics.EndImageContext();
            }
            DrawTime = clock.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// The image as a material shows it.
        /// </summary>
        public UIImage LowResDiffuse { get; private set; }

        /// <summary>
        /// The colour the image shows from afar.
        /// </summary>
        public UIColor AverageColor { get; private set; } = UIColor.Clear;

        /// <summary>
        /// When it was drawn, and when the part drew before, in seconds.
        /// </summary>
        public double DrawTime { get; private set; }

        public double LastDrawTime { get; set; }
    }
}
