namespace Circuit
{
    /// <summary>
    /// The panel of controls shown beside the circuits; one is shown at a time.
    /// </summary>
    public class ControlPanel
    {
        /// <summary>
        /// The panel shown, or null before one is.
        /// </summary>
        public static ControlPanel Shown { get; private set; }

        public void Show()
        {
            Shown = this;
        }
    }
}
