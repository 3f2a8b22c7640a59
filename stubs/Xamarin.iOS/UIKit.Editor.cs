// Stand-in for Apple's UIKit as Xamarin.iOS names it (iOS is not on these machines): what the editor's screen
// uses. Nothing is drawn and no animation runs (an animation's changes and its completion happen at once);
// touches, events, controls, responders, gestures and layout anchors keep their state. A host or a test hands
// a view touches as iOS would, through the view's Touches* overrides.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace Foundation
{
	/// <summary>An unordered set of objects, kept in the order they were added.</summary>
	public class NSSet : NSObject, IEnumerable
	{
		readonly List<NSObject> items = new List<NSObject> ();

		public NSSet (params NSObject[] objs) { foreach (var o in objs) if (!items.Contains (o)) items.Add (o); }

		public NSObject AnyObject => items.FirstOrDefault ();

		public bool Contains (NSObject obj) => items.Contains (obj);

		public T[] ToArray<T> () where T : NSObject => items.OfType<T> ().ToArray ();

		public IEnumerator GetEnumerator () => items.GetEnumerator ();
	}

	public partial class NSObject
	{
		static readonly List<(NSObject target, Selector selector, NSTimer timer)> performs = new List<(NSObject, Selector, NSTimer)> ();

		/// <summary>Calls the method exported under the selector after the delay, on the main loop.</summary>
		public void PerformSelector (Selector selector, NSObject withObject, double delay)
		{
			NSTimer timer = null;
			timer = NSTimer.CreateScheduledTimer (delay, t => {
				lock (performs)
					performs.RemoveAll (p => p.timer == timer);
				Send (this, selector, withObject);
			});
			lock (performs)
				performs.Add ((this, selector, timer));
		}

		public static void CancelPreviousPerformRequest (NSObject aTarget, Selector selector, NSObject argument)
		{
			lock (performs) {
				foreach (var p in performs.Where (p => p.target == aTarget && p.selector.Equals (selector)).ToArray ()) {
					p.timer.Invalidate ();
					performs.Remove (p);
				}
			}
		}

		/// <summary>Calls the target's method exported under the selector, as Objective-C's message send does.</summary>
		public static void Send (NSObject target, Selector selector, params object[] args)
		{
			var m = target.GetType ().GetMethods (System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
				.FirstOrDefault (x => x.GetCustomAttributes (typeof (ExportAttribute), true).Cast<ExportAttribute> ().Any (e => e.Selector == selector.Name));
			m?.Invoke (m.IsStatic ? null : target, args.Take (m.GetParameters ().Length).ToArray ());
		}

		public virtual void SetValueForKey (NSObject value, NSString key) { }
	}
}

namespace CoreGraphics
{
	/// <summary>A drawing context: nothing here draws.</summary>
	public partial class CGContext : NSObject
	{
	}
}

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		public CGColor BorderColor { get; set; }
		public nfloat BorderWidth { get; set; }
		public nfloat CornerRadius { get; set; }
		public bool MasksToBounds { get; set; }
	}
}

namespace UIKit
{
	/// <summary>A finger on the screen: where it is in the window, and where it was.</summary>
	public class UITouch : NSObject
	{
		public UITouch (UIView view, CGPoint location)
		{
			View = view;
			locationInWindow = previousInWindow = view == null ? location : view.ConvertPointToView (location, null);
		}

		CGPoint locationInWindow, previousInWindow;

		public UIView View { get; }

		/// <summary>The finger moves to the point, given in its view.</summary>
		public void MoveTo (CGPoint location)
		{
			previousInWindow = locationInWindow;
			locationInWindow = View == null ? location : View.ConvertPointToView (location, null);
		}

		public CGPoint LocationInView (UIView view) => view == null ? locationInWindow : view.ConvertPointFromView (locationInWindow, null);

		public CGPoint PreviousLocationInView (UIView view) => view == null ? previousInWindow : view.ConvertPointFromView (previousInWindow, null);
	}

	public class UIEvent : NSObject
	{
		public UIEvent (NSSet allTouches) { AllTouches = allTouches; }

		public NSSet AllTouches { get; }
	}

	public partial class UIResponder
	{
		static UIResponder firstResponder;

		public virtual bool CanBecomeFirstResponder => false;

		/// <summary>A view's next responder is its controller, if it is a controller's view, else its superview; a controller's is its view's superview, else its parent or the one presenting it.</summary>
		public virtual UIResponder NextResponder => null;

		public bool IsFirstResponder => firstResponder == this;

		public virtual bool BecomeFirstResponder ()
		{
			if (!CanBecomeFirstResponder)
				return false;
			firstResponder = this;
			return true;
		}

		public virtual bool ResignFirstResponder ()
		{
			if (firstResponder == this)
				firstResponder = null;
			return true;
		}

		public virtual void Cut (NSObject sender) { }
		public virtual void Copy (NSObject sender) { }
		public virtual void Paste (NSObject sender) { }
		public virtual void Delete (NSObject sender) { }
		public virtual void SelectAll (NSObject sender) { }

		public virtual void TouchesBegan (NSSet touches, UIEvent evt) { }
		public virtual void TouchesMoved (NSSet touches, UIEvent evt) { }
		public virtual void TouchesEnded (NSSet touches, UIEvent evt) { }
		public virtual void TouchesCancelled (NSSet touches, UIEvent evt) { }
	}

	[Flags]
	public enum UIViewAutoresizing { FlexibleWidth = 2, FlexibleHeight = 16, FlexibleDimensions = 18 }

	[Flags]
	public enum UIViewAnimationOptions { BeginFromCurrentState = 4 }

	public enum UILayoutConstraintAxis { Horizontal, Vertical }

	public enum UIUserInterfaceSizeClass { Compact, Regular }

	public enum UIUserInterfaceStyle { Light, Dark }

	public enum UIUserInterfaceIdiom { Pad }

	public class UITraitCollection : NSObject
	{
		public UIUserInterfaceSizeClass HorizontalSizeClass { get; set; } = UIUserInterfaceSizeClass.Regular;

		public UIUserInterfaceStyle UserInterfaceStyle { get; set; } = UIUserInterfaceStyle.Light;
	}

	public class UIDevice : NSObject
	{
		public static UIDevice CurrentDevice { get; } = new UIDevice ();

		/// <summary>The device plays an iPad on iOS 14.</summary>
		public bool CheckSystemVersion (int major, int minor) => major < 14 || (major == 14 && minor == 0);

		public UIUserInterfaceIdiom UserInterfaceIdiom => UIUserInterfaceIdiom.Pad;
	}

	/// <summary>An anchor makes constraints of its view's size; nothing solves them.</summary>
	public class NSLayoutDimension : NSObject
	{
		readonly UIView view;
		readonly NSLayoutAttribute attribute;

		internal NSLayoutDimension (UIView view, NSLayoutAttribute attribute) { this.view = view; this.attribute = attribute; }

		public NSLayoutConstraint ConstraintEqualTo (nfloat constant)
		{
			var c = NSLayoutConstraint.Create (view, attribute, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, constant);
			view.AddConstraint (c);
			return c;
		}
	}

	public class UILayoutGuide : NSObject
	{
		readonly UIView view;

		internal UILayoutGuide (UIView view) { this.view = view; }

		/// <summary>The safe area is the whole view here: no bars or rounded corners cut into it.</summary>
		public CGRect LayoutFrame => view.Bounds;
	}

	public interface IUIInteraction
	{
	}

	public class UIGestureRecognizer : NSObject
	{
		public UIGestureRecognizerState State { get; set; }

		public UIView View { get; internal set; }

		/// <summary>Where the gesture is, in the recognizer's view.</summary>
		internal CGPoint location;

		public CGPoint LocationInView (UIView view) => view == null || View == null ? location : view.ConvertPointFromView (location, View);
	}

	public enum UIGestureRecognizerState { Possible, Began, Changed, Ended, Cancelled }

	public class UITapGestureRecognizer : UIGestureRecognizer
	{
		readonly Action action;
		readonly Action<UITapGestureRecognizer> typedAction;

		public UITapGestureRecognizer (Action action) { this.action = action; }

		public UITapGestureRecognizer (Action<UITapGestureRecognizer> action) { typedAction = action; }

		public nuint NumberOfTapsRequired { get; set; } = 1;

		/// <summary>What a recognised tap at the point (in the recognizer's view) does: the recognizer ends and tells its action.</summary>
		public void Tap (CGPoint locationInView)
		{
			location = locationInView;
			Tap ();
		}

		/// <summary>What a recognised tap does: the recognizer ends and tells its action.</summary>
		public void Tap ()
		{
			State = UIGestureRecognizerState.Ended;
			action?.Invoke ();
			typedAction?.Invoke (this);
		}
	}

	public partial class UIView
	{
		readonly List<UIGestureRecognizer> gestureRecognizers = new List<UIGestureRecognizer> ();
		CALayer layer;

		public CALayer Layer => layer ??= new CALayer ();

		internal UIViewController ViewController;

		public override UIResponder NextResponder => (UIResponder) ViewController ?? Superview;

		public CGPoint Center {
			get => new CGPoint (Frame.GetMidX (), Frame.GetMidY ());
			set => Frame = new CGRect (value.X - Frame.Width / 2, value.Y - Frame.Height / 2, Frame.Width, Frame.Height);
		}

		public nfloat Alpha { get; set; } = 1;

		public string AccessibilityValue { get; set; }

		public bool UserInteractionEnabled { get; set; } = true;

		public UIViewAutoresizing AutoresizingMask { get; set; }

		public UIEdgeInsets SafeAreaInsets => UIEdgeInsets.Zero;

		public UILayoutGuide SafeAreaLayoutGuide => new UILayoutGuide (this);

		public NSLayoutDimension WidthAnchor => new NSLayoutDimension (this, NSLayoutAttribute.Width);

		public NSLayoutDimension HeightAnchor => new NSLayoutDimension (this, NSLayoutAttribute.Height);

		public virtual CGSize IntrinsicContentSize => new CGSize (-1, -1);

		public UITraitCollection TraitCollection { get; } = new UITraitCollection ();

		public UIGestureRecognizer[] GestureRecognizers {
			get => gestureRecognizers.ToArray ();
			set {
				gestureRecognizers.Clear ();
				foreach (var g in value ?? new UIGestureRecognizer[0])
					AddGestureRecognizer (g);
			}
		}

		public void AddGestureRecognizer (UIGestureRecognizer gestureRecognizer)
		{
			gestureRecognizers.Add (gestureRecognizer);
			gestureRecognizer.View = this;
		}

		public void AddInteraction (IUIInteraction interaction) { }

		public void AddSubviews (params UIView[] views)
		{
			foreach (var v in views)
				AddSubview (v);
		}

		public void Add (UIView view) => AddSubview (view);

		public void SendSubviewToBack (UIView view)
		{
			if (subviews.Remove (view))
				subviews.Insert (0, view);
		}

		public virtual void Draw (CGRect rect) { }

		public void SetNeedsDisplay () { }

		public void SetNeedsDisplayInRect (CGRect rect) { }

		/// <summary>Places the subviews by the constraints the view holds.</summary>
		public virtual void LayoutSubviews () => ApplyConstraints ();

		/// <summary>Lays out the view, then its subviews, at once.</summary>
		public void LayoutIfNeeded ()
		{
			LayoutSubviews ();
			foreach (var v in subviews.ToArray ())
				v.LayoutIfNeeded ();
		}

		public virtual void TraitCollectionDidChange (UITraitCollection previousTraitCollection) { }

		public void SetContentHuggingPriority (float priority, UILayoutConstraintAxis axis) { }

		public bool EndEditing (bool force)
		{
			foreach (var v in subviews.ToArray ())
				v.EndEditing (force);
			return IsFirstResponder && ResignFirstResponder ();
		}

		/// <summary>The point, given in this view, in the other view (in the window when that is null).</summary>
		public CGPoint ConvertPointToView (CGPoint point, UIView toView)
		{
			for (var v = this; v != null && !(v is UIWindow); v = v.Superview)
				point = new CGPoint (point.X + v.Frame.X, point.Y + v.Frame.Y);
			return toView == null ? point : toView.ConvertPointFromView (point, null);
		}

		public CGPoint ConvertPointFromView (CGPoint point, UIView fromView)
		{
			if (fromView != null)
				point = fromView.ConvertPointToView (point, null);
			for (var v = this; v != null && !(v is UIWindow); v = v.Superview)
				point = new CGPoint (point.X - v.Frame.X, point.Y - v.Frame.Y);
			return point;
		}

		public static void Animate (double duration, Action animation) => animation ();

		public static void Animate (double duration, Action animation, Action completion)
		{
			animation ();
			completion?.Invoke ();
		}
	}

	public class UIViewPropertyAnimator : NSObject
	{
		public static UIViewPropertyAnimator CreateRunningPropertyAnimator (double duration, double delay, UIViewAnimationOptions options, Action animations, Action<UIViewAnimatingPosition> completion)
		{
			animations ();
			completion?.Invoke (UIViewAnimatingPosition.End);
			return new UIViewPropertyAnimator ();
		}
	}

	public enum UIViewAnimatingPosition { End }

	public class UIPresentationController : NSObject
	{
		readonly UIViewController presented;

		internal UIPresentationController (UIViewController presented) { this.presented = presented; }

		/// <summary>The presented view fills its preferred size, or the screen when it has none.</summary>
		public CGRect FrameOfPresentedViewInContainerView =>
			presented.PreferredContentSize.Width > 0 ? new CGRect (CGPoint.Empty, presented.PreferredContentSize) : UIScreen.MainScreen.Bounds;
	}

	public partial class UIViewController
	{
		UIPresentationController presentationController;

		public virtual bool PrefersHomeIndicatorAutoHidden => false;

		public override UIResponder NextResponder => (UIResponder) (IsViewLoaded ? View.Superview : null) ?? (UIResponder) ParentViewController ?? PresentingViewController;

		public UITraitCollection TraitCollection => View.TraitCollection;

		public CGSize PreferredContentSize { get; set; }

		public UIPresentationController PresentationController => presentationController ??= new UIPresentationController (this);

		public virtual void ViewDidLayoutSubviews () { }

		public virtual void DidReceiveMemoryWarning () { }

		public void AddChildViewController (UIViewController childController) => childController.ParentViewController = this;

		public virtual void DidMoveToParentViewController (UIViewController parent) { }
	}

	public class UIKeyboardEventArgs : EventArgs
	{
		public CGRect FrameEnd { get; set; }

		public double AnimationDuration { get; set; }
	}

	public static class UIKeyboard
	{
		/// <summary>No keyboard shows here; the observers are kept until their token is disposed.</summary>
		public static class Notifications
		{
			public static NSObject ObserveWillShow (EventHandler<UIKeyboardEventArgs> handler) => new Observer ();

			public static NSObject ObserveWillHide (EventHandler<UIKeyboardEventArgs> handler) => new Observer ();

			class Observer : NSObject
			{
			}
		}
	}

	public enum UIControlEvent { TouchDown = 1, TouchUpInside = 64, ValueChanged = 4096, EditingDidBegin = 65536, EditingChanged = 131072, EditingDidEnd = 262144 }

	public class UIControl : UIView
	{
		public UIControl () { }

		public bool Enabled { get; set; } = true;

		public bool Selected { get; set; }

		public event EventHandler ValueChanged;
		public event EventHandler TouchUpInside;
		public event EventHandler TouchDown;
		public event EventHandler EditingDidBegin;
		public event EventHandler EditingChanged;
		public event EventHandler EditingDidEnd;

		/// <summary>What a user's action on the control does: the handlers of that event hear of it.</summary>
		public void SendActionForControlEvents (UIControlEvent events)
		{
			var h = events switch {
				UIControlEvent.ValueChanged => ValueChanged,
				UIControlEvent.TouchUpInside => TouchUpInside,
				UIControlEvent.TouchDown => TouchDown,
				UIControlEvent.EditingDidBegin => EditingDidBegin,
				UIControlEvent.EditingChanged => EditingChanged,
				_ => EditingDidEnd,
			};
			h?.Invoke (this, EventArgs.Empty);
		}
	}

	public class UISegmentedControl : UIControl
	{
		public UISegmentedControl (params string[] titles) { }

		public nint SelectedSegment { get; set; } = -1;

		public nint SelectedSegmentIndex { get => SelectedSegment; set => SelectedSegment = value; }	}

	public class UIDropInteractionDelegate : NSObject
	{
	}

	public class UIDropInteraction : NSObject, IUIInteraction
	{
		public UIDropInteraction (UIDropInteractionDelegate dropDelegate) { }
	}

	public enum UIPopoverArrowDirection { Any = 15 }

	public partial class UIPopoverPresentationController
	{
		public UIPopoverArrowDirection PermittedArrowDirections { get; set; } = UIPopoverArrowDirection.Any;
	}

	public partial class UINavigationController
	{
		public bool NavigationBarHidden { get; set; }
	}

	public partial class UIImage
	{
		public static UIImage GetSystemImage (string name) => new UIImage { FileName = name };

		/// <summary>The image's bytes as a JPEG file would hold them: here the bytes of its file, when it has one.</summary>
		public NSData AsJPEG () => NSData.FromArray (FileName != null && System.IO.File.Exists (FileName) ? System.IO.File.ReadAllBytes (FileName) : new byte[0]);
	}

	/// <summary>
	/// No view draws here, so there is a current context only while an image context is open; an image
	/// context gives an image of the size asked for, with nothing drawn into it.
	/// </summary>
	public static class UIGraphics
	{
		[ThreadStatic] static Stack<(CGContext Context, CGSize Size)> contexts;

		public static void BeginImageContextWithOptions (CGSize size, bool opaque, nfloat scale)
		{
			(contexts ??= new Stack<(CGContext, CGSize)> ()).Push ((new CGContext (), size));
		}

		public static CGContext GetCurrentContext () => contexts != null && contexts.Count > 0 ? contexts.Peek ().Context : null;

		public static UIImage GetImageFromCurrentImageContext () =>
			contexts != null && contexts.Count > 0 ? new UIImage { Size = contexts.Peek ().Size } : null;

		public static void EndImageContext () => contexts?.Pop ();

		/// <summary>Makes the context the current one until it is popped.</summary>
		public static void PushContext (CGContext context) => (contexts ??= new Stack<(CGContext, CGSize)> ()).Push ((context, CGSize.Empty));

		public static void PopContext () => contexts?.Pop ();
	}
}

namespace UIKit
{
	public enum UIImpactFeedbackStyle { Heavy }

	/// <summary>No device buzzes here.</summary>
	public class UIImpactFeedbackGenerator : NSObject
	{
		public UIImpactFeedbackGenerator (UIImpactFeedbackStyle style) { }

		public void Prepare () { }

		public void ImpactOccurred () { }
	}

	public class UISelectionFeedbackGenerator : NSObject
	{
		public void Prepare () { }

		public void SelectionChanged () { }
	}

	public partial class UISwitch
	{
		/// <summary>What every switch looks like unless it says otherwise.</summary>
		public static UISwitch Appearance { get; } = new UISwitch ();
	}
}

namespace UIKit
{
	public partial class UIBarButtonItem
	{
		/// <summary>A view the item shows instead of its title or image.</summary>
		public UIView CustomView { get; set; }
	}

	/// <summary>No storyboard ships here: a storyboard is known by its name only.</summary>
	public class UIStoryboard : NSObject
	{
		public static UIStoryboard FromName (string name, NSBundle storyboardBundleOrNil) => new UIStoryboard ();
	}
}
