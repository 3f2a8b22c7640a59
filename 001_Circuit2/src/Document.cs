using System.IO;

namespace Circuit2
{
    /// <summary>
    /// The document the app has open, reached from anywhere in the app.
    /// </summary>
    public static partial class Document
    {
        /// <summary>
        /// The open document's name, or null while no document is open.
        /// </summary>
        public static string Description { get; private set; }

        public static string Path { get; private set; }

        public static void OpenPath (string path)
        {
            Path = path;
            Description = System.IO.Path.GetFileNameWithoutExtension (path);
            OpenDocument (path);
        }

        /// <summary>
        /// Opens the document at the path into its circuit.
        /// </summary>
        static partial void OpenDocument (string path);
    }
}
