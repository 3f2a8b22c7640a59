/*
 * A sphere solid whose single radius rebuilds the shape when set.
 */
namespace Circuit2.Elements.Geometries
{
  using Mutators;
  using SceneKit;
  using System;
  using System.Runtime.CompilerServices;
  using Utilities;

  using static System.Math;

  public class SphereSolid : Solid
  {
    private double radius = Global.DefaultSizeMM;
    [Inspector(Min = 1e-3, Max = 10000, Units = "mm")]
    public double Radius { get => radius; [MethodImpl(MethodImplOptions.NoInlining)] set { radius = value; UpdateGeometry(); } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Mutate(Random random)
    {
      // The cubed draw skews the new radius toward the low end of ScaleRand's range.
      Radius = Utilities.ScaleRand(1e-1, 100, Pow(random.NextDouble(), 3));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SphereSolid() : base()
    {
    }
  }
}
