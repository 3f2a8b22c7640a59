namespace Circuit2.Elements.Geometries
{
  using Newtonsoft.Json;
  using SceneKit;
  using System;
  using System.IO;
  using System.Runtime.CompilerServices;
  using Graph3D.Vrml;
  using Utilities;
  using Circuit2.FileFormats;

  /// <summary>
  /// Geometry loaded from a file; the scale defaults to 1, so an unscaled import keeps its file
  /// dimensions.
  /// </summary>
  public class ImportedGeometry : GeometryBase
  {
    private FileData file;
    public FileData File
    {
      get => file;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { file = value; UpdateGeometry(); }
    }

    private double scale = 1;
    public double Scale { get => scale; [MethodImpl(MethodImplOptions.NoInlining)] set { scale = value; UpdateGeometry(); } }

    private bool helloChatRoom = false;
    public bool HelloChatRoom { get => helloChatRoom; [MethodImpl(MethodImplOptions.NoInlining)] set { helloChatRoom = value; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ImportedGeometry() : base()
    {
    }

    /// <summary>
    /// The random seeded constructor does nothing with its argument, so instances built this way
    /// match the default constructor.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ImportedGeometry(Random random) : base()
    {
    }

    /// <summary>
    /// A VRML model (.wrl, .vrml) becomes its nodes, at the part's scale. A SceneKit scene (.scn)
    /// has no reader here and shows nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateGeometry()
    {
      foreach (var n in GeometryNode.ChildNodes)
      {
        n.RemoveFromParentNode();
      }
      if (file?.Bytes == null || (file.Extension != "wrl" && file.Extension != "vrml"))
      {
        return;
      }
      var node = VrmlConverter.ToNode(VrmlScene.Parse(System.Text.Encoding.UTF8.GetString(file.Bytes)));
      node.Scale = node.Scale * (float)scale;
      GeometryNode.AddChildNode(node);
      UpdateMaterial();
    }

    /// <summary>
    /// The model keeps its own colours; it takes the part's roughness.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateMaterial()
    {
      foreach (var m in GeometryNode.GetAllMaterials())
      {
        m.Roughness.Contents = new Foundation.NSNumber(Roughness);
      }
    }
  }
}
