namespace Circuit2.Elements
{
    /// <summary>
    /// Voltages and currents read from a simulation of the circuit; all zero without one.
    /// </summary>
    public class AnalysisResult
    {
        readonly Simulation simulation;

        public AnalysisResult(Simulation simulation)
        {
            this.simulation = simulation;
        }

        public double GetPortVoltage(Port port)
        {
            var volts = simulation?.volts;
            return volts != null && port.Net > 0 && port.Net < volts.Length ? volts[port.Net] : 0;
        }

        /// <summary>
        /// The current from the connection's start to its end, through its conductance.
        /// </summary>
        public double GetBranchCurrent(Connection connection)
        {
            var start = connection.ActiveStartElement?.GetActivePort(connection.Start);
            var end = connection.ActiveEndElement?.GetActivePort(connection.End);
            return start == null || end == null ? 0 : (GetPortVoltage(start) - GetPortVoltage(end)) * connection.Conductance;
        }
    }

    /// <summary>
    /// A bulb that takes part in a circuit and can be taken out of it.
    /// </summary>
    public interface ConnectedBulb
    {
        void DisconnectFromCircuit();
    }

    /// <summary>
    /// An element that can take itself out of its parent.
    /// </summary>
    public interface IRemovable
    {
        void RemoveFromParent();
    }
}
