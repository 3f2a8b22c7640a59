/*
 * A plain diode with a colourable body. The geometry comes from a static cache of one glass
 * cylinder, and the material follows the fill colour whenever that colour is not dark.
 */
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
    public override string WikipediaUrl { [MethodImpl(MethodImplOptions.NoInlining)] get { return "https://en.wikipedia.org/wiki/Diode"; } }

    private UIColor color = StandardColors.DarkRed;
    public UIColor Color { get => color; [MethodImpl(MethodImplOptions.NoInlining)] set { if (SetProperty(ref color, value)) InvalidateMaterial(); } }
    public override bool PortsTurnToWire { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Diode() : base()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Mutate(Random random)
    {
      // A diode of another colour.
      Color = UIColor.FromHSBA(random.NextDouble(), 0.8, 0.6, 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateGeometry()
    {
      // The shape comes from the shared cache; the configure callback does nothing.
      Geometries.Update((f) => {}, geometries);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateMaterial()
    {
      // The element's own colour is used when the fill colour's lightness rounds to 0. Otherwise
      // the fill colour is used.
      var color = MathX.Round(WaterColor.Lightness) == 0 ? this.color : WaterColor;
      Geometries.SetColor(color);
    }

    /// <summary>
    /// A single cache shared by every diode, built once in the static constructor.
    /// </summary>
    private static readonly Cache<int, SCNGeometry> geometries;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static Diode()
    {
      // The body: a glass cylinder 2 mm across and 4 mm long.
      geometries = new Cache<int, SCNGeometry>(k => SCNCylinder.Create(1 * Global.mm, 4 * Global.mm));
    }
  }
}
