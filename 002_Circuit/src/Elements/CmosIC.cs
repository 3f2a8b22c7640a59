/*
 * Supplies the voltage levels shared by every chip model derived from it: 4.5 V supply and high
 * output, 3 V true threshold, 15 V input limit with no warning.
 */
namespace Circuit.Elements {
    public abstract class CmosIC : DigitalIC {
        public override double MinPowerDifferentialVoltage => 4.5;
        public override double MinTrueDifferentialVoltage => 3.0;
        public override double HighOutputDifferentialVoltage => 4.5;
        public override double DefaultMaxInputVoltage => 15.0;
        public override bool WarnIfOverMaxInput => false;
    }
}
