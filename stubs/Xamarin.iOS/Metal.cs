// Stand-in for Apple's Metal as Xamarin.iOS names it: there is no GPU here, so a texture takes pixels and
// shows nothing.
using System;

namespace Metal
{
	public interface IMTLDevice
	{
		IMTLTexture CreateTexture (MTLTextureDescriptor descriptor);
	}

	public static class MTLDevice
	{
		public static IMTLDevice CreateSystemDefaultDevice () => new Device ();

		class Device : IMTLDevice
		{
			public IMTLTexture CreateTexture (MTLTextureDescriptor descriptor) => new Texture ();
		}

		class Texture : IMTLTexture
		{
			public void ReplaceRegion (MTLRegion region, nuint level, IntPtr pixelBytes, nuint bytesPerRow) { }
		}
	}

	public interface IMTLTexture
	{
		void ReplaceRegion (MTLRegion region, nuint level, IntPtr pixelBytes, nuint bytesPerRow);
	}

	public enum MTLPixelFormat { RGBA8Unorm = 70 }

	public class MTLTextureDescriptor
	{
		public MTLPixelFormat PixelFormat { get; set; }
		public nuint Width { get; set; }
		public nuint Height { get; set; }

		public static MTLTextureDescriptor CreateTexture2DDescriptor (MTLPixelFormat pixelFormat, nuint width, nuint height, bool mipmapped) =>
			new MTLTextureDescriptor { PixelFormat = pixelFormat, Width = width, Height = height };
	}

	public struct MTLOrigin
	{
	}

	public struct MTLSize
	{
		public nint Width, Height, Depth;
		public MTLSize (nint width, nint height, nint depth) { Width = width; Height = height; Depth = depth; }
	}

	public struct MTLRegion
	{
		public MTLOrigin Origin;
		public MTLSize Size;
		public MTLRegion (MTLOrigin origin, MTLSize size) { Origin = origin; Size = size; }
	}
}
