/*
 * A two-lead capacitor element that hands all of its electrical behaviour to a CapacitorModel it
 * owns. Stamp adds one branch between the two nets. StartIteration refreshes the model's companion
 * values, and DoStep passes the port voltages to the model before it steps. CalculateCurrent then
 * reads the model's current back. Changing Capacitance re-runs the model setup.
 */
namespace Circuit2.Elements.Primitives
{
  using Circuit2;
  using OpenTK;
  using SceneKit;
  using System.Runtime.CompilerServices;
  using Utilities;
  using UIKit;

  public abstract class Capacitor : CircuitElement, IHasColor
  {
    public override string DescriptionText { [MethodImpl(MethodImplOptions.NoInlining)] get { return "Capacitor"; } }
    public override string WikipediaUrl { [MethodImpl(MethodImplOptions.NoInlining)] get { return "https://en.wikipedia.org/wiki/Capacitor"; } }

    /// <summary>
    /// One model per element; Reset and SetModel change it in place.
    /// </summary>
    private readonly CapacitorModel model = new CapacitorModel();

    private double capacitance = 0.0001;
    /// <summary>
    /// Stored in farads and shown scaled by 1e-6, so the default 0.0001 F appears as 100 µF.
    /// </summary>
    [Inspector(UnitsScale=1e-6, Units="µF")]
    public double Capacitance { get => capacitance; [MethodImpl(MethodImplOptions.NoInlining)] set { if (SetProperty(ref capacitance, value)) SetModel(); } }

    private double maxVoltage = 16;
    [Inspector(Units="V")]
    public double MaxVoltage { get => maxVoltage; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref maxVoltage, value); } }

    private UIColor color = StandardColors.Tan;
    public UIColor Color { get => color; [MethodImpl(MethodImplOptions.NoInlining)] set { if (SetProperty(ref color, value)) InvalidateMaterial(); } }

    public override bool PortsTurnToWire { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } }

    /// <summary>
    /// The companion conductance the model stands for in a step.
    /// </summary>
    public override double Conductance => model.Conductance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Capacitor()
    {
      // Two leads, and the model set up for the capacitance.
      SetPorts(new[] { Lead("1", PortWireLength), Lead("2", -PortWireLength) });
      // The setup passes false for backward Euler, so the model uses the trapezoidal rule.
      SetModel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Reset(ResetOptions options)
    {
      // Clears only the model's running state; the capacitance set up earlier is kept.
      model.Reset();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void SetNetVoltage(Simulation simulator, int[] nets, int[] volts, int port, double voltage)
    {
      // Port 0 writes net 0 and port 1 writes net 1; any other port is ignored.
      if (port != 0 && port != 1) return;
      // Setting port 0 writes net 0 and port 1 writes net 1; other port numbers are ignored.
      simulator.Solver.SetU(port == 0 ? nets[0] : nets[1], voltage);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Stamp(Simulation simulator, int[] nets, int[] volts)
    {
      simulator.AddBranch(nets[0], nets[1]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartIteration(Simulation simulator)
    {
      // The fill colour is refreshed before the model starts its iteration.
      WaterColor = color;
      model.StartIteration();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void CalculateCurrent(Simulation simulator, int[] nets, int[] volts)
    {
      BranchCurrent = model.Current;
      // Heating is the voltage across the leads times the model's current.
      JouleHeating = VoltageDifference(0, 1)*BranchCurrent;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoStep(Simulation simulator, int[] nets, int[] volts)
    {
      // The model keeps only the difference of these two voltages.
      model.SetNodeVoltages(Ports[0].VoltageDiff, Ports[1].VoltageDiff);
      model.DoStep(simulator, nets[0], nets[1]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetModel()
    {
      model.Setup(capacitance, false);
    }
  }
}
