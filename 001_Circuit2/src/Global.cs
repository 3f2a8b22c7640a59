namespace Circuit2
{
    /// <summary>
    /// Lengths in world units: a world unit is a millimetre.
    /// </summary>
    public static class Global
    {
        public const double mm = 1;

        /// <summary>
        /// A thousandth of an inch.
        /// </summary>
        public const double mils = 0.0254 * mm;

        /// <summary>
        /// The size a new solid starts at, in millimetres.
        /// </summary>
        public const double DefaultSizeMM = 10;
    }
}
