namespace Circuit2.Elements
{
    /// <summary>
    /// The editor's modes: a schematic over the physical parts, the physical parts joined by 3D
    /// wires, or a schematic only.
    /// </summary>
    public partial class EditMode
    {
        public static readonly EditMode Schematic = new EditMode(SimulationMode.Spice, false, false);
        public static readonly EditMode Physical = new EditMode(SimulationMode.Assembled, false, true);
        public static readonly EditMode SchematicOnly = new EditMode(SimulationMode.ElectricalOnly, false, false);

        /// <summary>
        /// A schematic that can become physical: its parts also stand in the 3D world.
        /// </summary>
        public bool IsMultiLevel => ShouldSimulateCircuit && !IsAssembled;

        public bool IsSchematicOnly => Simulation == SimulationMode.ElectricalOnly;

        /// <summary>
        /// The parts stay one circuit: no assembly into bodies.
        /// </summary>
        public bool IsSingleCircuitOnly => !AssemblyUIEnabled;
    }
}
