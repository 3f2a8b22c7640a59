namespace Circuit.Elements {
    /// <summary>
    /// The base of chips that are shown but not simulated, as a board's parts are: they stamp
    /// nothing and take no steps.
    /// </summary>
    public abstract class NonSimulatedElm : IC4000Elm {
        protected NonSimulatedElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st) {
        }

        public override void stamp() {
        }

        public override void doStep() {
        }
    }
}
