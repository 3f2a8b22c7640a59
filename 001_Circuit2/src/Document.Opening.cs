using Foundation;

namespace Circuit2
{
    public static partial class Document
    {
        /// <summary>
        /// The open document, with its circuit; null while none is open.
        /// </summary>
        public static CircuitDocument CircuitDocument { get; private set; }

        static partial void OpenDocument (string path)
        {
            var doc = new CircuitDocument (NSUrl.FromFilename (path));
            doc.Open (ok => {
                CircuitDocument = ok ? doc : null;
            });
        }
    }
}
