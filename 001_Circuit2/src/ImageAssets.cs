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

        /// <summary>
        /// The surfaces of the sounders' bodies: plastic, its bumps for a round face, and a black
        /// matte face.
        /// </summary>
        public static readonly UIImage plastic = UIImage.FromBundle("plastic");
        public static readonly UIImage circleNormals = UIImage.FromBundle("circleNormals");
        public static readonly UIImage blackMatte = UIImage.FromBundle("blackMatte");
    }
}
