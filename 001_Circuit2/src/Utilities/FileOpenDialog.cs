using System.Collections.Generic;
using System.Linq;
using UIKit;

namespace Circuit2.Utilities
{
    /// <summary>
    /// Asks the user for a file of the kinds its filters name.
    /// </summary>
    public class FileOpenDialog
    {
        public readonly List<Wellato.UI.FilePickerFilter> Filters = new List<Wellato.UI.FilePickerFilter> ();

        /// <summary>
        /// Shows the document picker over the controller.
        /// </summary>
        public void ShowDialog (UIViewController owner)
        {
            var types = Filters.SelectMany (f => f.Extensions).Select (x => x.TrimStart ('.')).Distinct ().ToArray ();
            owner.PresentViewController (new UIDocumentPickerViewController (types, UIDocumentPickerMode.Import), true, null);
        }
    }
}
