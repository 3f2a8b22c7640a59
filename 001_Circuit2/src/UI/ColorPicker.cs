/*
 * A color chooser made of vertically stacked plots: a hue strip, an optional alpha strip and a
 * saturation-brightness square. The color is held as separate hue, saturation-brightness and alpha
 * fields. A touch on a plot changes one of them, RefreshUI clears the cached plot images and marks
 * the plots for redraw, and UserSetColor rebuilds selectedColor and raises Edited. A touch
 * starting on any plot raises EditingBegan, and a touch ending or cancelling raises EditingEnded,
 * so the two bracket the Edited events. Each plot draws a cached gradient image and rebuilds it
 * only after it has been cleared.
 */
using System;
using System.Linq;

using UIKit;
using CoreGraphics;
using NGraphics;

namespace Circuit2.UI
{
	public class ColorPicker : UIStackView
	{
		readonly CanvasView sbPlot;
		readonly CanvasView huePlot;
		readonly CanvasView alphaPlot;
		readonly bool editAlpha;

		/// <summary>
		/// These give the hue and alpha strips a content height of 22 * 2 + 4 = 48 points.
		/// </summary>
		const double plotPad = 22;
		const double markerHalfSize = 4;

		/// <summary>
		/// Cached gradient images. Null means the plot rebuilds its image on the next draw.
		/// </summary>
		IImage huePlotImage;
		IImage alphaPlotImage;
		IImage sbPlotImage;

		/// <summary>
		/// The hue the saturation-brightness image was last built for. If it differs from hue,
		/// Plot_Drawing rebuilds the image.
		/// </summary>
		double sbPlotHue;

		Color selectedColor;

		public event EventHandler EditingBegan;
		public event EventHandler Edited;
		public event EventHandler EditingEnded;

		public Color SelectedColor {
			get {
				return selectedColor;
			}
			// Splits the color into HSBA, stores the parts and refreshes every plot. RefreshUI
			// also raises Edited, so setting the color from code notifies listeners as well.
			set {
				var h = 0.0;
				var s = 0.0;
				var b = 0.0;
				var a = 1.0;
				Utils.ColorToHSBA (value, out h, out s, out b, out a);
				hue = h;
				sb = (s, b);
				alpha = a;
				RefreshUI (true);
			}
		}

		void OnTouchBegan(object sender, TouchEventArgs e)
		{
			if (EditingBegan != null) {
				EditingBegan (this, EventArgs.Empty);
			}
		}

		void OnTouchEnded(object sender, TouchEventArgs e)
		{
			if (EditingEnded != null) {
				EditingEnded (this, EventArgs.Empty);
			}
		}

		public ColorPicker (CGRect frame, bool editAlpha) : base (frame)
		{
			this.editAlpha = editAlpha;

			BackgroundColor = UIColor.Blue;

			Axis = UILayoutConstraintAxis.Vertical;
			Distribution = UIStackViewDistribution.EqualCentering;
			Spacing = 6;

			huePlot = new CanvasView {
				BackgroundColor = UIColor.Red,
				Alpha = 0.5f,
			};
			huePlot.ContentSize = new NGraphics.Size (0, plotPad * 2 + markerHalfSize);
			huePlot.SizeChanged += HuePlot_SizeChanged;
			huePlot.TouchMoved += HuePlot_TouchMoved;
			huePlot.Drawing += HuePlot_Drawing;
			AddArrangedSubview (huePlot);

			alphaPlot = new CanvasView {
				BackgroundColor = UIColor.Red,
				Alpha = 0.5f,
			};
			alphaPlot.ContentSize = new NGraphics.Size (0, plotPad * 2 + markerHalfSize);
			alphaPlot.SizeChanged += AlphaPlot_SizeChanged;
			alphaPlot.TouchMoved += AlphaPlot_TouchMoved;
			alphaPlot.Drawing += AlphaPlot_Drawing;
			// The alpha plot is always created and wired, but it is only added to the stack when
			// editAlpha is true.
			if (editAlpha) {
				AddArrangedSubview (alphaPlot);
			}

			sbPlot = new CanvasView {
				BackgroundColor = UIColor.Red,
				Alpha = 0.5f,
			};
			sbPlot.ContentSize = new NGraphics.Size (200, 200);
			sbPlot.SizeChanged += Plot_SizeChanged;
			sbPlot.TouchMoved += Plot_TouchMoved;
			sbPlot.Drawing += Plot_Drawing;
			AddArrangedSubview (sbPlot);

			// The shared begin and end handlers are attached to all three plots, including an
			// alpha plot that is not shown.
			foreach (var plot in new[] { huePlot, alphaPlot, sbPlot }) {
				plot.TouchBegan += HandlePlotTouchBegan;
				plot.TouchEnded += HandlePlotTouchEnded;
				plot.TouchCancelled += HandlePlotTouchCancelled;
			}

			// Starting color is hue 0 at full saturation, brightness and opacity. Edited has no
			// subscribers yet, so RefreshUI here only sets selectedColor and schedules redraws.
			hue = 0.0;
			sb = (1.0, 1.0);
			alpha = 1.0;

			RefreshUI (true);
		}

		#region Colors

		/// <summary>
		/// Hue is read as degrees, since the drawing code divides it by 360. Saturation, brightness
		/// and alpha are 0 to 1.
		/// </summary>
		double hue;
		(double s, double b) sb;
		double alpha;

		/// <summary>
		/// Touch handlers pass false. The constructor and the SelectedColor setter pass true, which
		/// adds an extra round of redraw requests through UpdatePlotPoint.
		/// </summary>
		void RefreshUI (bool updatePlotPoint)
		{
			// sbPlotHue is synced here, so the hue-mismatch test in Plot_Drawing does not fire
			// after a refresh. The square is rebuilt because sbPlotImage is cleared.
			sbPlotHue = hue;
			huePlotImage = null;
			alphaPlotImage = null;
			sbPlotImage = null;

			huePlot.SetNeedsDraw ();
			alphaPlot.SetNeedsDraw ();

			sbPlot.SetNeedsDraw ();

			if (updatePlotPoint) {
				UpdatePlotPoint ();
			}

			UserSetColor (updatePlotPoint);
		}

		void UserSetColor (bool updatePlotPoint)
		{
			// Composes the color from the stored parts. Edited fires on every call, for touch
			// moves and for programmatic assignment alike.
			var color = Utils.ColorFromHSBA (hue, sb.s, sb.b, alpha);
			selectedColor = color;

			if (updatePlotPoint) {
				updatePlotPoint = false;
				UpdatePlotPoint ();
			}

			if (Edited != null) {
				Edited (this, EventArgs.Empty);
			}
		}

		#endregion

		#region Point Updating

		/// <summary>
		/// Only marks the plots for redraw so their markers move. The cached images are kept.
		/// </summary>
		void UpdatePlotPoint ()
		{
			huePlot.SetNeedsDraw ();
			alphaPlot.SetNeedsDraw ();
			sbPlot.SetNeedsDraw ();
		}

		#endregion

		#region Hue Plot

		void HuePlot_SizeChanged (object sender, EventArgs e)
		{
			huePlotImage = null;
			huePlot.SetNeedsDraw ();
		}

		/// <summary>
		/// Clamps the touch x to the strip and passes it, with the strip's left and right edges and
		/// the range 0 to 360, to Utils.Map to get the new hue.
		/// </summary>
		void HuePlot_TouchMoved (object sender, TouchEventArgs e)
		{
			var loc = e.Location;
			var plotRect = new Rect (huePlot.Bounds.X, huePlot.Bounds.Y, huePlot.Bounds.Width, huePlot.Bounds.Height);
			var newx = Math.Min (plotRect.Right, Math.Max (plotRect.Left, loc.X));
			var newHue = Utils.Map (newx, plotRect.X, plotRect.Right, 0.0, 360.0);
			hue = newHue;
			// False skips the extra UpdatePlotPoint call, because RefreshUI already marks every
			// plot dirty.
			RefreshUI (false);
		}

		void HuePlot_Drawing (object sender, DrawingEventArgs e)
		{
			var frame = new Rect (huePlot.Bounds.X, huePlot.Bounds.Y, huePlot.Bounds.Width, huePlot.Bounds.Height);

			var c = e.Context;
			c.FillRectangle (frame, Colors.White);

			var plotFrame = new Rect (frame.X, frame.Y, frame.Width, frame.Height);
			c.DrawRectangle (plotFrame, new Pen (UIColor.LightGray.ToNGColor ()), new SolidBrush (Colors.White));

			// One vertical line per pixel column, with hue running from 0 at the first column to
			// 360 at the last, at full saturation and brightness. The image is built once and
			// reused until cleared.
			if (huePlotImage == null) {
				var iw = (float)plotFrame.Width;
				var ih = (float)plotFrame.Height;
				var context = Platforms.Current.CreateImageCanvas (new NGraphics.Size (iw, ih));
				for (int i = 0; i < iw; i++) {
					var x = (double)i;
					// This local shadows the hue field. The marker below still uses the field.
					var hue = Utils.Map (x, 0, iw-1, 0.0, 360.0);
					var color = Color.FromHSB (hue / 360.0, 1, 1);
					// The 0.5 offset centers each one-point line on its pixel column.
					context.DrawLine (new Point (0.5 + x, ih), new Point (0.5 + x, 0), new Pen (color));
				}
				huePlotImage = context.GetImage ();
			}
			c.DrawImage (huePlotImage, plotFrame);

			// Marker x is the hue's share of the width, so hue 90 on a 200-point strip gives x =
			// 50. Its y sits 3 points above the vertical middle.
			DrawBar (c, new Point ((hue/360.0) * plotFrame.Width, plotFrame.Height / 2 - 3), plotFrame);
		}

		/// <summary>
		/// Draws a square marker of side markerHalfSize * 2 centered on point, offset by the frame origin.
		/// </summary>
		void DrawBar (ICanvas c, Point point, Rect frame)
		{
			// Point is relative to the frame origin. For example, point (50, 21) in a frame at (0,
			// 0) gives the 8-by-8 square from (46, 17) to (54, 25).
			var bar = new Rect (frame.X + point.X - markerHalfSize, frame.Y + point.Y - markerHalfSize, markerHalfSize * 2, markerHalfSize * 2);
			c.DrawRectangle (bar, new Pen (Colors.Black), new SolidBrush (Colors.White));
		}

		#endregion

		#region Alpha Plot

		void AlphaPlot_SizeChanged (object sender, EventArgs e)
		{
			alphaPlotImage = null;
			alphaPlot.SetNeedsDraw ();
		}

		void AlphaPlot_TouchMoved (object sender, TouchEventArgs e)
		{
			var loc = e.Location;
			var plotRect = new Rect (alphaPlot.Bounds.X, alphaPlot.Bounds.Y, alphaPlot.Bounds.Width, alphaPlot.Bounds.Height);
			var newx = Math.Min (plotRect.Right, Math.Max (plotRect.Left, loc.X));
			// Works like the hue strip, but maps onto 0 to 1 for alpha.
			var newa = Utils.Map (newx, plotRect.X, plotRect.Right, 0.0, 1.0);
			alpha = newa;
			RefreshUI (false);
		}

		void AlphaPlot_Drawing (object sender, DrawingEventArgs e)
		{
			// Draws nothing when the alpha strip is not shown.
			if (!editAlpha)
				return;

			var frame = new Rect (huePlot.Bounds.X, huePlot.Bounds.Y, huePlot.Bounds.Width, huePlot.Bounds.Height);

			var c = e.Context;
			c.FillRectangle (frame, Colors.White);

			var plotFrame = new Rect (frame.X, frame.Y, frame.Width, frame.Height);
			c.DrawRectangle (plotFrame, new Pen (UIColor.LightGray.ToNGColor ()), new SolidBrush (Colors.White));

			// Each column is the current color at an alpha rising from 0 at the left to 1 at the
			// right. The strip therefore depends on hue and saturation-brightness, and RefreshUI
			// clears it whenever any of them change.
			if (alphaPlotImage == null) {
				var iw = (float)plotFrame.Width;
				var ih = (float)plotFrame.Height;
				var context = Platforms.Current.CreateImageCanvas (new NGraphics.Size (iw, ih));
				for (int i = 0; i < iw; i++) {
					var x = (double)i;
					var a = Utils.Map (x, 0, iw-1, 0.0, 1.0);
					var color = Utils.ColorFromHSBA (hue, sb.s, sb.b, a);
					context.DrawLine (new Point (0.5 + x, ih), new Point (0.5 + x, 0), new Pen (color));
				}
				alphaPlotImage = context.GetImage ();
			}
			c.DrawImage (alphaPlotImage, plotFrame);

			// Marker x is alpha times the width, so alpha 0.25 on 200 points gives x = 50.
			DrawBar (c, new Point (alpha * plotFrame.Width, plotFrame.Height / 2 - 3), plotFrame);
		}

		#endregion

		#region Colore Plot

		void Plot_SizeChanged (object sender, EventArgs e)
		{
			sbPlotImage = null;
			sbPlot.SetNeedsDraw ();
		}

		void Plot_TouchMoved (object sender, TouchEventArgs e)
		{
			var loc = e.Location;
			var plotRect = new Rect (sbPlot.Bounds.X, sbPlot.Bounds.Y, sbPlot.Bounds.Width, sbPlot.Bounds.Height);

			var newx = Math.Min (plotRect.Right, Math.Max (plotRect.Left, loc.X));
			var newy = Math.Min (plotRect.Bottom, Math.Max (plotRect.Top, loc.Y));

			var newS = Utils.Map (newx, plotRect.X, plotRect.Right, 0.0, 1.0);
			// Bottom is passed before Y, so brightness is 0 at the bottom edge and 1 at the top.
			// Saturation runs from 0 at the left to 1 at the right.
			var newB = Utils.Map (newy, plotRect.Bottom, plotRect.Y, 0.0, 1.0);

			sb = (newS, newB);
			RefreshUI (false);
		}

		void Plot_Drawing (object sender, DrawingEventArgs e)
		{
			var frame = new Rect (sbPlot.Bounds.X, sbPlot.Bounds.Y, sbPlot.Bounds.Width, sbPlot.Bounds.Height);

			var c = e.Context;
			c.FillRectangle (frame, Colors.White);

			var plotFrame = new Rect (frame.X, frame.Y, frame.Width, frame.Height);

			c.DrawRectangle (plotFrame, new Pen (UIColor.LightGray.ToNGColor ()), new SolidBrush (Colors.White));

			// Rebuilt when the image is cleared or when hue changed since the last build.
			if (sbPlotImage == null || sbPlotHue != hue) {
				var iw = (float)plotFrame.Width;
				var ih = (float)plotFrame.Height;
				var context = Platforms.Current.CreateImageCanvas (new NGraphics.Size (iw, ih));
				// First pass: columns of the current hue, with saturation rising from left to
				// right, all at full brightness.
				for (int i = 0; i < iw; i++) {
					var x = (double)i;
					var s = Utils.Map (x, 0, iw-1, 0.0, 1.0);
					var color = Color.FromHSB (hue/360.0, s, 1);
					context.DrawLine (new Point (0.5 + x, ih), new Point (0.5 + x, 0), new Pen (color));
				}
				// Black over each row at 1 - brightness darkens it to that brightness.
				for (int j = 0; j < ih; j++) {
					var y = (double)j;
					// The top row gets brightness 1, so its overlay is transparent. The bottom row
					// gets 0, so it is fully black.
					var b = Utils.Map (y, 0, ih-1, 1.0, 0.0);
					context.DrawLine (new Point (0, 0.5 + y), new Point (iw, 0.5 + y), new Pen (new Color (0, 0, 0, 1 - b)));
				}
				sbPlotImage = context.GetImage ();
				sbPlotHue = hue;
			}
			c.DrawImage (sbPlotImage, plotFrame);

			// Brightness is measured up from the bottom. On a 200-point plot, b = 0.75 gives y =
			// 200 - 150 = 50 above the frame's Y.
			var yp = plotFrame.Y + plotFrame.Height - ((sb.b * plotFrame.Height));
			DrawBar (c, new Point (sb.s * plotFrame.Width, yp), plotFrame);

			return;
		}

		void HandlePlotTouchEnded (object s, TouchEventArgs e)
		{
			OnTouchEnded (s, e);
		}

		void HandlePlotTouchBegan (object s, TouchEventArgs e)
		{
			OnTouchBegan (s, e);
		}

		void HandlePlotTouchCancelled (object s, TouchEventArgs e)
		{
			// A cancelled touch ends editing the same way a lifted finger does, so EditingEnded
			// still fires.
			OnTouchEnded (s, e);
		}
		#endregion
	}
}
