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

    private double length = 0.025*Global.mm;
    public double Length { [MethodImpl(MethodImplOptions.NoInlining)] set {} }

    private double radius = 0.011*Global.mm;
    public double Radius { [MethodImpl(MethodImplOptions.NoInlining)] set {} }

    private double speed;
    [Inspector(Units = "RPM")]
    public double Speed { [MethodImpl(MethodImplOptions.NoInlining)] set { } }

    private double voltage;
    [Inspector(Units = "V")]
    public double Voltage { [MethodImpl(MethodImplOptions.NoInlining)] set {} }

    private double stallTorque;
    [Inspector(Units = "Nm")]
    public double StallTorque { [MethodImpl(MethodImplOptions.NoInlining)] set {} }

    private double internalResistance;
    [Inspector(Units = "Ω")]
    public double InternalResistance { [MethodImpl(MethodImplOptions.NoInlining)] set {} }

    private double freeRunningCurrent;
    [Inspector(Units = "A")]
    public double FreeRunningCurrent { [MethodImpl(MethodImplOptions.NoInlining)] set {} }

    private bool clockwise = false;
    public bool Clockwise { [MethodImpl(MethodImplOptions.NoInlining)] set {} }

    public DCMotor() : base(2)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static DCMotor()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetPorts()
    {
      // Ports sit 0.0069 mm beyond each end of the body along the axis; the tiny z offset keeps
      // them off the exact centre plane.
      anode = new Port(Geometries.Length*0.5 + 0.0069*Global.mm, 0, 0.0000000001);
      cathode = new Port(-Geometries.Length*0.5 - 0.0069*Global.mm, 0, 0.0000000001);
      ShaftLength = 0.0062*Global.mm;
    }

    public override int InternalNodeCount { [MethodImpl(MethodImplOptions.NoInlining)] get; }
    public override int VoltageSourceCount { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Stamp(Simulation simulator, int[] nets, int[] volts)
    {
      // The winding branch, and the two branches joining the rotor net, couple the electrical side
      // to the shaft.
      simulator.AddBranch(volts[1], nets[2]);
      simulator.AddBranch(volts[1], Rotor.Net);
      simulator.AddBranch(Rotor.Net, nets[2]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoStep(Simulation simulator, int[] nets, int[] volts)
    {
      var shaftSpeed = Rotor.VoltageDiff;
      // Back EMF is proportional to shaft speed with opposite sign, so a faster rotor lowers the
      // net drive voltage.
      var backEmf = -Kv*shaftSpeed;
      simulator.Solver.SetU(nets[1], 0);
      simulator.Solver.SetU(nets[2], (float)backEmf);
      // The supply voltage is applied on the voltage source row before each solve.
      simulator.Solver.SetU(volts[1], (float)voltage);
      simulator.SolveStep();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void CalculateCurrent(Simulation simulator, int[] nets, int[] volts)
    {
      // Current is derived from the winding voltage difference scaled by Inductance.
      BranchCurrent = VoltageDifference(nets[2], nets[1])*Inductance;

      JouleHeating =
      (
      VoltageDifference(nets[2], nets[1])*
      VoltageDifference(nets[2], nets[3])*Conductance +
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
