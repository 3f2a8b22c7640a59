/*
 * Models a servo motor with supply, ground, signal and rotor ports. StartIteration watches the
 * signal port for pulses and turns each accepted pulse width into TargetAngle. Stamp wires the
 * winding branches and one back-EMF voltage source into the simulation. Each DoStep refreshes that
 * source from the rotor's speed, turns the body to the rotor's angle, pins the supply and internal
 * nets, and solves. The body's dimensions come from Size, and changing Size re-places the ports
 * before the geometry is rebuilt.
 */
namespace Circuit2.Elements.Actuators
{
  using Mutators;
  using Newtonsoft.Json;
  using OpenTK;
  using SceneKit;
  using System;
  using System.Runtime.CompilerServices;
  using UIKit;
  using Utilities;

  using static System.Math;

  public sealed class Servo : MotorBase, IHasColor
  {
    /// <summary>
    /// The z position shared by the supply and ground ports.
    /// </summary>
    private const double railHeight = 2.5;

    private Port anode = null;
    private Port cathode = null;
    private Port signal = null;

    private const double signalResistance = 10e3;
    /// <summary>
    /// Supply voltage, written onto net 0 in every DoStep. With the winding resistance and
    /// free-running current it fixes Kv as (5 − 0.1·100)/maxSpeedRadsPerSec, which is −5 over the
    /// top speed.
    /// </summary>
    private const double voltage = 5;
    private const double internalResistance = 100;
    private const double maxSpeedRadsPerSec = 8.055365778435366;
    private const double freeRunningCurrent = 0.1;
    /// <summary>
    /// SimulateMotor hands this out as the maximum torque, and Mutate replaces it.
    /// </summary>
    private double stallTorqueNm = 0.1234;
    [Inspector(Units = "Nm")]
    public double StallTorque { get => stallTorqueNm; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref stallTorqueNm, value); } }

    private double maxSpeed = 360;
    [Inspector(Units = "°/s", Min = 1, Max = 1e6)]
    public double MaxSpeed { get => maxSpeed; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref maxSpeed, value); } }
    /// <summary>
    /// Written by StartIteration from the measured pulse width and not saved to JSON. The setter
    /// notifies on every assignment, even when the value is unchanged.
    /// </summary>
    private double targetAngle = 90;
    [JsonIgnore]
    [Inspector(Units = "°", Min = 0, Max = 180)]
    public double TargetAngle { get => targetAngle; [MethodImpl(MethodImplOptions.NoInlining)] set { targetAngle = value; Notify(); } }
    private UIColor color = StandardColors.DarkRed;
    public UIColor Color { get => color; [MethodImpl(MethodImplOptions.NoInlining)] set { if (SetProperty(ref color, value)) InvalidateMaterial(); } }

    /// <summary>
    /// SetPorts runs before InvalidateGeometry, so the ports already match the new dimensions when
    /// the body is rebuilt.
    /// </summary>
    private ServoSize size = ServoSize.Regular;
    public ServoSize Size { get => size; [MethodImpl(MethodImplOptions.NoInlining)] set { if (SetProperty(ref size, value)) { SetPorts(); InvalidateGeometry(); } } }

    private bool continuous = false;
    public bool Continuous { get => continuous; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref continuous, value); } }

    /// <summary>
    /// Solver time at the previous CalculateCurrent, used only to decide when to log.
    /// </summary>
    private double tLast;

    /// <summary>
    /// The internal node is nets[3], the index that Stamp and DoStep use.
    /// </summary>
    private const int internalNodeIndex = 3;
    /// <summary>
    /// Time the signal went high while a pulse is being timed, and 0 otherwise. A rise at exactly
    /// time 0 is therefore treated as no rise.
    /// </summary>
    private double riseTime;
    private bool lastIsHigh;
    private double peakDurationSeconds;
    /// <summary>
    /// Simulation time of the most recent signal edge, whether rising or falling.
    /// </summary>
    private double lastTime;

    public Servo() : base(3)
    {
      SetPorts();
    }

    /// <summary>
    /// The body is as wide, tall and long as its size.
    /// </summary>
    protected override ElementFrame Frame
    {
      get
      {
        // The size's length maps to the frame's x, height to y and width to z.
        GetSizeDims(out var width, out var height, out var length, out _);
        return new ElementFrame(length, height, width);
      }
    }

    /// <summary>
    /// At its supply the motor turns at its top speed, less the drop the free-running current
    /// makes in the winding.
    /// </summary>
    protected override double Kv => (voltage - freeRunningCurrent*internalResistance)/maxSpeedRadsPerSec;

    public override double Conductance => 1/internalResistance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetPorts()
    {
      GetSizeDims(out var width, out var height, out _, out _);
      anode     = new Port(      0,                      0, railHeight);
      // The ground port is set 0.96 widths out. For the regular width of 19.8 mm that is about
      // 19.0 mm.
      cathode   = new Port(      0, width*0.5 + width*0.46, railHeight);
      signal    = new Port(      0, width*0.5 + width*0.46, height);
      DrillDiameter = width*0.5;
      // The supply, its ground and the signal are in the circuit; the rotor takes the fourth slot.
      SetPorts(new[] { anode, cathode, signal, new Port() }, 3);
      SetRotorPort();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Mutate(Random random)
    {
      // Sets only the stall torque, from Utilities.RandomCategory over four candidate values.
      StallTorque = Utilities.RandomCategory(random, 0.165717, 0.4117, 1.2703, 1.47421);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateGeometry()
    {
      // Micro servos get a 1 mm shaft and the other sizes 2 mm. It is set before the base class
      // rebuilds the geometry.
      ShaftLength = size == ServoSize.Micro ? Global.mm : 2*Global.mm;
      base.UpdateGeometry();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateMaterial()
    {
      // The colour is applied only once a material exists.
      if (Geometries.Material != null) Geometries.SetColor(color);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GetSizeDims(out double width, out double height, out double length, out double mass)
    {
      switch (size)
      {
        // Any size value not listed falls through to the regular dimensions. Every call also
        // resets RailLength to the width.
        default:
        case ServoSize.Regular: width = 19.8*Global.mm; height = 40.5*Global.mm; length = 40*Global.mm; mass =  38; break;
        case ServoSize.Micro: width = 12.0*Global.mm; height = 31.0*Global.mm; length = 32*Global.mm; mass =  12; break;
        case ServoSize.Large: width = 40.5*Global.mm; height = 65.3*Global.mm; length = 54*Global.mm; mass = 192; break;
      }
      RailLength = width;
    }

    /// <summary>
    /// The winding's far end, and the source that steps the signal onto it.
    /// </summary>
    public override int InternalNodeCount { [MethodImpl(MethodImplOptions.NoInlining)] get { return 1; } }
    public override int VoltageSourceCount { [MethodImpl(MethodImplOptions.NoInlining)] get { return 1; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Stamp(Simulation simulator, int[] nets, int[] volts)
    {
      // Branches join the signal to the internal node, the signal to the rotor, the rotor to the
      // internal node, and the supply to ground. The voltage source runs from ground to the
      // internal node.
      simulator.AddBranch   (nets[2], nets[3]);
      simulator.AddBranch   (nets[2], Rotor.Net);
      simulator.AddBranch   (Rotor.Net, nets[3]);
      simulator.AddBranch   (nets[0], nets[1]);
      simulator.StampVoltageSource (nets[1], nets[3], volts[0]);
    }

    /// <summary>
    /// Pulses from 0.8 to 2.5 ms are told apart to the tenth of a degree: steps of 10 µs.
    /// </summary>
    public override ulong MinSimBandwidth { [MethodImpl(MethodImplOptions.NoInlining)] get { return 10000; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Reset(ResetOptions options)
    {
      base.Reset(options);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartIteration(Simulation simulation)
    {
      var dH = signal.VoltageDiff;
      // The signal counts as high above 2 V, and only a change of level is acted on.
      var isHigh = dH > 2;
      if (lastIsHigh != isHigh)
      {
        lastIsHigh = isHigh;
        var dt = simulation.Time - lastTime;
        lastTime = simulation.Time;
        // A recorded rise means this edge is the falling one, which closes the pulse.
        if (riseTime > double.Epsilon)
        {
          peakDurationSeconds = simulation.Time - riseTime;
          riseTime = 0;
          if (peakDurationSeconds > 0.0008 &&
              peakDurationSeconds < 0.0025)
          {
            // For example, 1.5 ms gives (0.5/1)·180 = 90°. Widths from 0.8 to 1 ms give negative
            // angles that clamp to 0, and widths from 2 to 2.5 ms clamp to 180.
            var targetAngle = ((peakDurationSeconds - 0.001)/0.001)*180;
            TargetAngle = MathX.Clamp(targetAngle, 0, 180);
          }
        }
        else
        {
          // A rise starts timing only if the previous edge was more than 15 ms earlier.
          if (dt > 0.015) // Must be away for more than 15ms
          {
            riseTime = simulation.Time;
          }
        }
      }

      base.StartIteration(simulation);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoStep(Simulation simulation, int[] nets, int[] volts)
    {
      var shaftSpeed = Rotor.VoltageDiff;
      var backEmf = -shaftSpeed*Kv;
      // The back EMF goes into the source row before the solve, so each step sees the latest shaft
      // speed.
      simulation.UpdateVoltageSource(nets[1], nets[3], volts[0], backEmf);
      // The body turns about z by the rotor angle less 90°, so a rotor angle of π/2 shows the body
      // unturned.
      Geometries.Pose = new Pose(
        new Vector3(),
        Matrix3.CreateFromAxisAngle(new Vector3(0, 0, 1),
                                    (float)(Rotor.TheAngleRads - PI*0.5)));
      // The supply net is pinned to 5 V and the internal net to 0 before SolveStep.
      simulation.Solver.SetU(nets[0], (float)voltage);
      simulation.Solver.SetU(nets[3], 0);
      simulation.SolveStep();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void CalculateCurrent(Simulation simulator, int[] nets, int[] volts)
    {
      (simulator.Solver as SolverMA).Current(nets[1]); // Signal input
      // Current is read from the solver at the supply net, and heating is the signal-to-internal
      // voltage times that current.
      BranchCurrent = simulator.Solver.Current(nets[0]); // Its supply
      JouleHeating = VoltageDifference(2, 3)*BranchCurrent;

      var t = simulator.Solver.T;
      // tLast is updated on every call, so a line is logged only when two consecutive calls are
      // more than 10 ms of solver time apart.
      if (t > tLast + 0.01)
      {
        Info(Parent != null ? Parent.Name : "Servo",
             "{0} {1:00.0} {2:0.000} {3:0.000} {4:0.00} {5:0.000}m",
             ID,
             t, t*1e3, t - tLast, t*maxSpeedRadsPerSec*360, peakDurationSeconds*1000);
      }
      tLast = t;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void SimulateMotor(out double targetSpeedRads, out double maxTorque)
    {
      // The target speed is the fixed top-speed constant, not MaxSpeed.
      targetSpeedRads = maxSpeedRadsPerSec;
      maxTorque = stallTorqueNm;
    }
  }
}
