using System;

namespace Circuit.Elements
{
    /// <summary>
    /// Companion-model inductor state for the elements that hold a coil (a motor, a relay, a
    /// crystal). The sibling of <see cref="Capacitor"/>: a resistor in parallel with a current
    /// source, both worked out again at the start of every time step.
    /// </summary>
    /// <remarks>
    /// Backward Euler: R = L/Δt and the source carries the last current. Trapezoidal: R = 2L/Δt and
    /// the source carries the last current plus the last voltage over R.
    /// </remarks>
    public class Inductor
    {
        readonly CircuitElm _elm;
        int _nodes0, _nodes1;
        double _inductance;
        double _compResistance, _current, _curSourceValue, _voltdiff;
        double _seriesResistance;
        bool _useBackEuler;

        public Inductor(CircuitElm elm)
        {
            _elm = elm;
        }

        public double Current => _current;

        public double Inductance => _inductance;

        /// <summary>
        /// Sets the inductance; flags bit 1 picks backward Euler instead of the trapezoidal rule.
        /// </summary>
        public void Setup(double inductance, int flags)
        {
            _inductance = inductance;
            _useBackEuler = (flags & 1) != 0;
        }

        public void reset()
        {
            _current = _voltdiff = _curSourceValue = _backEmf = 0;
        }

        SimulationBase Sim => _elm.Simulation;

        double TimeStep => _elm.Simulation?.SimTimeStep ?? 0;

        /// <summary>
        /// The companion resistance: the coil's for the time step, and the series resistance.
        /// </summary>
        double CompResistance(double series) => (_useBackEuler ? 1 : 2) * _inductance / TimeStep + series;

        /// <summary>
        /// Stamps the companion resistance, with the series resistance last asked for (see
        /// <see cref="ForceRThen(double)"/>).
        /// </summary>
        public void Stamp(int n0, int n1)
        {
            _nodes0 = n0;
            _nodes1 = n1;
            _seriesResistance = _requestedSeriesResistance;
            _compResistance = CompResistance(_seriesResistance);
            Sim.StampResistor(n0, n1, _compResistance);
            Sim.StampRightSide(n0);
            Sim.StampRightSide(n1);
        }

        /// <summary>
        /// The series resistance asked for; it is stamped at the next analysis.
        /// </summary>
        double _requestedSeriesResistance;

        /// <summary>
        /// Starts a time step with the coil's voltage from the last one. With a series resistance
        /// R beside the coil's own Rl: backward Euler carries i·Rl/(Rl + R), the trapezoidal rule
        /// (v + i·(Rl − R))/(Rl + R).
        /// </summary>
        public void startIteration(double voltdiff)
        {
            _voltdiff = voltdiff;
            double rl = CompResistance(0);
            _compResistance = rl + _seriesResistance;
            _curSourceValue = _useBackEuler ? _current * rl / _compResistance : (voltdiff + _current * (rl - _seriesResistance)) / _compResistance;
        }

        /// <summary>
        /// Starts a time step with the stored coil voltage, as <see cref="startIteration"/> does;
        /// the second form puts a resistance in series with the coil, from the next analysis on,
        /// which a new resistance asks for.
        /// </summary>
        public void ForceRThen()
        {
            ForceRThen(0);
        }

        public void ForceRThen(double seriesResistance)
        {
            _requestedSeriesResistance = seriesResistance;
            if (seriesResistance != _seriesResistance)
                _elm.Circuit?.SetNeedsAnalysis();
            startIteration(_voltdiff);
        }

        /// <summary>
        /// Stamps the source for the step, less a back EMF over the companion resistance (see
        /// <see cref="CalcCurrent"/>).
        /// </summary>
        public void DoStep(double voltdiff)
        {
            _voltdiff = voltdiff - _backEmf;
            Sim.StampCurrentSource(_nodes0, _nodes1, _curSourceValue - _backEmf / _compResistance);
        }

        double _backEmf;

        public double calculateCurrent()
        {
            if (_compResistance > 0)
                _current = _voltdiff / _compResistance + _curSourceValue;
            return _current;
        }

        /// <summary>
        /// The coil current for a voltage across it, less a back EMF; the time step is that of the
        /// simulation the coil is stamped in.
        /// </summary>
        public double CalcCurrent(double voltdiff, double timeStep, double backEmf)
        {
            _backEmf = backEmf;
            _voltdiff = voltdiff - backEmf;
            return calculateCurrent();
        }

        public void SetNodeVoltage(double voltdiff)
        {
            _voltdiff = voltdiff;
            calculateCurrent();
        }

        /// <summary>
        /// A freewheel diode across the coil, linearised around the dropout voltage: it conducts
        /// through onResistance once the coil's reverse voltage passes the dropout, and leaks
        /// through offResistance below it.
        /// </summary>
        public void stampDiode(int n0, int n1, double dropout, int a, int b, int c, int d, int e, double onResistance, double leakage, double knee)
        {
            Sim.StampNonLinear(n0);
            Sim.StampNonLinear(n1);
            bool on = -_voltdiff > dropout * knee;
            Sim.StampResistor(n1, n0, on ? onResistance : 1 / Math.Max(leakage * 1e-6, 1e-12));
            if (on)
                Sim.StampCurrentSource(n1, n0, dropout / onResistance);
        }
    }
}
