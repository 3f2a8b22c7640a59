using System;
using System.IO;
using UIKit;

namespace Circuit2
{
    /// <summary>
    /// The app's resource files.
    /// </summary>
    public static class RC
    {
        /// <summary>
        /// The picture in the Graphics folder beside the app, by file name; null when it is not there.
        /// </summary>
        public static UIImage GraphicsFile(string name) => UIImage.FromFile(Path.Combine(AppContext.BaseDirectory, "Graphics", name));
    }
}
