namespace Circuit2.Elements.Primitives
{
  using System.Runtime.CompilerServices;
  using SceneKit;

  /// <summary>
  /// Element with no behaviour beyond what CircuitElement provides.
  /// </summary>
  public class Current : CircuitElement
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Current()
    {
      // Its two ends, the current entering at the first and leaving at the second.
      SetPorts(new[] { new Port(0, 0.5, 0), new Port(0, -0.5, 0) });
    }
  }
}
