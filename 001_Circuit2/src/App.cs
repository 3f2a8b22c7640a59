using System;

namespace Circuit2
{
    /// <summary>
    /// The app as a whole: where errors nobody else handles are reported, and the sounds of its
    /// edits.
    /// </summary>
    public partial class App
    {
        public static App Instance { get; } = new App();

        /// <summary>
        /// The sounds of a paste (or a cut, copy or duplicate) and of a delete, through the app's
        /// audio output. No sound ships with this build, so the output plays silence.
        /// </summary>
        public void PlayPasteSound()
        {
            AudioTools.CurrentPlayer.Play();
        }

        public void PlayMagnetSound()
        {
            AudioTools.CurrentPlayer.Play();
        }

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
