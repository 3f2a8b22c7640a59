/*
 * Gives every battery element a shared electrical model on top of a voltage source:
 * inspector-editable discharged voltage, internal resistance, capacity and charge, plus derived
 * energy and remaining-time readings. Stamp places one voltage source in the simulation. Update
 * accumulates elapsed time and, about once per second while showingSoc is non-negative, recomputes
 * VoltageDifference from the charge percentage. Recharge and Discharge are fire-and-forget async
 * loops that keep changing dischargedVoltage and charge over time after they return to the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UIKit;
using Newtonsoft.Json;
using Circuit2.Utilities;
using SceneKit;

namespace Circuit2.Elements.Batteries
{
    public abstract class BatteryBase : Primitives.Voltage
    {
        protected double ce = 1;
        protected double c1 = 0.279450;
        protected double c2 = 0.791376;
        protected double c3 = -2;

        /// <summary>
        /// A negative value disables the periodic state-of-charge refresh in Update; zero or more
        /// enables it.
        /// </summary>
        protected int showingSoc = -1;

        double dischargedVoltage = 1;
        [Inspector (Units = "V", Min = 0.001, Max = 1000)]
        public double DischargedVoltage { get { return dischargedVoltage; } set { dischargedVoltage = value; } }

        double internalResistance = 0.2750;
        [Inspector (Units = "Ω", Min = 0.001, Max = 1000)]
        public double InternalResistance { get { return internalResistance; } set { internalResistance = value; } }

        double capacity = 1;
        [Inspector (Units = "Ah", Min = 0.001, Max = 1000)]
        public double Capacity { get { return capacity; } set { capacity = value; } }

        /// <summary>
        /// Percentage from 0 to 100; Recharge and Discharge write this field directly rather than
        /// going through the property.
        /// </summary>
        double charge = 0.5;
        [Inspector (Units = "%", Min = 0, Max = 100)]
        public double Charge { get { return charge; } set { charge = value; } }

        /// <summary>
        /// Derived as Power times ChargingTime and left out of JSON because it is recomputed on
        /// demand.
        /// </summary>
        [JsonIgnore, Inspector (Units = "J")]
        public double ChargedEnergy => Power * ChargingTime;

        /// <summary>
        /// Derived from the gap between dischargedVoltage and Voltage divided by Power, so it is
        /// also not serialized.
        /// </summary>
        [JsonIgnore, Inspector (Units = "s")]
        public double RemainingTime => (dischargedVoltage - Voltage) / Power;

        double updateChargeTime = 0;

        protected BatteryBase ()
        {
        }

        public async void Recharge ()
        {
            // Floors the pacing basis at 0.25 s, so a small or negative voltage gap still gives a
            // visible step delay.
            var activeTime = Math.Max (0.25, (dischargedVoltage - Voltage) / Power);
            // Splits ChargingTime into 7200 equal steps, so the loop below runs about 7200 times;
            // for example, a ChargingTime of 3600 gives 0.5 per step.
            var chargeIncrement = ChargingTime / 7200;

            for (var p = 0.0; p <= (ChargingTime + chargeIncrement); p += chargeIncrement) {
                // Raises dischargedVoltage by a tiny factor that grows with p, and never lets it
                // pass the rated Voltage.
                DischargedVoltage = Math.Min (Voltage, dischargedVoltage + dischargedVoltage * p * 0.00000000002889986592991709);
                // Each step waits a hundredth of activeTime; for example, an activeTime of 1 s
                // gives 10 ms per step.
                await Task.Delay (TimeSpan.FromSeconds (activeTime / 100));
                // Charge climbs one point per step and is capped at 100.
                charge = Math.Min (100, charge + 1);
            }
        }

        public async void Discharge ()
        {
            // Each step removes 2.272 % of the current charge, so the charge decays geometrically
            // and stays at or above 0.
            double drain = 0.02272;
            var activeTime = Math.Max (0.25, (dischargedVoltage - Voltage) / Power);
            var dischargeIncrement = 0.28;

            // p takes the values 0, 0.28, … 4.76, which is 18 steps; a charge of 50 ends near 33,
            // because 0.97728^18 is about 0.66.
            for (var p = 0.0; p <= 5; p += dischargeIncrement) {
                charge = Math.Max (0, charge - charge * drain);
                // The delay per step is activeTime / 1.4; at the 0.25 s floor that is about 0.18
                // s.
                await Task.Delay (TimeSpan.FromSeconds (activeTime / dischargeIncrement / 5));
            }
        }

        /// <summary>
        /// Declares exactly one voltage source, which is why Stamp only uses volts [0].
        /// </summary>
        public override int VoltageSourceCount => 1;

        public override double PowerOutput => Voltage * Power;

        public override void Stamp (Simulation simulation, int [] nets, int [] volts)
        {
            // Stamps the single voltage source declared by VoltageSourceCount from the negative
            // port to the positive one, at the rated voltage.
            simulation.StampVoltageSource (nets [1], nets [0], volts [0], Voltage);
        }

        public override void Update (ref UpdateInfo info)
        {
            // Adds this frame's time and acts only once more than 1 s has built up; it then
            // restarts the count from zero and drops any excess.
            if ((updateChargeTime += info.Time) > 1) {
                updateChargeTime = 0;
                if (showingSoc >= 0) {
                    UpdateSoc ();
                }
            }
        }

        void UpdateSoc ()
        {
            // Divides charge by 100 before passing it to y, so 50 % becomes 0.5; the result of y
            // is then scaled by dischargedVoltage.
            VoltageDifference = y (charge / 100) * dischargedVoltage;
        }
    }
}
