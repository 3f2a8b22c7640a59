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

        /// <summary>
        /// A texture width by height pixels on the system's Metal device, to be drawn by Render.
        /// </summary>
        public DrawableMTLTexture(int width, int height)
        {
            Width = width;
            Height = height;
            var device = Metal.MTLDevice.SystemDefault;
            if (device != null && width > 0 && height > 0)
            {
                Texture = (width, height, device.CreateTexture(Metal.MTLTextureDescriptor.CreateTexture2DDescriptor(Metal.MTLPixelFormat.RGBA8Unorm, (nuint)width, (nuint)height, false)));
            }
        }

        /// <summary>
        /// The texture the drawing goes to, with its size in pixels; its texture is null where
        /// there is no Metal device.
        /// </summary>
        public (int width, int height, Metal.IMTLTexture texture) Texture { get; }

        public bool TextureAvailable => Texture.texture != null;

        bool needsUpdate = true, rendering;

        /// <summary>
        /// Set while a drawing is asked for and not yet rendered: a new texture asks for its
        /// first, a rendered one for the next when SetNeedsUpdate is called.
        /// </summary>
        public bool NeedsUpdate => needsUpdate;

        public void SetNeedsUpdate()
        {
            needsUpdate = true;
        }

        /// <summary>
        /// Renders into the texture through the callback, which takes the request.
        /// </summary>
        public void Render(Metal.IMTLDevice device, Action<(int width, int height, Metal.IMTLTexture texture)> render)
        {
            rendering = true;
            try
            {
                needsUpdate = false;
                render(Texture);
                DrawTime = clock.Elapsed.TotalSeconds;
            }
            finally
            {
                rendering = false;
            }
        }

        /// <summary>
        /// Runs the action unless a rendering is under way.
        /// </summary>
        public void InvokeIfCallbackInactive(Action action)
        {
            if (!rendering)
            {
                action();
            }
        }

        /// <summary>
        /// The frame takes what was rendered: the last drawing is now the one shown.
        /// </summary>
        public void Update()
        {
            LastDrawTime = DrawTime;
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
