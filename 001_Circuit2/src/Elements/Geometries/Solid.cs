namespace Circuit2.Elements.Geometries
{
  using System.Linq;
  using Newtonsoft.Json;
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

    /// <summary>
    /// Where the solid's ports are. It has none of its own: each is one an importer gave it for a
    /// joint, saved with it so that the joint finds it again.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    SCNVector3[] PortPositions
    {
      get => Ports.Count == 0 ? null : Ports.Select(p => p.Position).ToArray();
      set { foreach (var p in value) Ports.Add(new Port(p.X, p.Y, p.Z)); }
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
