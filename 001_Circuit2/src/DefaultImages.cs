using UIKit;

namespace Circuit2
{
    /// <summary>
    /// The pictures the app ships for the parts, by element type name.
    /// </summary>
    public static class DefaultImages
    {
        public static UIImage ImageFromName(string name) => UIImage.FromBundle(name);

        /// <summary>
        /// What stands for a part in the library: its "image", or, with none, its drawn "symbol".
        /// </summary>
        public static string FlavorFromImage(UIImage image) => image != null ? "image" : "symbol";
    }
}
