// Stand-in for Apple's UIKit as Xamarin.iOS names it (iOS is not on these machines): the controls and
// containers of the inspector and the library. They keep their state; a stack view keeps its arranged
// views in order, text views and fields tell their handlers of edits a user (or a test) makes through
// them, pickers tell their delegate of a row a user chooses. Nothing is drawn, and text measures as an even
// 0.6 em a character.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace CoreGraphics
{
	public partial class CGContext
	{
		public void SaveState () { }
		public void RestoreState () { }
		public void TranslateCTM (nfloat tx, nfloat ty) { }
		public void ScaleCTM (nfloat sx, nfloat sy) { }
		public void SetLineWidth (nfloat w) { }
		public void SetFillColor (CGColor color) { }
		public void SetStrokeColor (CGColor color) { }
		public void FillRect (CGRect rect) { }
		public void AddPath (CGPath path) { }
		public void ClosePath () { }
		public void StrokePath () { }
		public void FillEllipseInRect (CGRect rect) { }
		public void StrokeEllipseInRect (CGRect rect) { }
	}

	/// <summary>A path keeps its points; arcs are kept as their end points.</summary>
	public class CGPath : NSObject
	{
		public List<CGPoint> Points { get; } = new List<CGPoint> ();

		public void MoveToPoint (nfloat x, nfloat y) => Points.Add (new CGPoint (x, y));

		public void MoveToPoint (CGPoint point) => Points.Add (point);

		public void AddLineToPoint (nfloat x, nfloat y) => Points.Add (new CGPoint (x, y));

		public void AddLineToPoint (CGPoint point) => Points.Add (point);

		public void AddArc (nfloat x, nfloat y, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise)
		{
			Points.Add (new CGPoint (x + radius * Math.Cos (startAngle), y + radius * Math.Sin (startAngle)));
			Points.Add (new CGPoint (x + radius * Math.Cos (endAngle), y + radius * Math.Sin (endAngle)));
		}
	}
}

namespace Foundation
{
	public partial class NSString
	{
		public CGSize GetSizeUsingAttributes (UIKit.UIStringAttributes attributes)
		{
			var size = attributes?.Font?.PointSize ?? 17;
			return new CGSize (value.Length * size * 0.6, size * 1.2);
		}

		public void DrawString (CGRect rect, UIKit.UIStringAttributes attributes) { }

		public void DrawString (CGPoint point, UIKit.UIStringAttributes attributes) { }

		public CGSize DrawString (CGRect rect, UIKit.UIFont font, UIKit.UILineBreakMode mode, UIKit.UITextAlignment alignment) =>
			GetSizeUsingAttributes (new UIKit.UIStringAttributes { Font = font });
	}
}

namespace UIKit
{
	public enum UILineBreakMode { Clip }

	public class NSMutableParagraphStyle : NSObject
	{
		public UILineBreakMode LineBreakMode { get; set; }

		public UITextAlignment Alignment { get; set; }
	}

	public class UIStringAttributes : NSObject
	{
		public UIFont Font { get; set; }

		public UIColor ForegroundColor { get; set; }

		public NSMutableParagraphStyle ParagraphStyle { get; set; }
	}

	public partial class UIColor
	{
		public static UIColor LightGray => new UIColor (2 / 3.0, 1);
		public static UIColor DarkGray => new UIColor (1 / 3.0, 1);

		public static UIColor FromWhiteAlpha (nfloat white, nfloat alpha) => new UIColor (white, alpha);

		/// <summary>Hue, saturation and brightness from 0 to 1.</summary>
		public static UIColor FromHSBA (nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha)
		{
			var h = (hue - Math.Floor (hue)) * 6;
			var i = (int) Math.Floor (h);
			var f = h - i;
			var (v, p, q, t) = (brightness, brightness * (1 - saturation), brightness * (1 - saturation * f), brightness * (1 - saturation * (1 - f)));
			var (r, g, b) = i switch { 0 => (v, t, p), 1 => (q, v, p), 2 => (p, v, t), 3 => (p, q, v), 4 => (t, p, v), _ => (v, p, q) };
			return new UIColor (r, g, b, alpha);
		}

		public bool GetRGBA (out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha)
		{
			red = CGColor.Components[0];
			green = CGColor.Components[1];
			blue = CGColor.Components[2];
			alpha = CGColor.Components[3];
			return true;
		}

		/// <summary>As UIKit describes a colour: its colour space and components.</summary>
		public override string ToString () => "UIExtendedSRGBColorSpace " + string.Join (" ", CGColor.Components.Select (c => c.ToString (System.Globalization.CultureInfo.InvariantCulture)));
	}

	public partial class UIFont
	{
		public static nfloat SmallSystemFontSize => 12;

		public static UIFont SystemFontOfSize (nfloat size, UIFontWeight weight) => SystemFontOfSize (size);
	}

	public enum UIFontWeight { Bold }

	public enum UIStackViewAlignment { Center }

	public enum UIStackViewDistribution { FillProportionally, EqualCentering }

	/// <summary>Keeps its arranged views in order, each also a subview.</summary>
	public class UIStackView : UIView
	{
		readonly List<UIView> arranged = new List<UIView> ();

		public UIStackView () { }

		public UIStackView (CGRect frame) : base (frame) { }

		public UIStackView (UIView[] views)
		{
			foreach (var v in views)
				AddArrangedSubview (v);
		}

		public UILayoutConstraintAxis Axis { get; set; }

		public UIStackViewAlignment Alignment { get; set; }

		public UIStackViewDistribution Distribution { get; set; }

		public nfloat Spacing { get; set; }

		public UIView[] ArrangedSubviews => arranged.ToArray ();

		public void AddArrangedSubview (UIView view)
		{
			arranged.Remove (view);
			arranged.Add (view);
			AddSubview (view);
		}

		public void RemoveArrangedSubview (UIView view) => arranged.Remove (view);
	}

	public class UIScrollViewDelegate : NSObject
	{
		public virtual void Scrolled (UIScrollView scrollView) { }
	}

	public class UIScrollView : UIView
	{
		CGPoint contentOffset;

		public UIScrollView () { }

		public UIScrollViewDelegate Delegate { get; set; }

		public bool ShowsVerticalScrollIndicator { get; set; } = true;

		public bool ShowsHorizontalScrollIndicator { get; set; } = true;

		public CGSize ContentSize { get; set; }

		public nfloat ZoomScale { get; set; } = 1;

		public bool Dragging { get; internal set; }

		public bool Decelerating { get; internal set; }

		/// <summary>Scrolling moves the bounds' origin; the delegate hears of each move.</summary>
		public CGPoint ContentOffset {
			get => contentOffset;
			set {
				contentOffset = value;
				Delegate?.Scrolled (this);
			}
		}

		public void SetContentOffset (CGPoint contentOffset, bool animated) => ContentOffset = contentOffset;
	}

	public enum UIBlurEffectStyle { ExtraLight, Light, Prominent }

	public class UIVisualEffect : NSObject
	{
	}

	public class UIBlurEffect : UIVisualEffect
	{
		public static UIBlurEffect FromStyle (UIBlurEffectStyle style) => new UIBlurEffect ();
	}

	public class UIVisualEffectView : UIView
	{
		public UIVisualEffectView (UIVisualEffect effect)
		{
			ContentView = new UIView ();
			AddSubview (ContentView);
		}

		public UIView ContentView { get; }
	}

	public enum UITextAutocapitalizationType { AllCharacters }

	public enum UIKeyboardType { NumbersAndPunctuation }

	public delegate bool UITextFieldCondition (UITextField textField);

	public class UITextField : UIControl
	{
		public UITextField () { }

		public string Text { get; set; } = "";

		public string Placeholder { get; set; }

		public UIFont Font { get; set; }

		public UITextAlignment TextAlignment { get; set; }

		public UITextAutocapitalizationType AutocapitalizationType { get; set; }

		public UIKeyboardType KeyboardType { get; set; }

		public UITextFieldCondition ShouldReturn { get; set; }

		public override bool CanBecomeFirstResponder => true;

		/// <summary>What a user's typing does: the text changes and the handlers hear of it.</summary>
		public void Type (string text)
		{
			Text = text;
			SendActionForControlEvents (UIControlEvent.EditingChanged);
		}

		public override bool ResignFirstResponder ()
		{
			var was = IsFirstResponder;
			base.ResignFirstResponder ();
			if (was)
				SendActionForControlEvents (UIControlEvent.EditingDidEnd);
			return true;
		}
	}

	public class UITextView : UIView
	{
		public UITextView () { }

		public UITextView (CGRect frame) : base (frame) { }

		public string Text { get; set; } = "";

		public UIFont Font { get; set; }

		public bool Editable { get; set; } = true;

		public event EventHandler Changed;

		public override bool CanBecomeFirstResponder => Editable;

		/// <summary>What a user's typing does: the text changes and the handlers hear of it.</summary>
		public void Type (string text)
		{
			Text = text;
			Changed?.Invoke (this, EventArgs.Empty);
		}
	}

	public enum UIButtonType { System }

	public enum UIControlState { Normal = 0 }

	public class UIButton : UIControl
	{
		public UIButton () { }

		public UIButton (UIButtonType type) { }

		public static UIButton FromType (UIButtonType type) => new UIButton (type);

		public void SetTitle (string title, UIControlState forState) { }

		/// <summary>What a tap on the button does.</summary>
		public void Tap ()
		{
			if (Enabled)
				SendActionForControlEvents (UIControlEvent.TouchUpInside);
		}
	}

	public interface IUIPickerViewDelegate
	{
	}

	public class UIPickerViewDataSource : NSObject
	{
		public virtual nint GetComponentCount (UIPickerView pickerView) => 1;

		public virtual nint GetRowsInComponent (UIPickerView pickerView, nint component) => 0;
	}

	/// <summary>A picker keeps its data source; choosing a row tells its delegate.</summary>
	public class UIPickerView : UIView
	{
		public UIPickerView () { }

		public UIPickerViewDataSource DataSource { get; set; }

		public IUIPickerViewDelegate Delegate { get; set; }

		public void Select (nint row, nint component, bool animated) { }

		/// <summary>What a user's pick of a row does: the delegate hears of it.</summary>
		public void Choose (nint row, nint component)
		{
			Select (row, component, true);
			if (Delegate is NSObject d)
				NSObject.Send (d, new ObjCRuntime.Selector ("pickerView:didSelectRow:inComponent:"), this, row, component);
		}
	}

	public enum UIActivityIndicatorViewStyle { WhiteLarge }

	public class UIActivityIndicatorView : UIView
	{
		public UIActivityIndicatorView (UIActivityIndicatorViewStyle style) { }

		public void StartAnimating () { }
	}

	public class UIPanGestureRecognizer : UIGestureRecognizer
	{
		readonly Action<UIPanGestureRecognizer> action;

		public UIPanGestureRecognizer (Action<UIPanGestureRecognizer> action) { this.action = action; }

		/// <summary>What a finger dragging over the view does: the recognizer goes through the state with the point, given in its view.</summary>
		public void Pan (UIGestureRecognizerState state, CGPoint locationInView)
		{
			State = state;
			location = locationInView;
			action?.Invoke (this);
		}
	}
}

namespace UIKit
{
	public enum UIDocumentPickerMode { Import, ExportToService }

	public class UIDocumentPickedAtUrlsEventArgs : EventArgs
	{
		public UIDocumentPickedAtUrlsEventArgs (NSUrl[] urls) { Urls = urls; }

		public NSUrl[] Urls { get; }
	}

	/// <summary>Picks documents of the types (or takes the documents to export); a user's pick or cancel goes to its handlers.</summary>
	public class UIDocumentPickerViewController : UIViewController
	{
		public UIDocumentPickerViewController (string[] allowedUTIs, UIDocumentPickerMode mode) { }

		public UIDocumentPickerViewController (NSUrl[] urls, UIDocumentPickerMode mode) { }

		public event EventHandler<UIDocumentPickedAtUrlsEventArgs> DidPickDocumentAtUrls;

		public event EventHandler WasCancelled;

		/// <summary>What the user's pick does: the picker goes away and its handlers get the documents.</summary>
		public void Pick (NSUrl[] urls)
		{
			DismissViewController (true, null);
			DidPickDocumentAtUrls?.Invoke (this, new UIDocumentPickedAtUrlsEventArgs (urls));
		}

		public void Cancel ()
		{
			DismissViewController (true, null);
			WasCancelled?.Invoke (this, EventArgs.Empty);
		}
	}
}
