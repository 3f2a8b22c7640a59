namespace Circuit2.Elements.Geometries
{
  using SceneKit;
  using System.Runtime.CompilerServices;
  using Utilities;

  /// <summary>
  /// Base for the primitive solids; the geometry transform setter and the geometry and material
  /// updates are no-ops here.
  /// </summary>
  public abstract class Solid : GeometryBase
  {
    [InspectorIgnore]
    public SCNMatrix4 GeometryTransform
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected Solid() :base()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateGeometry()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateMaterial()
    {
    }
  }
}
