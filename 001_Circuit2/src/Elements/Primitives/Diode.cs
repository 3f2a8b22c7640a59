namespace Circuit2.Elements.Primitives
{
  using Newtonsoft.Json;
  using OpenTK;
  using SceneKit;
  using System;
  using System.Runtime.CompilerServices;
  using UIKit;
  using Utilities;

  public class Diode : DiodeBase, IHasColor
  {
    public override string WikipediaUrl { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    private UIColor color = StandardColors.DarkRed;
    public UIColor Color { [MethodImpl(MethodImplOptions.NoInlining)] set { } }
    public override bool PortsTurnToWire { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Diode() : base()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Mutate(Random random)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateGeometry()
    {
      // Geometry comes from a static cache shared by all diodes, keyed by int.
      Geometries.Update((f) => {}, geometries);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateMaterial()
    {
      // When the water colour rounds to zero lightness the diode's own colour is used instead.
      var color = MathX.Round(WaterColor.Lightness) == 0 ? this.color : WaterColor;
      Geometries.SetColor(color);
    }

    private static readonly Cache<int, SCNGeometry> geometries;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static Diode()
    {
    }
  }
}
