namespace Circuit2.Elements.Geometries
{
  using SceneKit;
  using System.Runtime.CompilerServices;
  using Utilities;

  /// <summary>
  /// Base for the primitive solids: a box, a cylinder or a sphere of their sizes, placed in the
  /// part by the geometry transform, in the colour and roughness set.
  /// </summary>
  public abstract class Solid : GeometryBase
  {
    private SCNMatrix4 geometryTransform = SCNMatrix4.Identity;

    [InspectorIgnore]
    public SCNMatrix4 GeometryTransform
    {
      get => geometryTransform;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { geometryTransform = value; geometryNode.Transform = value; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected Solid() :base()
    {
      UpdateGeometry();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateGeometry()
    {
      geometry = this switch
      {
        BoxSolid b => SCNBox.Create(b.Width, b.Height, b.Depth, b.ChamferRadius),
        CylinderSolid c => SCNCylinder.Create(c.Radius, c.Length),
        SphereSolid s => SCNSphere.Create(s.Radius),
        _ => geometry,
      };
      geometryNode.Geometry = geometry;
      geometryNode.Transform = geometryTransform;
      UpdateMaterial();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateMaterial()
    {
      if (geometry == null) return;
      geometry.FirstMaterial.Diffuse.Contents = Color;
      geometry.FirstMaterial.Roughness.Contents = new Foundation.NSNumber(Roughness);
    }
  }
}
