namespace Circuit2
{
    /// <summary>
    /// What the circuits' simulations share.
    /// </summary>
    public static class CircuitSimulator
    {
        /// <summary>
        /// The simulated time every simulation's clock counts from, in seconds: a simulation's
        /// time starts at 0 when it is reset and goes on when the circuit is analysed again.
        /// </summary>
        public const double SimulationTimeBase = 0;
    }
}
