// Stand-in for CrossGraphics (the maker's 2D drawing library), which can't be had here.
// Written from this program's calls only: touches and canvas contents keep their state; nothing
// is shown.
using System;
using System.ComponentModel;
using System.Drawing;

namespace CrossGraphics
{
	[Flags]
	public enum CanvasKeys { None = 0, Command = 8 }

	public enum CanvasTouchType { Began, Moved, Stationary, Ended }

	public class CanvasTouch
	{
		public nint Id { get; set; }
		public nint Handle { get; set; }
		public CanvasTouchType Type { get; set; }
		/// <summary>Where the touch is in the view, where it was last and where it began.</summary>
		public PointF Location { get; set; }
		public PointF PreviousLocation { get; set; }
		public PointF FirstLocation { get; set; }
		public PointF Point => Location;
		/// <summary>Where the touch is on the content, in whole units.</summary>
		public Point Position { get; set; }
	}

	public interface IImage
	{
	}

	/// <summary>
	/// A rectangle of a canvas that draws itself and takes touches.
	/// </summary>
	public abstract class CanvasContent : INotifyPropertyChanged
	{
		public RectangleF Bounds { get; set; }

		/// <summary>
		/// Where the content stands in its canvas: a negative value measures from the far edge.
		/// </summary>
		public float PositionX { get; set; }
		public float PositionY { get; set; }

		/// <summary>
		/// Where the content is drawn in its canvas.
		/// </summary>
		public RectangleF Frame { get; set; }

		/// <summary>
		/// The caption and value a control shows.
		/// </summary>
		public Text Text { get; set; }
		public Text ValueText { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raised when the content asks to be drawn again.</summary>
		public event EventHandler NeedsDisplay;

		/// <summary>
		/// Setting it asks for the content to be drawn again.
		/// </summary>
		public bool IsDirty {
			get => _isDirty;
			set {
				_isDirty = value;
				if (value)
					SetNeedsDisplay ();
			}
		}
		bool _isDirty;

		/// <summary>Raised by the canvas's timer while the content is shown.</summary>
		public event EventHandler TimerTick;

		/// <summary>The canvas's timer fired.</summary>
		public void Tick () => TimerTick?.Invoke (this, EventArgs.Empty);

		public virtual void Draw (IGraphics g)
		{
		}

		public virtual void TouchesBegan (CanvasTouch[] touches, CanvasKeys keys)
		{
		}

		public virtual void TouchesMoved (CanvasTouch[] touches)
		{
		}

		public virtual void TouchesEnded (CanvasTouch[] touches)
		{
		}

		public virtual void TouchesCancelled (CanvasTouch[] touches)
		{
		}

		public void SetNeedsDisplay () => NeedsDisplay?.Invoke (this, EventArgs.Empty);

		protected virtual void OnPropertyChanged (string propertyName)
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}
	}

	public class Button
	{
		public string Text { get; set; }
		public Color BackgroundColor { get; set; }
		public float BorderWidth { get; set; }

		public event EventHandler Clicked;

		public void Click () => Clicked?.Invoke (this, EventArgs.Empty);
	}

	public static class RectangleExtensions
	{
		public static PointF Center (this RectangleF r) => new PointF (r.X + r.Width / 2, r.Y + r.Height / 2);
	}
}
