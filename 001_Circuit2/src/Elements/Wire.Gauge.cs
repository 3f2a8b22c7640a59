using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Circuit2.Utilities;

namespace Circuit2.Elements
{
    public partial class Wire
    {
        public Wire() : base(ConnectionType.Electrical)
        {
            awg = DefaultGauge;
        }

        public Wire(Port startPort, Port endPort) : base(ConnectionType.Electrical, startPort, endPort)
        {
            awg = DefaultGauge;
        }

        public const int DefaultGauge = 22;

        /// <summary>
        /// The port the wire starts at.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public Port Port0 => ActiveStartPort;

        /// <summary>
        /// The connections made to the wire's own ports, as when another wire is tied to it.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public List<Connection> ConnectionSet => Ports.SelectMany(p => p.Connections).Distinct().ToList();

        /// <summary>
        /// Set while the wire is pulled longer than it is.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public bool Stretched { get; set; }

        [JsonIgnore]
        [InspectorIgnore]
        public AnalysisResult CachedAnalysisResult => Circuit?.Dc ?? new AnalysisResult(null);

        /// <summary>
        /// Lays the wire at its own length again, drawn with its gauge.
        /// </summary>
        void ForceShorten()
        {
            Stretched = false;
            if (Start?.Port != null && End?.Port != null)
            {
                UpdateWireGeometryAndMaterial();
            }
        }
    }

    /// <summary>
    /// American wire gauge sizes of copper wire.
    /// </summary>
    public static class GaugeConversion
    {
        /// <summary>
        /// Diameter in millimetres: 0.127 mm × 92^((36 − AWG) / 39).
        /// </summary>
        public static double GetDiameterMM(int awg) => 0.127 * Math.Pow(92, (36 - awg) / 39.0);

        /// <summary>
        /// Radius in world units (millimetres).
        /// </summary>
        public static float GetRadius(int awg) => (float)(GetDiameterMM(awg) / 2 * Global.mm);

        /// <summary>
        /// The current that melts the wire, by Preece: 10.244 A × d^1.5 with d in millimetres.
        /// </summary>
        public static double GetFusingCurrent(int awg) => 10.244 * Math.Pow(GetDiameterMM(awg), 1.5);
    }
}
