using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A p-n junction: I = Is(e^(V/nVt) - 1), with the emission coefficient set so that the diode
    /// drops fwdrop at 1 A. It is an element of its own, and the model inside a solar cell.
    /// </summary>
    public class Diode : CircuitElm
    {
        const double DefaultDrop = 0.8;
        const double Leakage = 1e-14;
        const double ThermalVoltage = 0.025865;
        const double MinConductance = 1e-12;

        double _fwdrop;
        double _vscale, _vdcoef, _vcrit;
        double _lastvoltdiff;

        public Diode(double fwdrop) : base(null, 0, 0, 0, 0, 0)
        {
            Setup(fwdrop);
        }

        public Diode(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            Setup(st != null && st.hasMoreTokens() ? st.nextDouble() : DefaultDrop);
        }

        void Setup(double fwdrop)
        {
            _fwdrop = fwdrop > 0 ? fwdrop : DefaultDrop;
            _vscale = _fwdrop / Math.Log(1 / Leakage + 1);
            _vdcoef = 1 / _vscale;
            _vcrit = _vscale * Math.Log(_vscale / (Math.Sqrt(2) * Leakage));
        }

        public override int GetTypeId() => 'd';

        public override string dump() => base.dump() + " " + dumpValue(_fwdrop);

        public override string DescriptionText => "diode";

        /// <summary>
        /// The leads in their voltages, and in the middle a triangle pointing from anode to
        /// cathode against the cathode's bar.
        /// </summary>
        protected override void draw(IGraphics g)
        {
            double mid = dn / 2;
            setVoltageColor(g, volts[0]);
            SymbolLine(g, 0, 0, mid - 8, 0);
            setVoltageColor(g, volts[1]);
            SymbolLine(g, mid + 8, 0, dn, 0);
            g.SetColor(CirSim.whiteColor);
            g.FillPolygon(SymbolPolygon(mid - 8, -8, mid - 8, 8, mid + 8, 0));
            SymbolLine(g, mid + 8, -8, mid + 8, 8);
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            _lastvoltdiff = 0;
        }

        /// <summary>
        /// The current the diode carries at a voltage.
        /// </summary>
        public double doStep(double voltdiff) => Leakage * (Math.Exp(voltdiff * _vdcoef) - 1);

        /// <summary>
        /// Keeps a Newton step on the steep part of the curve small, so the iteration converges.
        /// </summary>
        double LimitStep(double vnew, double vold)
        {
            if (vnew > _vcrit && Math.Abs(vnew - vold) > 2 * _vscale)
            {
                if (vold > 0)
                {
                    double arg = 1 + (vnew - vold) / _vscale;
                    vnew = arg > 0 ? vold + _vscale * Math.Log(arg) : _vcrit;
                }
                else
                    vnew = _vscale * Math.Log(vnew / _vscale);
            }
            return vnew;
        }

        public override void stamp()
        {
            Simulation.StampNonLinear(nodes[0]);
            Simulation.StampNonLinear(nodes[1]);
        }

        /// <summary>
        /// Stamps the diode linearised around the present voltage: a conductance with a current
        /// source in parallel.
        /// </summary>
        public override void doStep() => doStep(Simulation, nodes[0], nodes[1], volts[0] - volts[1]);

        /// <summary>
        /// The same for a diode held by another element, from anode n0 to cathode n1.
        /// </summary>
        public void doStep(SimulationBase sim, int n0, int n1, double voltdiff)
        {
            if (Math.Abs(voltdiff - _lastvoltdiff) > .01)
                sim.converged = false;
            voltdiff = LimitStep(voltdiff, _lastvoltdiff);
            _lastvoltdiff = voltdiff;
            double eval = Math.Exp(voltdiff * _vdcoef);
            double geq = _vdcoef * Leakage * eval + MinConductance;
            double nc = (eval - 1) * Leakage - geq * voltdiff;
            sim.StampConductance(n0, n1, geq);
            sim.StampCurrentSource(n0, n1, nc);
        }

        public override void calculateCurrent()
        {
            current = doStep(volts[0] - volts[1]);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "diode";
            getBasicInfo(arr);
            arr[3] = "Vf = " + getVoltageText(_fwdrop);
            arr[4] = "P = " + getUnitText(getPower(), "W");
        }
    }
}
