using System;

namespace Circuit
{
    /// <summary>
    /// The host's buttons that the editor can press.
    /// </summary>
    public enum UIButtonType
    {
        CircuitDCAnalysis
    }

    /// <summary>
    /// Settings of the solver shared by every simulation, and the host's state and actions the
    /// editor reads and calls.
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

            /// <summary>
            /// The hint a tool shows while it draws; no tool has one.
            /// </summary>
            public static HintType getHintType(int tool) => HintType.hint_none;
        }

        /// <summary>
        /// Whether the host animates the simulation: the editor then runs it a frame at each
        /// draw, and a touch presses the host's button instead of editing.
        /// </summary>
        public static bool animationRunning;

        public static bool doBug33;

        /// <summary>
        /// The tool the host has picked.
        /// </summary>
        public static int CurrentTool;

        /// <summary>
        /// The host acts on its buttons and values; these hand them over.
        /// </summary>
        public static event Action<UIButtonType> ButtonClicked;
        public static event Action<int> ValueSet;

        public static void PerformActionOfButtonClick(UIButtonType button) => ButtonClicked?.Invoke(button);

        public static void vv(int value) => ValueSet?.Invoke(value);
    }
}
