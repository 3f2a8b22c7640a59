using UIKit;

namespace Circuit2
{
    /// <summary>
    /// The editor's view; the app delegate gives it the app's tint.
    /// </summary>
    public partial class Editor : UIView
    {
    }
}
