using System;
using System.Collections.Generic;
using System.Drawing;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using UIKit;

namespace CircuitTouchLib
{
    /// <summary>
    /// Text drawn into the current graphics context, as the parts' textures show it.
    /// </summary>
    public static class Text
    {
        public const CATextLayerAlignmentMode AlignLeft = CATextLayerAlignmentMode.Left;
        public const CATextLayerAlignmentMode AlignCenter = CATextLayerAlignmentMode.Center;
        public const CATextLayerAlignmentMode AlignRight = CATextLayerAlignmentMode.Right;

        /// <summary>
        /// A text layer of the text in the system font, framed and aligned.
        /// </summary>
        public static CATextLayer Layer(string text, nfloat fontSize, CGRect frame, CATextLayerAlignmentMode align)
        {
            return new CATextLayer {
                String = text,
                FontSize = fontSize,
                Frame = frame,
                TextAlignmentMode = align,
                ForegroundColor = UIColor.White.CGColor,
            };
        }

        /// <summary>
        /// The text layers by the keys the drawings use, set again for each text they draw.
        /// </summary>
        static readonly Dictionary<int, CATextLayer> layers = new Dictionary<int, CATextLayer>();

        /// <summary>
        /// Draws the text in the frame through the key's layer (at most the given lines, 0 for
        /// any) and gives the frame the text takes: as wide as the text, no wider than the frame.
        /// </summary>
        public static RectangleF Draw(string text, nfloat fontSize, int key, RectangleF frame, UIColor color = null, CATextLayerAlignmentMode align = AlignLeft, int lines = 0)
        {
            CATextLayer layer;
            lock (layers)
            {
                if (!layers.TryGetValue(key, out layer))
                {
                    layers[key] = layer = new CATextLayer();
                }
            }
            layer.String = text;
            layer.FontSize = fontSize;
            layer.Frame = new CGRect(frame.X, frame.Y, frame.Width, frame.Height);
            layer.TextAlignmentMode = align;
            layer.ForegroundColor = (color ?? UIColor.White).CGColor;
            layer.Wrapped = lines != 1;
            var context = UIGraphics.GetCurrentContext();
            if (context != null)
            {
                layer.DrawInContext(context);
            }
            var size = new NSString(text ?? "").GetSizeUsingAttributes(new UIStringAttributes { Font = UIFont.SystemFontOfSize(fontSize) });
            var width = (float)Math.Min(size.Width, frame.Width);
            var x = align == AlignRight ? frame.Right - width : align == AlignCenter ? frame.X + (frame.Width - width) / 2 : frame.X;
            return new RectangleF(x, frame.Y, width, Math.Min((float)size.Height, frame.Height));
        }
    }

    /// <summary>
    /// The fonts the parts' screens and labels use.
    /// </summary>
    public static class Font
    {
        public static UIFont Monospace(nfloat size) => UIFont.FromName("Menlo-Regular", size);

        /// <summary>
        /// Makes the font the one the context shows text in.
        /// </summary>
        public static void SetInContext(this UIFont font, CGContext c)
        {
            c.SelectFont(font.Name, font.PointSize, CGTextEncoding.MacRoman);
        }
    }
}
