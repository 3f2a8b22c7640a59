using UIKit;

namespace Circuit2
{
    /// <summary>
    /// Images shipped in the app's bundle.
    /// </summary>
    public static class ImageAssets
    {
        /// <summary>
        /// The normal map that makes a label's surface catch the light.
        /// </summary>
        public static readonly UIImage labelNormals = UIImage.FromBundle("labelNormals");
    }
}
