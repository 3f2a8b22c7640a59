using System;
using CrossGraphics;

namespace Circuit
{
  /// <summary>
  /// Shapes the element symbols are made of, placed along the element and across it, in units.
  /// </summary>
  public abstract partial class CircuitElm
  {
    /// <summary>
    /// A closed shape through points given along the element and across it, in pairs.
    /// </summary>
    protected Polygon SymbolPolygon(params double[] alongAcross)
    {
      var poly = new Polygon();
      for (int i = 0; i + 1 < alongAcross.Length; i += 2)
      {
        var p = InterpolateSpiral(alongAcross[i], alongAcross[i + 1]);
        poly.addPoint(p.X, p.Y);
      }
      return poly;
    }

    /// <summary>
    /// A line from one point to another, each given along the element and across it.
    /// </summary>
    protected void SymbolLine(IGraphics g, double along1, double across1, double along2, double across2) =>
      g.DrawLine(InterpolateSpiral(along1, across1), InterpolateSpiral(along2, across2));

    /// <summary>
    /// The part of an arc about a point along the element, from one angle to another, in
    /// degrees from the element's direction, as points along and across it.
    /// </summary>
    protected static double[] ArcPoints(double along, double across, double r, double from, double to, int n)
    {
      var pts = new double[2 * (n + 1)];
      for (int i = 0; i <= n; i++)
      {
        double a = (from + (to - from) * i / n) * Math.PI / 180;
        pts[2 * i] = along + r * Math.Cos(a);
        pts[2 * i + 1] = across + r * Math.Sin(a);
      }
      return pts;
    }
  }
}
