/*
 * Companion model of a capacitor for a time-stepped solver. Setup fixes the capacitance and the
 * integration rule. StartIteration turns the last step length into an equivalent resistance and a
 * source value, and DoStep records the current step. Under backward Euler, DoStep also injects the
 * history current at both nodes.
 */
namespace Circuit2.Elements.Primitives
{
  using System;
  using System.Runtime.CompilerServices;

  using static System.Math;

  public class CapacitorModel
  {
    private bool isTrapezoidal;
    public bool IsTrapezoidal { get => isTrapezoidal; [MethodImpl(MethodImplOptions.NoInlining)] set { isTrapezoidal = value; } }

    private double capacitance;
    public double Capacitance { get => capacitance; [MethodImpl(MethodImplOptions.NoInlining)] set { capacitance = value; } }

    /// <summary>
    /// The conductance that stands for the capacitor over a step: its capacitance over the step,
    /// twice that with the trapezoidal rule.
    /// </summary>
    public double Conductance => compResistance > 0 ? 1/compResistance : 0;

    /// <summary>
    /// Floor on the size of the capacitance. Setup turns 0 into 1e-12, but a value such as −1e-6 is
    /// kept as it is.
    /// </summary>
    public const double MinCapacitance = 1e-12;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CapacitorModel()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Reset()
    {
      // lastTimeStep is not cleared, so the next StartIteration still uses the previous step
      // length.
      current = voltdiff = curSourceValue = 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(double capacitance, bool useBackEuler)
    {
      if (Abs(capacitance) < MinCapacitance) capacitance = MinCapacitance;
      Capacitance = capacitance;
      IsTrapezoidal = !useBackEuler;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Stamp(Simulation sim, int nodes0, int nodes1)
    {
      if (isTrapezoidal)
        sim.StampCurrentSource(nodes1, nodes0, 0);
      else
        sim.StampCurrentSource(nodes1, nodes0, 0);
      sim.AddBranch(nodes1, nodes0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartIteration()
    {
      // The step of the last iteration stands for this one's, until DoStep sees the simulation's.
      double sh = lastTimeStep/(isTrapezoidal ? 2*capacitance : capacitance);
      // For example, a 1e-5 s step with 1e-4 F under the trapezoidal rule gives 1e-5/2e-4 = 0.05
      // Ω, which is a conductance of 20 S. Before any DoStep the step is 0, so both the
      // conductance and the source value stay 0.
      compResistance = sh;
      curSourceValue = sh > 0 ? -voltdiff/sh - current : 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoStep(Simulation sim, int nodes0, int nodes1)
    {
      double v = voltdiff;
      lastTimeStep = sim.TimeStep;
      if (isTrapezoidal)
      {
        double sh = lastTimeStep/(2*capacitance);
        curSourceValue = -v/sh - current;
      }
      else
      {
        // Backward Euler: the conductance is C/dt, and ±v·geq is added at the two nodes with
        // opposite signs.
        double geq = capacitance/lastTimeStep;
        sim.Solver.AddJunctionCurrent(nodes1, -v*geq);
        sim.Solver.AddJunctionCurrent(nodes0,  v*geq);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetNodeVoltages(double volts0, double volts1)
    {
      voltdiff = volts0 - volts1;
    }

    public double Current { [MethodImpl(MethodImplOptions.NoInlining)] get { return current; } }

    private double curSourceValue;
    private double compResistance;
    private double current;
    private double voltdiff;
    /// <summary>
    /// Zero until the first DoStep copies the simulation's time step into it.
    /// </summary>
    private double lastTimeStep;
  }
}
