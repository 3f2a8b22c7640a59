namespace Circuit2.Elements.Primitives
{
  /// <summary>
  /// A diode's electrical model, the simulator library's: stamped linearised around its voltage
  /// at each step, a conductance with a current source beside it.
  /// </summary>
  public class DiodeModel
  {
    private global::Circuit.Elements.Diode diode;

    public DiodeModel(double forwardDrop)
    {
      ForwardDrop = forwardDrop;
    }

    /// <summary>
    /// The voltage over the diode at which it conducts.
    /// </summary>
    public double ForwardDrop
    {
      get => forwardDrop;
      set
      {
        forwardDrop = value;
        diode = new global::Circuit.Elements.Diode(value);
      }
    }

    private double forwardDrop;

    /// <summary>
    /// The current it carried at the last step.
    /// </summary>
    public double Current { get; private set; }

    public void Reset()
    {
      diode.reset();
      Current = 0;
    }

    public void Stamp(Simulation sim, int n0, int n1)
    {
      sim.StampNonLinear(n0);
      sim.StampNonLinear(n1);
    }

    /// <summary>
    /// The step at voltage vd over the diode, from anode n0 to cathode n1; the model keeps the
    /// voltage of its last step itself, so the one given before is not needed.
    /// </summary>
    public void DoStep(Simulation sim, int n0, int n1, double vd, double vdOld)
    {
      diode.doStep(sim, n0, n1, vd);
      Current = diode.doStep(vd);
    }
  }
}
