using Foundation;
using System;
using UIKit;

namespace Circuit2
{
    /// <summary>
    /// One process-wide manager for user and built-in document templates, reached through Shared.
    /// </summary>
    public class TemplateManager
    {
        TemplateItem[] userItems;
        TemplateItem[] builtinItems;
        /// <summary>
        /// The constructor is private, so Shared is the only instance.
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

        /// <summary>
        /// Raised when the user or built-in template lists change.
        /// </summary>
        public event EventHandler ItemsChanged;

        TemplateManager ()
        {
        }

        public void RefreshUserItems ()
        {
        }

        public void RemoveUserItem (TemplateItem item)
        {
        }

        public void RemoveUserItemNamed (string fileName)
        {
        }

        public void RemoveUserItemAtPath (string path)
        {
        }
    }

    /// <summary>
    /// One template file, with its URL, title and thumbnail location.
    /// </summary>
    public class TemplateItem
    {
        readonly NSUrl url;
        readonly string thumbUrl;
        readonly string title;

        public string Title { get; }

        public NSUrl Url { get; }

        public string ThumbnailUrl { get; }

        public string FileName { get; }

        public string FilePath { get; }

        public TemplateItem(NSUrl x)
        {}
    }
}
