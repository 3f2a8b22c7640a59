using System;
using System.Runtime.InteropServices;
using CoreGraphics;

namespace Circuit2.Utilities
{
    /// <summary>
    /// A CoreGraphics bitmap: its pixels, four bytes a pixel (RGBA), and the context that draws
    /// into them.
    /// </summary>
    public class BitmapPixels
    {
        public readonly int Width, Height, BytesPerRow;
        public readonly byte[] Data;
        public readonly CGBitmapContext Context;

        public BitmapPixels(int width, int height)
        {
            Width = width;
            Height = height;
            BytesPerRow = 4 * width;
            Data = new byte[BytesPerRow * height];
            Context = new CGBitmapContext(Data, width, height, 8, BytesPerRow, CGColorSpace.CreateDeviceRGB(), CGImageAlphaInfo.PremultipliedLast);
        }
    }

    /// <summary>
    /// Holds the bitmap a drawing goes into.
    /// </summary>
    public abstract class BitmapHolder : IDisposable
    {
        public BitmapPixels Bitmap { get; }

        protected BitmapHolder(int width, int height)
        {
            Bitmap = new BitmapPixels(width, height);
        }

        public virtual void Dispose()
        {
            Bitmap.Context.Dispose();
        }
    }

    /// <summary>
    /// A bitmap a part draws into with CoreGraphics, then takes as an image or writes into a
    /// Metal texture.
    /// </summary>
    public class Bitmap : BitmapHolder
    {
        public Bitmap(int width, int height) : base(width, height)
        {
        }

        /// <summary>
        /// The drawing as an image, once InitCGImage made it.
        /// </summary>
        public CGImage Image { get; private set; }

        public void InitCGImage()
        {
            Image = Bitmap.Context.ToImage();
        }

        /// <summary>
        /// Copies the pixels into the texture, as much of them as it holds.
        /// </summary>
        public void WriteToTexture((int width, int height, Metal.IMTLTexture texture) texture)
        {
            if (texture.texture == null)
            {
                return;
            }
            var handle = GCHandle.Alloc(Bitmap.Data, GCHandleType.Pinned);
            try
            {
                var region = new Metal.MTLRegion(new Metal.MTLOrigin(0, 0, 0), new Metal.MTLSize(Math.Min(texture.width, Bitmap.Width), Math.Min(texture.height, Bitmap.Height), 1));
                texture.texture.ReplaceRegion(region, 0, handle.AddrOfPinnedObject(), (nuint)Bitmap.BytesPerRow);
            }
            finally
            {
                handle.Free();
            }
        }
    }

    /// <summary>
    /// A drawing context over a bitmap's context, its state kept until disposed.
    /// </summary>
    public sealed class NSCGContext : IDisposable
    {
        public CGContext Canvas { get; }

        NSCGContext(CGContext canvas)
        {
            Canvas = canvas;
            canvas.SaveState();
        }

        public static NSCGContext From(CGContext context) => new NSCGContext(context);

        public void Dispose()
        {
            Canvas.RestoreState();
        }
    }

    /// <summary>
    /// The Metal device the app draws with.
    /// </summary>
    public static class MetalGlobal
    {
        public static Metal.IMTLDevice Device => Metal.MTLDevice.SystemDefault;

        public static Metal.IMTLTexture CreateTexture(Metal.MTLTextureDescriptor descriptor) => Device.CreateTexture(descriptor);
    }

    /// <summary>
    /// The pixel formats of the app's textures.
    /// </summary>
    public static class MetalUtil
    {
        /// <summary>
        /// One 32-bit float a pixel, in the red channel.
        /// </summary>
        public const Metal.MTLPixelFormat TextureFormatFloatRed = Metal.MTLPixelFormat.R32Float;
    }
}
