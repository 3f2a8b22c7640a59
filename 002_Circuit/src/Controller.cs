namespace Circuit
{
    /// <summary>
    /// Settings of the solver shared by every simulation.
    /// </summary>
    public static class Controller
    {
        public static class Parameters
        {
            /// <summary>
            /// Voltage-source rows are written with Kirchhoff's current law signs, and
            /// UpdateVoltageSource overwrites the row's right side instead of adding to it.
            /// </summary>
            public const bool kcl_way = true;
        }
    }
}
