/*
 * Provides two helpers. DrawableMTLTexture lets CoreGraphics draw into a byte array held on the
 * CPU and then copies those pixels into a Metal texture, which it creates lazily. Throttle limits
 * how often an action runs: a call that comes too soon is put on a one-shot timer, and each later
 * call replaces that timer.
 */
using System;
using SceneKit;
using Foundation;
using UIKit;
using CoreGraphics;
using Circuit2;
using System.Runtime.InteropServices;
using CoreAnimation;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Circuit2
{
    internal class DrawableMTLTexture
    {
        public readonly int Width;
        public readonly int Height;
        /// <summary>
        /// Each pixel takes 4 bytes (RGBA), so a width of 100 gives rows of 400 bytes.
        /// </summary>
        private readonly int bytesPerRow;
        private readonly byte[] bitmapBytes;
        private Metal.IMTLTexture texture;
        public Metal.IMTLTexture Texture {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get {
                if (texture != null)
                    return texture;
                // The texture is created on first access on the system default device, as RGBA8
                // with no mipmaps, and is then cached.
                texture = Metal.MTLDevice.CreateSystemDefaultDevice ().CreateTexture (
                    Metal.MTLTextureDescriptor.CreateTexture2DDescriptor (
                        Metal.MTLPixelFormat.RGBA8Unorm,
                        (nuint)Width,
                        (nuint)Height,
                        false));
                return texture;
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public DrawableMTLTexture (int width, int height)
        {
            Width = width;
            Height = height;
            bytesPerRow = 4 * Width;
            bitmapBytes = new byte[bytesPerRow * Height];
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public DrawableMTLTexture (double width, double height, double pixelsPerUnit) :
            this ((int)Math.Ceiling (width * pixelsPerUnit),
                (int)Math.Ceiling (height * pixelsPerUnit))
        {
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void Draw (Metal.IMTLDevice device, Action<CGContext> draw)
        {
            // A zero width or height returns before any texture or context is made.
            if (Width == 0 || Height == 0) return;

            var t = Texture;

            var cs = CGColorSpace.CreateDeviceRGB ();
            // The context draws straight into bitmapBytes with alpha last, which matches the RGBA8
            // texture layout. Nothing clears the array between calls, so earlier drawing stays
            // unless draw overwrites it.
            var bitmapCtx = new CGBitmapContext (bitmapBytes, Width, Height,
                8, bytesPerRow, cs, CGImageAlphaInfo.PremultipliedLast);

            draw (bitmapCtx);

            var region = new Metal.MTLRegion (new Metal.MTLOrigin (), new Metal.MTLSize (Width, Height, 1));
            // The pixels are copied to unmanaged memory for ReplaceRegion to read, and that memory
            // is freed straight after the upload.
            var ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal (bitmapBytes.Length);
            System.Runtime.InteropServices.Marshal.Copy (bitmapBytes, 0, ptr, bitmapBytes.Length);
            t.ReplaceRegion (region, 0, ptr, (nuint)bytesPerRow);
            System.Runtime.InteropServices.Marshal.FreeHGlobal (ptr);
        }
    }

    public class Throttle
    {
        long lastRequestMillis = 0;
        Stopwatch sw;

        Action action;
        Timer timer;
        int periodMillis;
        [MethodImpl (MethodImplOptions.NoInlining)]
        public void Run (Action action, int periodMillis)
        {
            // The action is stored so that a pending timer runs whichever action was passed last.
            this.action = action;
            if (sw == null) {
                sw = Stopwatch.StartNew ();
            }

            var now = sw.ElapsedMilliseconds;
            var elapsed = now - lastRequestMillis;

            // Example with periodMillis 100: a call at 30 ms after the last direct run schedules
            // the action 70 ms later. The stopwatch starts near 0, so even the very first call is
            // deferred. Timer runs leave lastRequestMillis unchanged.
            if (elapsed < periodMillis) {
                if (timer != null) timer.Dispose ();
                // The period of int.MaxValue makes the timer fire once in practice; disposing the
                // previous timer drops its pending run.
                timer = new Timer (HandleTimerCallback, this, periodMillis - (int)elapsed, int.MaxValue);
            }
            else {
                this.lastRequestMillis = now;
                action ();
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        static void HandleTimerCallback (object state)
        {
            // The Throttle instance is passed as the timer's state and cast back here.
            var self = (Throttle)state;
            self.action ();
        }
    }
}
