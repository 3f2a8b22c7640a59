namespace Circuit2.Elements.Primitives
{
  using System.Runtime.CompilerServices;

  /// <summary>
  /// Element with no behaviour beyond what CircuitElement provides.
  /// </summary>
  public class Current : CircuitElement
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Current()
    {
    }
  }
}
