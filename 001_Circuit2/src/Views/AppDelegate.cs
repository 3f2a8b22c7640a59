using System;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Foundation;
using UIKit;
using CoreGraphics;
using CoreMedia;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Circuit2;

namespace Circuit2.Views
{
    [Register ("AppDelegate")]
    public class AppDelegate : UIApplicationDelegate
    {
        public static CultureInfo CurrentCulture;

        UIDocumentBrowserViewController docBrowser;

        UIWindow window;

        public override UIWindow Window
        {
            set
            {
                window = value;
            }
        }

        public static readonly UIColor TintColor = new UIColor (alpha: 1.000f, red: 21 / 255f, green: 126 / 255f, blue: 239 / 255f);

        UIBarButtonItem helpItem;
        public readonly Wellato.App.ReviewNagging ReviewNagging = new Wellato.App.ReviewNagging ();

        public override bool FinishedLaunching (UIApplication application, NSDictionary launchOptions)
        {
            UpdateCurrentCulture ();
            ApplyTheme ();
            EnableAudio ();

            // The document browser is the root: it picks or creates documents through its delegate.
            docBrowser = new UIDocumentBrowserViewController (new[] { DocumentsBrowserDelegate.DocumentType }) {
                Delegate = new DocumentsBrowserDelegate (),
                AllowsDocumentCreation = true,
                AllowsPickingMultipleItems = false,
            };
            helpItem = new UIBarButtonItem ("Help", UIBarButtonItemStyle.Plain, (s, e) => ShowHelpMenu ());
            docBrowser.AdditionalLeadingNavigationBarButtonItems = new[] { helpItem };

            Window = new UIWindow (UIScreen.MainScreen.Bounds) { RootViewController = docBrowser };
            window.MakeKeyAndVisible ();

            OpenLastDocument ();
            return true;
        }

        public override void OnResignActivation (UIApplication application)
        {
            // Invoked when the application is about to move from active to inactive state.
            // This can occur for certain types of temporary interruptions (such as an incoming phone call or SMS message) 
            // or when the user quits the application and it begins the transition to the background state.
            // Games should use this method to pause the game.
        }

        public override void DidEnterBackground (UIApplication application)
        {
            // Use this method to release shared resources, save user data, invalidate timers and store the application state.
            // If your application supports background exection this method is called instead of WillTerminate when the user quits.
        }

        public override void WillEnterForeground (UIApplication application)
        {
            // Called as part of the transiton from background to active state.
            // Here you can undo many of the changes made on entering the background.
        }

        public override void OnActivated (UIApplication application)
        {
            // Restart any tasks that were paused (or not yet started) while the application was inactive. 
            // If the application was previously in the background, optionally refresh the user interface.
        }

        public override void WillTerminate (UIApplication application)
        {
            // Called when the application is about to terminate. Save data, if needed. See also DidEnterBackground.
        }

        void OpenLastDocument ()
        {
            // The editor remembers the open document as bookmark data under its key.
            var bookmark = NSUserDefaults.StandardUserDefaults.ValueForKey (new NSString (EditorViewController.OpenedUrlBookmarkDataKey)) as NSData;
            var lastDocPath = bookmark == null ? null : NSUrl.FromBookmarkData (bookmark, NSUrlBookmarkResolutionOptions.WithoutUI, null, out _, out _)?.Path;
            if (lastDocPath != null) {
                DocumentsBrowserDelegate.PresentDocument (docBrowser, NSUrl.FromFilename (lastDocPath));
            }
        }

        static void UpdateCurrentCulture ()
        {
            // Falls back from the stored language setting to the system's first preferred
            // language, then to en-US, so the culture is never built from null.
            var lang =
                NSUserDefaults.StandardUserDefaults.StringForKey ("AppleLanguages") ??
                    NSLocale.PreferredLanguages.FirstOrDefault () ?? "en-US";
            CurrentCulture = new CultureInfo (lang);
        }

        static void ApplyTheme ()
        {
            // These throwaway instances are created only so the tint assignments and highlighter
            // construction run; nothing keeps a reference to them.
            new UISwitch ().OnTintColor = AppDelegate.TintColor;
            new Editor ().TintColor = AppDelegate.TintColor;

            new CLanguage.Editor.SyntaxHightlighter (dark: false);
        }

        static void EnableAudio ()
        {
            AudioTools.CurrentPlayer.Prepare ();
            AudioTools.CurrentPlayer.Play ();
        }

        void ShowHelpMenu ()
        {
            Analytics.TrackEvent ("Show Main Menu");

            // On iPad an action sheet must have a popover anchor or presenting it throws, so the
            // help bar button is used as the anchor when a popover controller exists.
            var menu = UIAlertController.Create ("Circuit", null, UIAlertControllerStyle.ActionSheet);
            var popper = menu.PopoverPresentationController;
            if (popper != null) {
                popper.BarButtonItem = helpItem;
                // A 1x1 rect at the origin pins the arrow to the corner of the bar button item.
                popper.SourceRect = new CoreGraphics.CGRect (0, 0, 1, 1);
            }
            menu.AddAction (UIAlertAction.Create ("Rate this App", UIAlertActionStyle.Default, a => {
                UIApplication.SharedApplication.OpenUrl (new NSUrl ("https://itunes.apple.com/app/idYOUR_APP_ID"));
            }));
            menu.AddAction (UIAlertAction.Create ("Tweet About this App", UIAlertActionStyle.Default, a => {
                // The tweet query is built as key=value pairs joined with "&"; both values are
                // percent-escaped so the link URL's own ":" and "/" survive inside the query.
                UIApplication.SharedApplication.OpenUrl (new NSUrl ("https://twitter.com/intent/tweet?" + new[] {
                    $"url={Uri.EscapeDataString("https://itunes.apple.com/app/idYOUR_APP_ID")}",
                    $"text={Uri.EscapeUriString("Check out this circuit simulator!")}"
                }.Aggregate ((x, y) => x + "&" + y)));
            }));
            menu.AddAction (UIAlertAction.Create ("Read User Guide", UIAlertActionStyle.Default, a => {
                var readerVC = new ReaderViewController (new Uri ("https://guide.example/"));
                // Walks up to the topmost presented controller, because UIKit refuses to present
                // from a controller that is already presenting another one.
                var vc = window.RootViewController;
                while (vc.PresentedViewController != null) {
                    vc = vc.PresentedViewController;
                }
                readerVC.PresentFrom (vc);
            }));
            menu.AddAction (UIAlertAction.Create ("Cancel", UIAlertActionStyle.Cancel, null));
            // Presented from the document browser, so the browser must already be set up before
            // this menu is shown.
            docBrowser.PresentViewController (menu, true, null);
        }

        /// <summary>
        /// async void: callers cannot await this or catch its exceptions. The culture is refreshed
        /// even when there is no open document, and the early return only skips the delay.
        /// </summary>
        internal static async void ReloadAppSettings ()
        {
            UpdateCurrentCulture ();

            if (Document.Description == null)
                return;

            await Task.Delay (200);
        }
    }

    [Register ("DocumentsBrowserDelegate")]
    public class DocumentsBrowserDelegate : UIDocumentBrowserViewControllerDelegate
    {
        public const string DocumentType = "com.lorradexsystems.icircuit3d.bson";

        public override void DidPickDocumentsAtUrls (UIDocumentBrowserViewController controller, NSUrl[] documentUrls)
        {
            var url = documentUrls.FirstOrDefault ();
            if (url != null)
                PresentDocument (controller, url);
        }

        public override void DidRequestDocumentCreation (UIDocumentBrowserViewController controller, Action<NSUrl, UIDocumentBrowserImportMode> importHandler)
        {
            // The template chooser makes the new document from the template the user picks; the
            // browser then moves it in among the user's documents.
            UI.ChooseTemplateViewController.ImportHandler = (url, mode) =>
                controller.DismissViewController (true, () => importHandler (url, mode));
            controller.PresentViewController (new UINavigationController (new UI.ChooseTemplateViewController ()), true, null);
        }

        public override void DidImportDocument (UIDocumentBrowserViewController controller, NSUrl sourceUrl, NSUrl destinationUrl)
        {
            PresentDocument (controller, destinationUrl);
        }

        /// <summary>
        /// Opens the document and shows its circuit in an editor, in a navigation controller
        /// presented from the browser, in place of one shown before.
        /// </summary>
        internal static void PresentDocument (UIDocumentBrowserViewController browser, NSUrl url)
        {
            Document.OpenPath (url.Path);
            if (Document.CircuitDocument == null)
                return;
            if (browser.PresentedViewController != null)
                browser.DismissViewController (false, null);
            var editor = new EditorViewController (Task.FromResult (url), isAR: false);
            browser.PresentViewController (new UINavigationController (editor), true, null);
        }
    }
}
