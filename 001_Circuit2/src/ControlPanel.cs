using UIKit;

namespace Circuit2
{
    /// <summary>
    /// The look the app's panels of controls share.
    /// </summary>
    public static class ControlPanel
    {
        public static readonly UIFont LabelFont = UIFont.SystemFontOfSize (UIFont.SmallSystemFontSize + 2);
    }
}
