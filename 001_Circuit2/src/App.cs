using System;

namespace Circuit2
{
    /// <summary>
    /// The app as a whole: where errors nobody else handles are reported.
    /// </summary>
    public static partial class App
    {
        /// <summary>
        /// Raised with each error reported.
        /// </summary>
        public static event Action<Exception> ErrorReported;

        public static void Error(Exception error)
        {
            System.Diagnostics.Debug.WriteLine(error);
            ErrorReported?.Invoke(error);
        }
    }
}
