using System;
using System.Collections.Generic;
using System.Diagnostics;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using SceneKit;
using Circuit2.Utilities;
using UIKit;
using CircuitTouchLib;
using Metal;

namespace Circuit2.Elements.Instruments {
	public abstract class InstrumentBase : CircuitElement, IHasColor {
		public class Descriptor {
			public readonly double Width, Height, Depth;

			public Descriptor(double width, double height, double depth) {
				Width = width;
				Height = height;
				Depth = depth;
			}
		}
		
		public class Screen {
			public readonly double X, Y, Width, Height;
			public readonly List<ScreenLabel> Labels = new List<ScreenLabel>();

			private bool needsDraw = true;

			public bool NeedsDraw {
				get { return needsDraw; }
			}

			public void SetNeedsDraw() {
				needsDraw = true;
			}

			public Screen(double x, double y, double width, double height) {
				X = x;
				Y = y;
				Width = width;
				Height = height;
			}

			public void AddLabel(ScreenLabel sl) {
				Labels.Add(sl);
			}

			public void Draw(UIColor color, CGContext c) {
				c.SetAllowsAntialiasing(true);
				c.SetAllowsFontSmoothing(true);
				c.SetShouldSmoothFonts(true);
				c.SetShouldAntialias(true);
				c.SetFillColor(new CGColor(0, 0, 0));
				c.FillRect(new CGRect(0, 0, Width, Height));
				c.SetFillColor(color.CGColor);
				foreach (var l in Labels)
					l.Draw(c);
			}
		}
		
		public delegate void DrawFunc();

		protected readonly Descriptor descriptor;
		readonly double updateSeconds;
		protected readonly List<Screen> screens = new List<Screen>();
		protected readonly double TopZ;
		protected static readonly double TopThickness =
#if __MACOS__
			.01;
#else
			0;
#endif
		double lastUpdateTime;
		readonly int screensPixelWidth, screensPixelHeight;
		bool needDrawScreens = true;
		UIColor color;
		bool setScreensProp;

		public UIColor Color {
			get { return color; }
			set {
				color = value;
				SetNeedsDrawScreens();
			}
		}

		readonly Circuit2.Utilities.DrawableMTLTexture screensDrawable;

		protected InstrumentBase(Descriptor descriptor, double updateSeconds = 1) {
			this.descriptor = descriptor;
			this.updateSeconds = updateSeconds;
			// The screens are drawn on the instrument's top, at the pixels a millimetre of the parts.
			screensPixelWidth = (int)Math.Ceiling(descriptor.Width * PixelsPerMM);
			screensPixelHeight = (int)Math.Ceiling(descriptor.Depth * PixelsPerMM);
			screensDrawable = new Circuit2.Utilities.DrawableMTLTexture(screensPixelWidth, screensPixelHeight);
			SetGeometry();
		}

		/// <summary>
		/// The box the descriptor gives.
		/// </summary>
		protected override ElementFrame Frame => new ElementFrame(descriptor.Width, descriptor.Height, descriptor.Depth);

		/// <summary>
		/// The simulated time at the start of the last step, in seconds.
		/// </summary>
		protected double SimulationTime { get; private set; }

		/// <summary>
		/// The current the instrument's source drove out of its positive port in the last step.
		/// </summary>
		protected double CurrentIn { get; private set; }

		public override void StartIteration(Simulation simulation) {
			SimulationTime = simulation.Time;
			base.StartIteration(simulation);
		}

		public override void SetCurrent(int x, double c) {
			CurrentIn = c;
		}

		/// <summary>
		/// Runs the action on the main thread and waits for it.
		/// </summary>
		protected void InvokeOnMainThread(Action action) {
			NSRunLoop.Main.Invoke(action);
		}

		public override void Mutate(Random random) {}

		public override void Update(ref UpdateInfo info) {
			if (screensDrawable.NeedsUpdate) {
				DrawScreensIfNeeded(ref info);
				screensDrawable.Update();
			}
		}

		protected void SetNeedsDrawScreens() {
			needDrawScreens = true;
			screensDrawable?.SetNeedsUpdate();
		}

		protected void DrawScreensIfNeeded(ref UpdateInfo info) {
			var st = SimulationTime;
			if (lastUpdateTime + updateSeconds <= st || lastUpdateTime > st) {
				lastUpdateTime = st;
				needDrawScreens = true;
			}
			if (needDrawScreens) {
				needDrawScreens = false;
				UpdateScreens(ref info);
				if (screens.Exists(s => s.NeedsDraw)) {
					InvokeOnMainThread(() => DrawScreens(MTLDevice.SystemDefault));
					InvokeOnMainThread(() => screensDrawable.SetNeedsUpdate());
					foreach (var s in screens)
						s.SetNeedsDraw();
				}
			}
		}

		protected virtual void UpdateScreens(ref UpdateInfo updateInfo) {
			UpdateScreens();
		}

		protected virtual void UpdateScreens() {}

		protected void DrawScreens(IMTLDevice device) {
			Debug.Assert(NSThread.IsMain);
			if (screensDrawable.TextureAvailable) {
				screensDrawable.Render(device, texture => {
					using (var bitmap = new Bitmap(texture.width, texture.height))
					using (var f = NSCGContext.From(bitmap.Bitmap.Context)) {
						f.Canvas.TranslateCTM(0, texture.height);
						f.Canvas.ScaleCTM(1, -1);
						foreach (var screen in screens)
							DrawScreen(screen, f.Canvas);
						bitmap.InitCGImage();
						bitmap.WriteToTexture(texture);
					}
				});
			} else
				screensDrawable.InvokeIfCallbackInactive(() => DrawScreensOld());
		}

		protected void DrawScreensOld() {
			Debug.Assert(NSThread.IsMain);
			using (var bitmap = new Bitmap(screensPixelWidth, screensPixelHeight)) {
				using (var f = NSCGContext.From(bitmap.Bitmap.Context)) {
					f.Canvas.TranslateCTM(0, screensPixelHeight);
					f.Canvas.ScaleCTM(1, -1);
					foreach (var screen in screens)
						DrawScreen(screen, f.Canvas);
					bitmap.InitCGImage();
					bitmap.Bitmap.Context.DrawImage(new CGRect(0, 0, screensPixelWidth, screensPixelHeight), bitmap.Image);
					bitmap.WriteToTexture(screensDrawable.Texture);
				}
			}
		}

		protected virtual void DrawScreen(Screen screen, CGContext c) {}

		protected void SetGeometry() {
			var node = Node;
			if (node == null)
				return;
			var cg = node.Geometry as SCNBox;
			if (cg == null)
				cg = new SCNBox();
			Debug.Assert(cg != null, "cg != null");
			cg.Width = (float)Frame.X;
			cg.Height = (float)Frame.Y;
			cg.Length = (float)Frame.Z;
			node.Geometry = cg;
		}

		protected static void DrawLabel(string label,float imageWidth, double centerY, int propId) {
			var text = Text.Layer(label, 50, new CGRect(0, 0, imageWidth, 130), Text.AlignCenter);
			text.Position = new CGPoint(imageWidth / 2, centerY);
			text.AnchorPoint = new CGPoint(.5, .5);
			text.DrawInContext(UIGraphics.GetCurrentContext());
		}

		protected static void DrawReverseLabel(string label,float imageWidth, double imageHeight, int propId) {
			var text = Text.Layer(label, 50, new CGRect(0, 0, imageHeight, 130), Text.AlignCenter);
			text.Position = new CGPoint(imageWidth / 2, imageHeight / 2);
			text.AnchorPoint = new CGPoint(.5, .5);
			text.Transform = new CATransform3D { m12 = 2, m21 = -2 };
			text.DrawInContext(UIGraphics.GetCurrentContext());
		}

		public class ScreenLabel {
			public readonly double X, Y, Width, Height;
			public readonly CATextLayerAlignmentMode Align;
			readonly Screen screen;
			readonly UIFont font;
			string text;

			public string Text {
				get { return text; }
				set {
					if (value != text) {
						text = value;
						screen.SetNeedsDraw();
					}
				}
			}

			public ScreenLabel(Screen screen, double fontSize, double x, double y, double width, double height,
				CATextLayerAlignmentMode align) {
				font = Font.Monospace((float)(fontSize*.75));
				X = x;
				Y = y;
				Width = width;
				Height = height;
				Align = align;
				this.screen = screen;
			}

			public void Draw(CGContext c) {
				if (text == null)
					return;
				UIGraphics.PushContext(c);
				using (var s = new NSString(text))
					s.DrawString(new CGRect(X, Y, Width, Height), font, UILineBreakMode.Clip,
						Align == CATextLayerAlignmentMode.Right ? UITextAlignment.Right :
						Align == CATextLayerAlignmentMode.Center ? UITextAlignment.Center : UITextAlignment.Left);
				UIGraphics.PopContext();
			}
		}
	}
}
