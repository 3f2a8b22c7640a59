// Stand-in for the maker's NGraphics (not served here), written from its callers: a drawable draws on a
// canvas; nothing here draws, and the image an image canvas gives is blank, of the canvas's size.
namespace NGraphics
{
	public interface IImage
	{
		Size Size { get; }
	}

	public interface ICanvas
	{
		void FillRectangle (Rect frame, Color color);

		void DrawRectangle (Rect frame, Pen pen, Brush brush);

		void DrawImage (IImage image, Rect frame);

		void DrawLine (Point start, Point end, Pen pen);
	}

	public interface IImageCanvas : ICanvas
	{
		IImage GetImage ();
	}

	public interface IDrawable
	{
		void Draw (ICanvas canvas);
	}

	class BlankImage : IImage
	{
		public Size Size { get; set; }
	}

	public class CGContextCanvas : ICanvas
	{
		public CGContextCanvas (CoreGraphics.CGContext context) { Context = context; }

		public CoreGraphics.CGContext Context { get; }

		public void FillRectangle (Rect frame, Color color) { }

		public void DrawRectangle (Rect frame, Pen pen, Brush brush) { }

		public void DrawImage (IImage image, Rect frame) { }

		public void DrawLine (Point start, Point end, Pen pen) { }
	}

	class ImageCanvas : CGContextCanvas, IImageCanvas
	{
		readonly Size size;

		public ImageCanvas (Size size) : base (null) { this.size = size; }

		public IImage GetImage () => new BlankImage { Size = size };
	}

	public interface IPlatform
	{
		IImageCanvas CreateImageCanvas (Size size, double scale = 1.0, bool transparency = true);
	}

	public static class Platforms
	{
		public static IPlatform Current { get; } = new Platform ();

		class Platform : IPlatform
		{
			public IImageCanvas CreateImageCanvas (Size size, double scale = 1.0, bool transparency = true) => new ImageCanvas (size);
		}
	}

	/// <summary>Between NGraphics colours and UIKit's.</summary>
	public static class ColorExtensions
	{
		public static Color ToNGColor (this UIKit.UIColor color)
		{
			var c = color.CGColor.Components;
			return new Color (c[0], c[1], c[2], c[3]);
		}

		public static UIKit.UIColor ToUIColor (this Color color) => new UIKit.UIColor (color.R, color.G, color.B, color.A);
	}
}
