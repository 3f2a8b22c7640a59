namespace Circuit2.Elements
{
    /// <summary>
    /// Holds what the Editor should do with various input. A given editor can allow an element lock, assembly, both, or neither. 
    /// </summary>
    public partial class EditMode
    {
        public readonly SimulationMode Simulation;

        private readonly bool LockRequested;
        private readonly bool AssemblyRequested;

        /// <summary>
        /// Locking only takes effect when the lock UI is shown; in BodyAssembly mode a lock request
        /// is ignored.
        /// </summary>
        public bool IsLocked => LockUIEnabled && LockRequested;
        public bool LockUIEnabled => Simulation != SimulationMode.BodyAssembly;

        public bool CanWire => LockUIEnabled && LockRequested;
        /// <summary>
        /// Dragging is the opposite of wiring: with the lock UI off it is always allowed, otherwise
        /// only while the lock is not requested.
        /// </summary>
        public bool CanDrag => !LockUIEnabled || !LockRequested;

        /// <summary>
        /// Assembled mode counts as assembled even without a request, but only if the assembly UI
        /// is enabled (never in Kit).
        /// </summary>
        public bool IsAssembled => AssemblyUIEnabled && (AssemblyRequested || Simulation == SimulationMode.Assembled);
        public bool AssemblyUIEnabled => Simulation != SimulationMode.Kit;

        public bool ShouldSimulateCircuit => Simulation == SimulationMode.Spice;

        public bool ShouldSimulateMotors => IsAssembled;

        public static readonly EditMode Default = new EditMode(SimulationMode.Kit, false, false);

        /// <summary>
        /// No edit mode: the element is assembled.
        /// </summary>
        public static readonly EditMode None = null;

        public EditMode(SimulationMode simulation, bool lockRequested, bool assemblyRequested)
        {
            Simulation = simulation;
            LockRequested = lockRequested;
            AssemblyRequested = assemblyRequested;
        }
    }
}
