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

		/// <summary>The one device of the system.</summary>
		public static IMTLDevice SystemDefault { get; } = new Device ();

		class Device : IMTLDevice
		{
			public IMTLTexture CreateTexture (MTLTextureDescriptor descriptor) => new Texture ();
		}

		class Texture : Foundation.NSObject, IMTLTexture
		{
			/// <summary>
			/// Pixels are dropped here; Metal copies them into the texture's region.
			/// </summary>
			public void ReplaceRegion (MTLRegion region, nuint level, IntPtr pixelBytes, nuint bytesPerRow) { }
		}
	}

	public interface IMTLTexture
	{
		void ReplaceRegion (MTLRegion region, nuint level, IntPtr pixelBytes, nuint bytesPerRow);
	}

	public enum MTLPixelFormat { R32Float = 55, RGBA8Unorm = 70 }

	public enum MTLTextureType { k1DArray, k2D }

	public enum MTLStorageMode { Shared }

	public class MTLTextureDescriptor
	{
		public MTLTextureType TextureType { get; set; } = MTLTextureType.k2D;
		public MTLPixelFormat PixelFormat { get; set; }
		public nuint Width { get; set; } = 1;
		public nuint Height { get; set; } = 1;
		public nuint Depth { get; set; } = 1;
		public nuint ArrayLength { get; set; } = 1;
		public nuint MipmapLevelCount { get; set; } = 1;
		public MTLStorageMode StorageMode { get; set; }

		/// <summary>
		/// The mipmapped flag is ignored, so MipmapLevelCount stays 1; Metal gives the full mipmap
		/// chain when it is true.
		/// </summary>
		public static MTLTextureDescriptor CreateTexture2DDescriptor (MTLPixelFormat pixelFormat, nuint width, nuint height, bool mipmapped) =>
			new MTLTextureDescriptor { PixelFormat = pixelFormat, Width = width, Height = height };
	}

	public struct MTLOrigin
	{
		public MTLOrigin (nint x, nint y, nint z) { }
	}

	public struct MTLSize
	{
		public MTLSize (nint width, nint height, nint depth) { }
	}

	public struct MTLRegion
	{
		public MTLRegion (MTLOrigin origin, MTLSize size) { }
	}
}
