namespace Circuit2
{
    public static class Constants
    {
        /// <summary>
        /// A 5 V level brought to 3.3 V.
        /// </summary>
        public const double vcc5to3v3 = 3.3 / 5;
    }
}
