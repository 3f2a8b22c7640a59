/*
 * A cylinder solid whose radius and length each rebuild the shape when set.
 */
namespace Circuit2.Elements.Geometries
{
  using Mutators;
  using Newtonsoft.Json;
  using SceneKit;
  using System;
  using System.Runtime.CompilerServices;
  using Utilities;

  using static System.Math;

  public class CylinderSolid : Solid
  {
    private double radius = Global.DefaultSizeMM;
    [Inspector(Min = 1e-3, Max = 10000, Units = "mm")]
    public double Radius { get => radius; [MethodImpl(MethodImplOptions.NoInlining)] set { radius = value; UpdateGeometry(); } }

    private double length = Global.DefaultSizeMM;
    [Inspector(Min = 1e-3, Max = 10000, Units = "mm")]
    public double Length { get => length; [MethodImpl(MethodImplOptions.NoInlining)] set { length = value; UpdateGeometry(); } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Mutate(Random random)
    {
      // An even chance picks whether the radius or the length changes. The cubed draw is skewed
      // toward the low end of ScaleRand's range.
      if (random.NextDouble() < 0.5) Radius = Utilities.ScaleRand(1e-1, 100, Pow(random.NextDouble(), 3));
                                else Length = Utilities.ScaleRand(1e-1, 100, Pow(random.NextDouble(), 3));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CylinderSolid() : base()
    {
    }
  }
}
