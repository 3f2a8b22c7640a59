namespace Circuit.Elements {
    /// <summary>
    /// The base of the TTL 7400-series chip hosts, as IC4000Elm hosts the CMOS ones: a host names
    /// its chips through ICTypes.
    /// </summary>
    public abstract class IC7400Elm : DigitalICElm {
        protected IC7400Elm(CirSim sim, int xa, int ya, int xb, int yb, int f) : base(sim, xa, ya, xb, yb, f) {
        }
    }
}
