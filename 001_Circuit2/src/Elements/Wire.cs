/*
 * A wire connection whose gauge sets its radius and fusing current through GaugeConversion. Its
 * voltage is that of its first port, and its current is the branch current from the cached
 * analysis result.
 */
using Circuit2.Utilities;
using Newtonsoft.Json;
using SceneKit;
using UIKit;
namespace Circuit2.Elements
{
    public partial class Wire : Connection
    {
        int awg;
        
        [JsonIgnore]
        [Inspector(Units = "V")]
        public double Voltage => Port0.Voltage;

        [Inspector(Units = "AWG", Min = 0, Max = 40)]
        public int Gauge
        {
            get { return awg; }
            set
            {
                awg = value;
                // Every gauge change re-runs Initialize, which forces the wire to shorten.
                Initialize();                
            }
        }

        [InspectorIgnore]
        [JsonIgnore]
        public override float Radius => GaugeConversion.GetRadius(awg);

        [InspectorIgnore]
        [Inspector(Units = "A")]
        public double FusingCurrent => GaugeConversion.GetFusingCurrent(awg);

        public override double Current => CachedAnalysisResult.GetBranchCurrent(this);

        private void Initialize()
        {
            ForceShorten();
        }
    }
}
