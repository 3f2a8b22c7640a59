namespace Circuit2.Elements.Geometries
{
  using Newtonsoft.Json;
  using SceneKit;
  using System;
  using System.IO;
  using System.Runtime.CompilerServices;
  using Graph3D.Vrml;
  using ModelIO;
  using Utilities;
  using GLKit;

  /// <summary>
  /// Geometry loaded from a file; the scale defaults to 1, so an unscaled import keeps its file
  /// dimensions.
  /// </summary>
  public class ImportedGeometry : GeometryBase
  {
    private FileData file;
    public FileData File
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { }
    }

    private double scale = 1;
    public double Scale {[MethodImpl(MethodImplOptions.NoInlining)] set {} }

    private bool helloChatRoom = false;
    public bool HelloChatRoom {[MethodImpl(MethodImplOptions.NoInlining)] set { } }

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
