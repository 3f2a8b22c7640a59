// Stand-in for the maker's NGraphics (not served here), written from its callers: a drawable draws on a
// canvas; nothing here draws, and the image an image canvas gives is blank.
using System.Collections.Generic;

namespace NGraphics
{
	public interface IImage
	{
	}

	public interface ICanvas
	{
		void SaveState ();

		void RestoreState ();

		void Transform (Transform transform);

		void DrawText (string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null);

		void DrawPath (IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);

		void DrawRectangle (Rect frame, Size corner, Pen pen = null, Brush brush = null);

		void DrawEllipse (Rect frame, Pen pen = null, Brush brush = null);

		void DrawImage (IImage image, Rect frame, double alpha = 1.0);
	}

	/// <summary>Shapes drawn through a canvas's own members; nothing here draws.</summary>
	public static class CanvasExtensions
	{
		public static void FillRectangle (this ICanvas canvas, Rect frame, Color color) { }

		public static void DrawRectangle (this ICanvas canvas, Rect frame, Pen pen, Brush brush) { }

		public static void DrawLine (this ICanvas canvas, Point start, Point end, Pen pen) { }
	}

	public abstract class PathOp
	{
	}

	public class Transform
	{
	}

	public class Font
	{
	}

	public enum TextAlignment { Left }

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
	}

	/// <summary>
	/// NGraphics's CGContextCanvas draws into the Core Graphics context it wraps, but this stub
	/// drops the context and every member has an empty body.
	/// </summary>
	public class CGContextCanvas : ICanvas
	{
		public CGContextCanvas (CoreGraphics.CGContext context) { }

		public void SaveState () { }

		public void RestoreState () { }

		public void Transform (Transform transform) { }

		public void DrawText (string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null) { }

		public void DrawPath (IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null) { }

		public void DrawRectangle (Rect frame, Size corner, Pen pen = null, Brush brush = null) { }

		public void DrawEllipse (Rect frame, Pen pen = null, Brush brush = null) { }

		public void DrawImage (IImage image, Rect frame, double alpha = 1.0) { }
	}

	class ImageCanvas : CGContextCanvas, IImageCanvas
	{
		public ImageCanvas (Size size) : base (null) { }

		/// <summary>
		/// NGraphics gives an image of what was drawn on the canvas, but here GetImage always
		/// returns a new blank image, whatever the size.
		/// </summary>
		public IImage GetImage () => new BlankImage ();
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
