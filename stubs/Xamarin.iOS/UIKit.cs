// Stand-in for Apple's UIKit as Xamarin.iOS names it (iOS is not on these machines). Only the members the
// program calls. Nothing is drawn; what the app reads back works for real: the view hierarchy, the
// view-controller lifecycle, presenting and dismissing with their handlers, and UIApplication.Main playing iOS.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public class UIApplication : UIResponder
	{
		public static UIApplication SharedApplication { get; private set; } = new UIApplication ();

		public UIApplicationDelegate Delegate { get; set; }

		public UIWindow KeyWindow { get; internal set; }

		/// <summary>iOS would hand the URL to another app; here none takes it.</summary>
		public bool OpenUrl (NSUrl url) => true;

		/// <summary>
		/// Plays iOS: creates the delegate registered under <paramref name="delegateClassName"/>, calls
		/// FinishedLaunching and OnActivated, hands a document path given in <paramref name="args"/> to the
		/// document browser's delegate as a user's pick, then runs the main loop until it is stopped.
		/// </summary>
		public static void Main (string[] args, string principalClassName, string delegateClassName)
		{
			var type = FindRegisteredType (delegateClassName)
				?? throw new InvalidOperationException ($"No class is registered as \"{delegateClassName}\"");
			var app = new UIApplication ();
			SharedApplication = app;
			app.Delegate = (UIApplicationDelegate) Activator.CreateInstance (type);
			NSRunLoop.Main.Post (() => {
				if (!app.Delegate.FinishedLaunching (app, new NSDictionary ()))
					return;
				app.Delegate.OnActivated (app);
				var path = args?.FirstOrDefault (a => !a.StartsWith ("-", StringComparison.Ordinal));
				if (path != null && app.KeyWindow?.RootViewController is UIDocumentBrowserViewController browser)
					browser.Delegate?.DidPickDocumentsAtUrls (browser, new[] { NSUrl.FromFilename (path) });
			});
			NSRunLoop.Main.Run ();
			app.Delegate.WillTerminate (app);
		}

		static Type FindRegisteredType (string name) =>
			AppDomain.CurrentDomain.GetAssemblies ()
				.Where (a => !a.IsDynamic)
				.SelectMany (a => { try { return a.GetTypes (); } catch (ReflectionTypeLoadException e) { return e.Types.Where (t => t != null); } })
				.FirstOrDefault (t => t.GetCustomAttribute<RegisterAttribute> ()?.Name == name);
	}

	public class UIApplicationDelegate : UIResponder
	{
		public virtual UIWindow Window { get; set; }

		public virtual bool FinishedLaunching (UIApplication application, NSDictionary launchOptions) => true;

		public virtual void OnActivated (UIApplication application) { }

		public virtual void OnResignActivation (UIApplication application) { }

		public virtual void DidEnterBackground (UIApplication application) { }

		public virtual void WillEnterForeground (UIApplication application) { }

		public virtual void WillTerminate (UIApplication application) { }
	}

	public partial class UIResponder : NSObject
	{
		public virtual NSUndoManager UndoManager { get; } = new NSUndoManager ();
	}

	[Flags]
	public enum UIKeyModifierFlags { }

	public partial class UIFont : NSObject
	{
		UIFont (string name, nfloat size) { Name = name; PointSize = size; }

		public string Name { get; }

		public nfloat PointSize { get; }

		public static UIFont FromName (string name, nfloat size) => new UIFont (name, size);

		public static UIFont SystemFontOfSize (nfloat size) => new UIFont (".SFUI", size);

		/// <summary>The standard sizes of text and of button titles, in points.</summary>
		public static nfloat SystemFontSize => 14;
		public static nfloat ButtonFontSize => 18;
	}

	/// <summary>The general pasteboard keeps its items in memory, for this process.</summary>
	public class UIPasteboard : NSObject
	{
		readonly Dictionary<string, NSData> items = new Dictionary<string, NSData> ();

		public static UIPasteboard General { get; } = new UIPasteboard ();

		public void SetData (NSData data, string pasteboardType)
		{
			lock (items) {
				items.Clear ();
				items[pasteboardType] = data;
			}
		}

		public NSData DataForPasteboardType (string pasteboardType)
		{
			lock (items)
				return items.TryGetValue (pasteboardType, out var d) ? d : null;
		}
	}

	public class UIScreen : NSObject
	{
		public static UIScreen MainScreen { get; } = new UIScreen ();

		public CGRect Bounds { get; } = new CGRect (0, 0, 1024, 768);

		public nfloat Scale { get; } = 2;
	}

	public partial class UIColor : NSObject
	{
		public UIColor (nfloat red, nfloat green, nfloat blue, nfloat alpha) { CGColor = new CGColor (red, green, blue, alpha); }

		public UIColor (nfloat white, nfloat alpha) : this (white, white, white, alpha) { }

		public CGColor CGColor { get; }

		public static UIColor FromRGB (nfloat red, nfloat green, nfloat blue) => new UIColor (red, green, blue, 1);

		public static UIColor FromRGBA (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new UIColor (red, green, blue, alpha);

		/// <summary>Components from 0 to 255.</summary>
		public static UIColor FromRGB (int red, int green, int blue) => new UIColor (red / 255.0, green / 255.0, blue / 255.0, 1);

		public static UIColor FromCGColor (CGColor color) => new UIColor (color.Components[0], color.Components[1], color.Components[2], color.Alpha);

		public UIColor ColorWithAlpha (nfloat alpha) => new UIColor (CGColor.Components[0], CGColor.Components[1], CGColor.Components[2], alpha);

		/// <summary>Each named colour is one object, as UIKit's are.</summary>
		public static UIColor White { get; } = new UIColor (1, 1);
		public static UIColor Black { get; } = new UIColor (0, 1);
		public static UIColor Clear { get; } = new UIColor (0, 0);
		public static UIColor Gray { get; } = new UIColor (0.5, 1);
		public static UIColor Red { get; } = new UIColor (1, 0, 0, 1);
		public static UIColor Green { get; } = new UIColor (0, 1, 0, 1);
		public static UIColor Blue { get; } = new UIColor (0, 0, 1, 1);
		public static UIColor Cyan { get; } = new UIColor (0, 1, 1, 1);
		public static UIColor Yellow { get; } = new UIColor (1, 1, 0, 1);
		public static UIColor Orange { get; } = FromRGB (1, 0.5, 0);
		public static UIColor Purple { get; } = FromRGB (0.5, 0, 0.5);

		/// <summary>Makes the colour the fill of the current context; nothing is drawn.</summary>
		public void SetFill () { }

		/// <summary>Makes the colour the stroke of the current context; nothing is drawn.</summary>
		public void SetStroke () { }

		public override bool Equals (object obj) => obj is UIColor c && c.CGColor.Components.SequenceEqual (CGColor.Components);

		public override int GetHashCode () => HashCode.Combine (CGColor.Components[0], CGColor.Components[1], CGColor.Components[2], CGColor.Components[3]);
	}

	public partial class UIImage : NSObject
	{
		/// <summary>An image of the app's bundle: a file of that name (or that name .png) in its Resources folder.</summary>
		public static UIImage FromBundle (string name) =>
			new[] { name, name + ".png" }.Select (n => System.IO.Path.Combine (AppContext.BaseDirectory, "Resources", n)).Where (System.IO.File.Exists).Select (FromFile).FirstOrDefault ();

		/// <summary>Nothing is drawn, so an image is no bitmap.</summary>
		public CGImage CGImage => null;

		/// <summary>An image read from a file: here the file's path, kept when the file exists.</summary>
		public static UIImage FromFile (string filename) => System.IO.File.Exists (filename) ? new UIImage { FileName = filename } : null;

		public string FileName { get; private set; }

		public CGSize Size { get; internal set; }

		/// <summary>An image read from a PNG's or a JPEG's bytes: its size, from the file's header; null for other data.</summary>
		public static UIImage LoadFromData (NSData data)
		{
			var b = data?.ToArray ();
			if (b == null || b.Length < 24)
				return null;
			int Int (int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
			if (b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
				return new UIImage { Size = new CGSize (Int (16), Int (20)) };
			// A JPEG's segments follow its FF D8, each a marker and a length; a start of frame (C0 to CF
			// but for C4, C8 and CC) holds the height, then the width.
			int Short (int at) => b[at] << 8 | b[at + 1];
			for (var i = 2; b[0] == 0xFF && b[1] == 0xD8 && i + 8 < b.Length; i += 2 + Short (i + 2))
				if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xCF && b[i + 1] != 0xC4 && b[i + 1] != 0xC8 && b[i + 1] != 0xCC)
					return new UIImage { Size = new CGSize (Short (i + 7), Short (i + 5)) };
			return null;
		}
	}

	/// <summary>A path is kept as its points; nothing is drawn.</summary>
	public class UIBezierPath : NSObject
	{
		public System.Collections.Generic.List<CGPoint> Points { get; } = new System.Collections.Generic.List<CGPoint> ();

		public void MoveTo (CGPoint point) => Points.Add (point);

		public void AddLineTo (CGPoint point) => Points.Add (point);

		public nfloat LineWidth { get; set; } = 1;

		public void ApplyTransform (CGAffineTransform transform)
		{
			for (var i = 0; i < Points.Count; i++)
				Points[i] = transform.TransformPoint (Points[i]);
		}

		/// <summary>Nothing is drawn.</summary>
		public void Stroke () { }

		/// <summary>An arc is kept as points along it, one every 10 degrees or less.</summary>
		public static UIBezierPath FromArc (CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise)
		{
			var path = new UIBezierPath ();
			var sweep = clockwise ? (endAngle - startAngle + 4 * Math.PI) % (2 * Math.PI) : -((startAngle - endAngle + 4 * Math.PI) % (2 * Math.PI));
			var n = (int) Math.Ceiling (Math.Abs (sweep) / (Math.PI / 18)) + 1;
			for (var i = 0; i < n; i++) {
				var a = startAngle + sweep * i / Math.Max (1, n - 1);
				path.Points.Add (new CGPoint (center.X + radius * Math.Cos (a), center.Y + radius * Math.Sin (a)));
			}
			return path;
		}

		/// <summary>An oval is kept as the corners of its rectangle.</summary>
		public static UIBezierPath FromOval (CGRect rect)
		{
			var path = new UIBezierPath ();
			path.MoveTo (rect.Location);
			path.AddLineTo (new CGPoint (rect.Right, rect.Bottom));
			return path;
		}
	}

	public partial class UIView : UIResponder
	{
		readonly List<UIView> subviews = new List<UIView> ();

		public UIView () { }

		public UIView (CGRect frame) { Frame = frame; }

		public CGRect Frame { get; set; }

		public CGRect Bounds {
			get => new CGRect (0, 0, Frame.Width, Frame.Height);
			set => Frame = new CGRect (Frame.X, Frame.Y, value.Width, value.Height);
		}

		public bool Hidden { get; set; }

		public UIColor BackgroundColor { get; set; }

		public virtual UIColor TintColor { get; set; }

		public UIView Superview { get; private set; }

		public UIView[] Subviews => subviews.ToArray ();

		public virtual void AddSubview (UIView view)
		{
			view.RemoveFromSuperview ();
			subviews.Add (view);
			view.Superview = this;
		}

		public void RemoveFromSuperview ()
		{
			Superview?.subviews.Remove (this);
			Superview = null;
		}
	}

	public class UIWindow : UIView
	{
		UIViewController root;

		public UIWindow (CGRect frame) : base (frame) { }

		public UIViewController RootViewController {
			get => root;
			set {
				root?.View.RemoveFromSuperview ();
				root = value;
				if (root != null) {
					AddSubview (root.View);
					root.AppearIfNeeded ();
				}
			}
		}

		public void MakeKeyAndVisible ()
		{
			UIApplication.SharedApplication.KeyWindow = this;
			Hidden = false;
		}
	}

	public partial class UIViewController : UIResponder
	{
		UIView view;
		bool appeared;

		public UIViewController () { }

		public UIView View {
			get {
				if (view == null) {
					LoadView ();
					if (view == null)
						View = new UIView (UIScreen.MainScreen.Bounds);
					ViewDidLoad ();
				}
				return view;
			}
			set {
				view = value;
				if (value != null)
					value.ViewController = this;
			}
		}

		public bool IsViewLoaded => view != null;

		public string Title { get; set; }

		public UIViewController PresentedViewController { get; private set; }

		public UIViewController PresentingViewController { get; private set; }

		public UIViewController ParentViewController { get; internal set; }

		public UIModalPresentationStyle ModalPresentationStyle { get; set; }

		public UINavigationItem NavigationItem { get; } = new UINavigationItem ();

		UIPopoverPresentationController popover;

		/// <summary>A controller presented as a popover has one; others have none.</summary>
		public virtual UIPopoverPresentationController PopoverPresentationController =>
			ModalPresentationStyle == UIModalPresentationStyle.Popover ? popover ??= new UIPopoverPresentationController () : null;

		public virtual void LoadView () { }

		public virtual void ViewDidLoad () { }

		public virtual void ViewWillAppear (bool animated) { }

		public virtual void ViewDidAppear (bool animated) { }

		public virtual void ViewWillDisappear (bool animated) { }

		public virtual void ViewDidDisappear (bool animated) { }

		internal void AppearIfNeeded ()
		{
			if (appeared)
				return;
			appeared = true;
			_ = View;
			ViewWillAppear (false);
			View.LayoutIfNeeded ();
			ViewDidLayoutSubviews ();
			ViewDidAppear (false);
		}

		internal void Disappear ()
		{
			if (!appeared)
				return;
			appeared = false;
			ViewWillDisappear (false);
			ViewDidDisappear (false);
		}

		public virtual void PresentViewController (UIViewController viewControllerToPresent, bool animated, Action completionHandler)
		{
			// UIKit refuses the second presentation, with a warning only.
			if (PresentedViewController != null) {
				System.Diagnostics.Debug.WriteLine ($"Warning: Attempt to present {viewControllerToPresent} on {this} which is already presenting {PresentedViewController}");
				return;
			}
			PresentedViewController = viewControllerToPresent;
			viewControllerToPresent.PresentingViewController = this;
			viewControllerToPresent.AppearIfNeeded ();
			completionHandler?.Invoke ();
		}

		public Task PresentViewControllerAsync (UIViewController viewControllerToPresent, bool animated)
		{
			PresentViewController (viewControllerToPresent, animated, null);
			return Task.CompletedTask;
		}

		public virtual void DismissViewController (bool animated, Action completionHandler)
		{
			var presented = PresentedViewController;
			if (presented != null) {
				if (presented.PresentedViewController != null)
					presented.DismissViewController (animated, null);
				presented.Disappear ();
				presented.PresentingViewController = null;
				PresentedViewController = null;
			}
			else if (PresentingViewController != null) {
				PresentingViewController.DismissViewController (animated, completionHandler);
				return;
			}
			else if (ParentViewController != null) {
				// A child of a presented controller dismisses what presented it.
				ParentViewController.DismissViewController (animated, completionHandler);
				return;
			}
			completionHandler?.Invoke ();
		}

		public Task DismissViewControllerAsync (bool animated)
		{
			DismissViewController (animated, null);
			return Task.CompletedTask;
		}
	}

	public class UINavigationItem : NSObject
	{
		public UIBarButtonItem[] LeftBarButtonItems { get; set; }

		public UIBarButtonItem[] RightBarButtonItems { get; set; }
	}

	public partial class UINavigationController : UIViewController
	{
		readonly List<UIViewController> stack = new List<UIViewController> ();

		public UINavigationController (UIViewController rootViewController)
		{
			stack.Add (rootViewController);
			rootViewController.ParentViewController = this;
		}

		public UIViewController TopViewController => stack.LastOrDefault ();

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			View.AddSubview (TopViewController.View);
		}

		public override void ViewWillAppear (bool animated) => TopViewController.AppearIfNeeded ();

		public override void ViewWillDisappear (bool animated) => TopViewController.Disappear ();
	}

	public enum UIBarButtonItemStyle { Plain }

	public enum UIBarButtonSystemItem { Done, Cancel, Undo = 21, Redo = 22 }

	public partial class UIBarButtonItem : NSObject
	{
		readonly EventHandler handler;

		public UIBarButtonItem (string title, UIBarButtonItemStyle style, EventHandler handler)
		{
			Title = title;
			this.handler = handler;
		}

		public UIBarButtonItem (UIImage image, UIBarButtonItemStyle style, EventHandler handler) { this.handler = handler; }

		public UIBarButtonItem (UIBarButtonSystemItem systemItem, EventHandler handler)
		{
			Title = systemItem.ToString ();
			this.handler = handler;
		}

		public string Title { get; set; }

		public bool Enabled { get; set; } = true;

		public string AccessibilityLabel { get; set; }

		/// <summary>What a tap on the item does.</summary>
		public void Tap ()
		{
			if (Enabled)
				handler?.Invoke (this, EventArgs.Empty);
		}
	}

	public enum UIModalPresentationStyle { FullScreen, Popover }

	public partial class UIPopoverPresentationController : NSObject
	{
		public UIBarButtonItem BarButtonItem { get; set; }

		public UIView SourceView { get; set; }

		public CGRect SourceRect { get; set; }
	}

	public enum UIAlertControllerStyle { ActionSheet, Alert }

	public enum UIAlertActionStyle { Default, Cancel }

	public class UIAlertAction : NSObject
	{
		Action<UIAlertAction> handler;

		public static UIAlertAction Create (string title, UIAlertActionStyle style, Action<UIAlertAction> handler) =>
			new UIAlertAction { Title = title, handler = handler };

		public string Title { get; private set; }

		internal void Invoke () => handler?.Invoke (this);
	}

	public class UIAlertController : UIViewController
	{
		readonly List<UIAlertAction> actions = new List<UIAlertAction> ();
		readonly UIPopoverPresentationController popover = new UIPopoverPresentationController ();

		public static UIAlertController Create (string title, string message, UIAlertControllerStyle preferredStyle) =>
			new UIAlertController { Title = title, Message = message, PreferredStyle = preferredStyle };

		public string Message { get; set; }

		public UIAlertControllerStyle PreferredStyle { get; private set; }

		public UIAlertAction[] Actions => actions.ToArray ();

		public override UIPopoverPresentationController PopoverPresentationController => PreferredStyle == UIAlertControllerStyle.ActionSheet ? popover : null;

		public void AddAction (UIAlertAction action) => actions.Add (action);

		/// <summary>What a tap on the action's button does: the alert goes away and the action's handler runs.</summary>
		public void Choose (UIAlertAction action)
		{
			DismissViewController (true, null);
			action.Invoke ();
		}
	}

	public partial class UISwitch : UIControl
	{
		public bool On { get; set; }

		public UIColor OnTintColor { get; set; }
	}

	public delegate void UIOperationHandler (bool success);

	public enum UIDocumentSaveOperation { ForCreating, ForOverwriting }

	public enum UIDocumentChangeKind { Done, Undone, Cleared }

	[Flags]
	public enum UIDocumentState { Normal = 0, Closed = 1 }

	/// <summary>
	/// A document backed by a file: opening reads the file and hands its bytes to LoadFromContents,
	/// saving writes what ContentsForType gives. Both finish before their handler is called.
	/// </summary>
	public class UIDocument : NSObject
	{
		int changeCount;

		public UIDocument (NSUrl url) { FileUrl = url; }

		public NSUrl FileUrl { get; private set; }

		public NSUndoManager UndoManager { get; set; } = new NSUndoManager ();

		public UIDocumentState DocumentState { get; private set; } = UIDocumentState.Closed;

		public bool HasUnsavedChanges => changeCount != 0;

		public virtual bool LoadFromContents (NSObject contents, string typeName, out NSError outError)
		{
			outError = null;
			return true;
		}

		public virtual NSObject ContentsForType (string typeName, out NSError outError)
		{
			outError = null;
			return NSData.FromArray (new byte[0]);
		}

		bool autosaving;

		/// <summary>An open document with changes saves itself soon after, as iOS autosaves.</summary>
		public void UpdateChangeCount (UIDocumentChangeKind change)
		{
			changeCount = change == UIDocumentChangeKind.Cleared ? 0 : change == UIDocumentChangeKind.Undone ? changeCount - 1 : changeCount + 1;
			if (changeCount == 0 || autosaving || DocumentState != UIDocumentState.Normal)
				return;
			autosaving = true;
			NSTimer.CreateScheduledTimer (1, _ => {
				autosaving = false;
				if (HasUnsavedChanges && DocumentState == UIDocumentState.Normal)
					Save (FileUrl, UIDocumentSaveOperation.ForOverwriting, null);
			});
		}

		public virtual void Open (UIOperationHandler completionHandler)
		{
			bool ok;
			try {
				var data = NSData.FromArray (System.IO.File.ReadAllBytes (FileUrl.Path));
				ok = LoadFromContents (data, null, out var error) && error == null;
			}
			catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) {
				ok = false;
			}
			DocumentState = ok ? UIDocumentState.Normal : UIDocumentState.Closed;
			if (ok)
				changeCount = 0;
			completionHandler?.Invoke (ok);
		}

		public virtual void Save (NSUrl url, UIDocumentSaveOperation saveOperation, UIOperationHandler completionHandler)
		{
			bool ok;
			try {
				var contents = ContentsForType (null, out var error) as NSData;
				ok = error == null && contents != null;
				if (ok) {
					System.IO.File.WriteAllBytes (url.Path, contents.ToArray ());
					FileUrl = url;
					changeCount = 0;
				}
			}
			catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) {
				ok = false;
			}
			completionHandler?.Invoke (ok);
		}
	}

	public enum UIDocumentBrowserImportMode { None, Move }

	public class UIDocumentBrowserViewController : UIViewController
	{
		public UIDocumentBrowserViewController (string[] contentTypes) { }

		public UIDocumentBrowserViewControllerDelegate Delegate { get; set; }

		public bool AllowsDocumentCreation { get; set; }

		public bool AllowsPickingMultipleItems { get; set; }

		public UIBarButtonItem[] AdditionalLeadingNavigationBarButtonItems { get; set; }

		/// <summary>Where imported documents are kept: the user's documents folder, made when missing, as iOS gives every app one.</summary>
		public string DocumentsDirectory { get; set; } = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);

		/// <summary>
		/// What a tap on the browser's create button does: the delegate is asked for a new document, and the file
		/// it hands back is moved into the documents folder and reported as imported.
		/// </summary>
		public void RequestDocumentCreation ()
		{
			Delegate?.DidRequestDocumentCreation (this, (url, mode) => {
				if (url == null || mode == UIDocumentBrowserImportMode.None)
					return;
				System.IO.Directory.CreateDirectory (DocumentsDirectory);
				var name = System.IO.Path.GetFileNameWithoutExtension (url.Path);
				var ext = System.IO.Path.GetExtension (url.Path);
				var dest = System.IO.Path.Combine (DocumentsDirectory, name + ext);
				for (var i = 2; System.IO.File.Exists (dest); i++)
					dest = System.IO.Path.Combine (DocumentsDirectory, $"{name} {i}{ext}");
				System.IO.File.Move (url.Path, dest);
				Delegate.DidImportDocument (this, url, NSUrl.FromFilename (dest));
			});
		}
	}

	public class UIDocumentBrowserViewControllerDelegate : NSObject
	{
		public virtual void DidPickDocumentsAtUrls (UIDocumentBrowserViewController controller, NSUrl[] documentUrls) { }

		public virtual void DidRequestDocumentCreation (UIDocumentBrowserViewController controller, Action<NSUrl, UIDocumentBrowserImportMode> importHandler) { }

		public virtual void DidImportDocument (UIDocumentBrowserViewController controller, NSUrl sourceUrl, NSUrl destinationUrl) { }
	}
}
