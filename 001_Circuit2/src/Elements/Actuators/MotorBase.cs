namespace Circuit2.Elements.Actuators
{
  using System;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using Utilities;
  using Newtonsoft.Json;

  using static System.Math;

  /// <summary>
  /// Base for motors whose rotor is a mechanical port at the index supplied by the subclass.
  /// </summary>
  public abstract class MotorBase : CircuitElement
  {
    private readonly Port rotor;
    public Port Rotor { [MethodImpl(MethodImplOptions.NoInlining)] get { return rotor; } }
    private readonly int rotorPortIndex;

    protected double lastRads = 0;
    protected double lastSpeedRads = 0;
    protected double rotorRadius = 0;

    [JsonIgnore]
    [InspectorIgnore]
    protected bool ShouldRun
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get
      {
        // The motor is considered running only when ports 0 and 1 differ by more than 1 mV;
        // otherwise Update is skipped.
        return VoltageDifference(0, 1) > 0.001;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected MotorBase(int rotorPortIndex)
    {
      this.rotorPortIndex = rotorPortIndex;
      rotor = new Port("Rotor");
    }

    /// <summary>
    /// The back EMF over the shaft's speed, in volts per radian a second.
    /// </summary>
    [JsonIgnore]
    [InspectorIgnore]
    protected virtual double Kv => 0;

    /// <summary>
    /// The motor's body: the hole drilled through its mount, and the lengths of its shaft and of
    /// the rail it sits on.
    /// </summary>
    [JsonIgnore]
    [InspectorIgnore]
    public double DrillDiameter { get; protected set; }

    [JsonIgnore]
    [InspectorIgnore]
    public double ShaftLength { get; protected set; }

    [JsonIgnore]
    [InspectorIgnore]
    public double RailLength { get; protected set; }

    /// <summary>
    /// A motor no wire reaches is in no simulation, and reads no current.
    /// </summary>
    public override double Current => Ports.Any(p => p.Connections.OfType<Wire>().Any()) ? BranchCurrent : 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void SetRotorPort()
    {
      // The rotor port must replace the slot at the subclass index before nets are assigned.
      Ports[rotorPortIndex] = Rotor;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update(ref UpdateInfo info)
    {
      if (ShouldRun)
      {
        base.Update(ref info);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void StopJoint(ContinuousJoint j)
    {
      // A null joint is ignored; otherwise its velocity is zeroed and the owning bone marked dirty
      // so the pose is recomputed.
      if (j == null) return;
      j.TargetAngularVelocity = 0;
      if (j.Parent is Bone b)
      {
        b.Dirty = true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateGeometry()
    {
      Geometries.Update();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected abstract void SimulateMotor(out double targetSpeedRads, out double maxTorque);
  }
}
