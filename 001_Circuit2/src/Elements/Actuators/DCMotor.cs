namespace Circuit2.Elements.Actuators
{
  using Newtonsoft.Json;
  using SceneKit;
  using System;
  using System.Runtime.CompilerServices;
  using Utilities;
  using UIKit;

  using static System.Math;

  /// <summary>
  /// Two electrical ports plus the rotor port at index 2, as passed to the base constructor.
  /// </summary>
  public sealed class DCMotor : MotorBase
  {
    private Port anode = null;
    private Port cathode = null;

    private double length = 25*Global.mm;
    public double Length { get => length; [MethodImpl(MethodImplOptions.NoInlining)] set { if (SetProperty(ref length, value)) InvalidateGeometry(); } }

    private double radius = 11*Global.mm;
    public double Radius { get => radius; [MethodImpl(MethodImplOptions.NoInlining)] set { if (SetProperty(ref radius, value)) InvalidateGeometry(); } }

    private double speed = 12000;
    [Inspector(Units = "RPM")]
    public double Speed { get => speed; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref speed, value); } }

    private double voltage = 3;
    [Inspector(Units = "V")]
    public new double Voltage { get => voltage; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref voltage, value); } }

    private double stallTorque = 0.002;
    [Inspector(Units = "Nm")]
    public double StallTorque { get => stallTorque; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref stallTorque, value); } }

    private double internalResistance = 1.5;
    [Inspector(Units = "Ω")]
    public double InternalResistance { get => internalResistance; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref internalResistance, value); } }

    private double freeRunningCurrent = 0.15;
    [Inspector(Units = "A")]
    public double FreeRunningCurrent { get => freeRunningCurrent; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref freeRunningCurrent, value); } }

    private bool clockwise = false;
    public bool Clockwise { get => clockwise; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref clockwise, value); } }

    public DCMotor() : base(2)
    {
      SetPorts();
    }

    /// <summary>
    /// The body is a cylinder along X.
    /// </summary>
    protected override ElementFrame Frame => new ElementFrame(length, 2*radius, 2*radius);

    /// <summary>
    /// The winding's conductance.
    /// </summary>
    public override double Conductance => 1/internalResistance;

    /// <summary>
    /// At the rated voltage the motor runs free at its rated speed, less the drop the free-running
    /// current makes in the winding.
    /// </summary>
    protected override double Kv => speed > 0 ? (voltage - freeRunningCurrent*internalResistance)/(speed*PI/30) : 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static DCMotor()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetPorts()
    {
      // Ports sit 6.9 mm beyond each end of the body along the axis; the tiny z offset keeps
      // them off the exact centre plane.
      anode = new Port(Geometries.Length*0.5 + 6.9*Global.mm, 0, 0.0000000001);
      cathode = new Port(-Geometries.Length*0.5 - 6.9*Global.mm, 0, 0.0000000001);
      ShaftLength = 6.2*Global.mm;
      // The anode and cathode are in the circuit; the rotor takes the third slot.
      SetPorts(new[] { anode, cathode, new Port() }, 2);
      SetRotorPort();
    }

    /// <summary>
    /// The node between the back EMF and the winding, and the rotor's net; the back EMF's source.
    /// </summary>
    public override int InternalNodeCount { [MethodImpl(MethodImplOptions.NoInlining)] get { return 2; } }
    public override int VoltageSourceCount { [MethodImpl(MethodImplOptions.NoInlining)] get { return 1; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Stamp(Simulation simulator, int[] nets, int[] volts)
    {
      // The winding branch, and the two branches joining the rotor net, couple the electrical side
      // to the shaft. The winding runs from the inner net to the cathode, the rotor net joins the
      // anode and the inner net across the back EMF, a source between them.
      Rotor.Net = nets[3];
      simulator.AddBranch(nets[1], nets[2]);
      simulator.AddBranch(nets[0], Rotor.Net);
      simulator.AddBranch(Rotor.Net, nets[2]);
      simulator.StampVoltageSource(nets[0], nets[2], volts[0]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoStep(Simulation simulator, int[] nets, int[] volts)
    {
      var shaftSpeed = Rotor.VoltageDiff;
      // Back EMF is proportional to shaft speed with opposite sign, so a faster rotor lowers the
      // net drive voltage.
      var backEmf = -Kv*shaftSpeed;
      // The back EMF is applied on the voltage source row before each solve.
      simulator.UpdateVoltageSource(nets[0], nets[2], volts[0], backEmf);
      simulator.SolveStep();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void CalculateCurrent(Simulation simulator, int[] nets, int[] volts)
    {
      // Current is derived from the winding voltage difference scaled by its conductance.
      BranchCurrent = (simulator.volts[nets[2]] - simulator.volts[nets[1]])*Conductance;

      JouleHeating =
      (
      (simulator.volts[nets[2]] - simulator.volts[nets[1]])*
      (simulator.volts[nets[2]] - simulator.volts[nets[3]])*Conductance +
      0
      );
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void SimulateMotor(out double targetSpeedRads, out double maxTorque)
    {
      // Converts RPM to rad/s: rpm * pi / 30, so 3000 RPM gives about 314.16 rad/s.
      targetSpeedRads = speed*PI/30;
      maxTorque = stallTorque;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateGeometry()
    {
      // The drill hole is 60% of 7 mm, i.e. 4.2 mm.
      DrillDiameter = Global.mm*7.0*0.6;
      base.UpdateGeometry();
    }
  }
}
