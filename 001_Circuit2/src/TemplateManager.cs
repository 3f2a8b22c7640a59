/*
 * Lists .icircuit3d templates from a folder inside the app bundle and from a Templates folder in
 * the user's documents, each list sorted by path ignoring case. The single shared instance reads
 * both lists once, when it is created. After that only the user list is read again, by
 * RefreshUserItems, which raises ItemsChanged after each read. Removing a user template deletes
 * its file and the JPEG thumbnail of the same name, then refreshes the list.
 */
using Foundation;
using System;
using System.IO;
using System.Linq;
using UIKit;

namespace Circuit2
{
    public class TemplateManager
    {
        TemplateItem[] userItems;
        TemplateItem[] builtinItems;
        /// <summary>
        /// Created with the class, so the built-in list is read a single time.
        /// </summary>
        static readonly TemplateManager shared = new TemplateManager ();

        public TemplateItem[] UserItems {
            get { return userItems; }
            private set { userItems = value; }
        }

        public TemplateItem[] BuiltinItems {
            get { return builtinItems; }
            private set { builtinItems = value; }
        }

        public static TemplateManager Shared {
            get { return shared; }
        }

        public event EventHandler ItemsChanged;

        /// <summary>
        /// Built-in templates ship in the app's Templates folder; the user's are kept in the
        /// Templates folder of the user's documents.
        /// </summary>
        public static string BuiltinDirectory => Path.Combine (NSBundle.MainBundle.BundlePath, "Templates");

        public static string UserDirectory => Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments), "Templates");

        public const string Extension = ".icircuit3d";

        TemplateManager ()
        {
            builtinItems = ReadItems (BuiltinDirectory);
            RefreshUserItems ();
        }

        static TemplateItem[] ReadItems (string dir)
        {
            // A missing folder gives an empty list instead of an exception from GetFiles.
            if (!Directory.Exists (dir))
                return new TemplateItem[0];
            // All files sit in one folder, so this orders by file name; e.g. 'amp.icircuit3d'
            // comes before 'Bridge.icircuit3d'.
            return Directory.GetFiles (dir, "*" + Extension)
                .OrderBy (x => x, StringComparer.OrdinalIgnoreCase)
                .Select (x => new TemplateItem (NSUrl.FromFilename (x)))
                .ToArray ();
        }

        public void RefreshUserItems ()
        {
            UserItems = ReadItems (UserDirectory);
            // Handlers run on the calling thread, after UserItems already holds the new list.
            ItemsChanged?.Invoke (this, EventArgs.Empty);
        }

        public void RemoveUserItem (TemplateItem item)
        {
            RemoveUserItemAtPath (item.FilePath);
        }

        public void RemoveUserItemNamed (string fileName)
        {
            // fileName includes the extension, e.g. 'Amp.icircuit3d'.
            RemoveUserItemAtPath (Path.Combine (UserDirectory, fileName));
        }

        public void RemoveUserItemAtPath (string path)
        {
            // The thumbnail beside the template goes with it.
            File.Delete (path);
            // File.Delete does nothing for a missing file, so a template without a thumbnail is
            // still removed.
            File.Delete (Path.ChangeExtension (path, ".jpg"));
            RefreshUserItems ();
        }
    }

    /// <summary>
    /// One template, whose values are all derived from its file URL once, in the constructor.
    /// </summary>
    public class TemplateItem
    {
        readonly NSUrl url;
        readonly string thumbUrl;
        readonly string title;

        public string Title => title;

        public NSUrl Url => url;

        public string ThumbnailUrl => thumbUrl;

        public string FileName => Path.GetFileName (url.Path);

        public string FilePath => url.Path;

        /// <summary>
        /// The title is the file name without its extension; the thumbnail is the JPEG of the same
        /// name beside it.
        /// </summary>
        public TemplateItem(NSUrl x)
        {
            url = x;
            // E.g. '.../Templates/Amp.icircuit3d' gives the title 'Amp' and the thumbnail
            // '.../Templates/Amp.jpg'.
            title = Path.GetFileNameWithoutExtension (x.Path);
            thumbUrl = Path.ChangeExtension (x.Path, ".jpg");
        }
    }
}
