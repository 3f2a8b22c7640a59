/*
 * A box solid whose four dimensions each rebuild the shape as soon as they are set. Mutate changes
 * exactly one of them to a random size.
 */
namespace Circuit2.Elements.Geometries
{
  using Mutators;
  using Newtonsoft.Json;
  using SceneKit;
  using System;
  using System.Runtime.CompilerServices;
  using Utilities;

  public class BoxSolid : Solid
  {
    private double width = Global.DefaultSizeMM;
    [Inspector(Min = 1e-3, Max = 10000, Units = "mm")]
    public double Width { get => width; [MethodImpl(MethodImplOptions.NoInlining)] set { width = value; UpdateGeometry(); } }

    private double height = Global.DefaultSizeMM;
    [Inspector(Min = 1e-3, Max = 10000, Units = "mm")]
    public double Height { get => height; [MethodImpl(MethodImplOptions.NoInlining)] set { height = value; UpdateGeometry(); } }

    private double depth = Global.DefaultSizeMM;
    [Inspector(Min = 1e-3, Max = 10000, Units = "mm")]
    public double Depth { get => depth; [MethodImpl(MethodImplOptions.NoInlining)] set { depth = value; UpdateGeometry(); } }

    private double chamfer = Global.DefaultSizeMM/5;
    [Inspector(Min = 0, Max = 10000, Units = "mm")]
    public double ChamferRadius { get => chamfer; [MethodImpl(MethodImplOptions.NoInlining)] set { chamfer = value; UpdateGeometry(); } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Mutate(Random random)
    {
      var mutation = random.NextDouble();
      // A uniform draw picks the dimension: width with probability 0.5, height 0.45, depth 0.049
      // and chamfer 0.001. Cubing the second draw skews it toward 0 before ScaleRand maps it into
      // its range.
      if (mutation < 0.500) { Width  = Utilities.ScaleRand(1e-1, 100, Math.Pow(random.NextDouble(), 3)); return; }
      if (mutation < 0.950) { Height = Utilities.ScaleRand(1e-1, 100, Math.Pow(random.NextDouble(), 3)); return; }
      if (mutation < 0.999) { Depth  = Utilities.ScaleRand(1e-1, 100, Math.Pow(random.NextDouble(), 3)); return; }
                              ChamferRadius = Utilities.ScaleRand(1e-3, 100, Math.Pow(random.NextDouble(), 3));
    }

    /// <summary>
    /// Field initializers run before Solid's constructor, so the UpdateGeometry call there already
    /// sees the default sizes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public BoxSolid() : base()
    {
    }
  }
}
