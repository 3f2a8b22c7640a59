using UIKit;

namespace Circuit2
{
    public static partial class Resources
    {
        /// <summary>
        /// The named image of the app's bundle, or null when it ships none.
        /// </summary>
        public static UIImage GetResourceImage(string name) => UIImage.FromBundle(name);
    }

    /// <summary>
    /// The names of the images the app ships.
    /// </summary>
    public static class Assets
    {
        public static class Icons
        {
            public const string OnOff = "OnOff";
        }
    }
}
