/*
 * Supplies the voltage levels shared by every chip model derived from it: 4 V supply, 2.6 V true
 * threshold, 2 V high output, 7 V input limit with a warning.
 */
namespace Circuit.Elements {
    public abstract class TtlIC : DigitalIC {
        public override double MinPowerDifferentialVoltage => 4.0;
        public override double MinTrueDifferentialVoltage => 2.6;
        public override double HighOutputDifferentialVoltage => 2.0;
        public override double DefaultMaxInputVoltage => 7.0;
        public override bool WarnIfOverMaxInput => true;
    }
}
