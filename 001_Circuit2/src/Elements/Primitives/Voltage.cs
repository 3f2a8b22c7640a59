namespace Circuit2.Elements.Primitives
{
  using System;
  using Newtonsoft.Json;
  using SceneKit;
  using UIKit;
  using Utilities;
  using CircuitTouchLib;

  /// <summary>
  /// A source of voltage between its two ports: port 0 is the positive end, port 1 the
  /// negative one.
  /// </summary>
  public abstract class Voltage : CircuitElement
  {
    double voltageDifference = 1.5;
    double power = 1;
    double chargingTime = 3600;

    /// <summary>
    /// The voltage across the ports now.
    /// </summary>
    [JsonIgnore]
    [Inspector(Units = "V")]
    public double VoltageDifference { get => voltageDifference; set => voltageDifference = value; }

    /// <summary>
    /// The current the source gives at its rated voltage.
    /// </summary>
    [Inspector(Units = "A", Min = 0.001, Max = 1000)]
    public double Power { get => power; set => SetProperty(ref power, value); }

    [Inspector(Units = "s", Min = 1, Max = 1e6)]
    public double ChargingTime { get => chargingTime; set => SetProperty(ref chargingTime, value); }

    protected Voltage()
    {
      var plus = new Port("+");
      plus.Set(Port.Type.Lug, new SCNVector3(0, 0.45f, 0), new SCNVector3(0, 0.5f, 0), 0.25,
        HitBox.Expansion.Both, HitBox.Expansion.Both, HitBox.Expansion.Both, 0.05, Material.Type.Lead);
      var minus = new Port("-");
      minus.Set(Port.Type.Lug, new SCNVector3(0, -0.45f, 0), new SCNVector3(0, -0.5f, 0), 0.25,
        HitBox.Expansion.Both, HitBox.Expansion.Both, HitBox.Expansion.Both, 0.05, Material.Type.Lead);
      SetPorts(new[] { plus, minus });
    }

    /// <summary>
    /// The fraction of the voltage given at the fraction x of charge left.
    /// </summary>
    protected virtual double y(double x) => x;

    /// <summary>
    /// Gives the part the material kept in the cache for the key, made the first time it is
    /// asked for.
    /// </summary>
    protected void UpdateMaterial(Cache<int, SCNMaterial> cache, double key)
    {
      var k = (int)Math.Round(key * 1000);
      var m = cache[k];
      if (m == null)
      {
        m = SCNMaterial.Create();
        m.Diffuse.Contents = UIColor.Gray;
        cache[k] = m;
      }
      if (GeometryNode.Geometry != null)
      {
        GeometryNode.Geometry.FirstMaterial = m;
      }
    }
  }
}
