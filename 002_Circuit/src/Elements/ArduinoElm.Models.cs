namespace Circuit.Elements
{
    public partial class ArduinoElm
    {
        /// <summary>
        /// How a pin is stamped: as a source between its node and ground through a resistance.
        /// </summary>
        abstract class BaseComponentModel
        {
            /// <summary>
            /// The least resistance a pin drives through, as the board's output stage.
            /// </summary>
            protected const double MinResistance = 75;

            protected readonly ArduinoElm Board;
            protected readonly int Index;

            protected BaseComponentModel(ArduinoElm board, int index)
            {
                Board = board;
                Index = index;
            }

            public double PowerSourceVoltage { get; set; }

            protected abstract double Resistance { get; }

            /// <summary>
            /// The Norton form: the conductance to ground and the current it would carry at the
            /// source voltage.
            /// </summary>
            public void Stamp(SimulationBase sim, int node)
            {
                double r = System.Math.Max(Resistance, MinResistance);
                sim.StampConductance(node, 0, 1 / r);
                sim.StampCurrentSource(0, node, PowerSourceVoltage / r);
            }
        }

        /// <summary>
        /// A pin driven towards a voltage through a resistance.
        /// </summary>
        class VoltageSourceModel : BaseComponentModel
        {
            readonly double _resistance;

            public VoltageSourceModel(ArduinoElm board, int index, double voltage, double resistance) : base(board, index)
            {
                PowerSourceVoltage = voltage;
                _resistance = resistance;
            }

            protected override double Resistance => _resistance;
        }

        /// <summary>
        /// A low pin: it pulls its node to ground through the pin's resistance (the output stage
        /// when driven, 10 MΩ as an input).
        /// </summary>
        class PulldownModel : BaseComponentModel
        {
            public PulldownModel(ArduinoElm board, int index, bool isHigh) : base(board, index)
            {
            }

            protected override double Resistance => Board.outputAnalogCircuitValues[Index].R;
        }
    }
}
