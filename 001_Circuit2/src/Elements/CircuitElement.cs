using Newtonsoft.Json;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.Elements
{
    /// <summary>
    /// What the parts' own models work with: the voltages at their ports, and the current, heat
    /// and colour of their branch from the last step.
    /// </summary>
    public abstract partial class CircuitElement
    {
        /// <summary>
        /// The conductance of the element's branches, in siemens, as AddBranch stamps them.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public virtual double Conductance => 0;

        /// <summary>
        /// The current through the element's branch in the last step, in amperes.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double BranchCurrent { get; protected set; }

        /// <summary>
        /// The power the element turned into heat in the last step, in watts.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double JouleHeating { get; protected set; }

        /// <summary>
        /// The colour the current through the element shows in.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public UIColor WaterColor { get; protected set; } = UIColor.Black;

        /// <summary>
        /// The voltage of port i over port j, from the last step.
        /// </summary>
        protected double VoltageDifference(int i, int j)
        {
            return Ports[i].VoltageDiff - Ports[j].VoltageDiff;
        }
    }
}
