namespace Circuit2.UI
{
    /// <summary>
    /// The editor of a macro, shown over the 3D inspector.
    /// </summary>
    public static class MacroEditor
    {
        /// <summary>
        /// Set while it shows.
        /// </summary>
        public static bool IsPresenting { get; set; }
    }
}
