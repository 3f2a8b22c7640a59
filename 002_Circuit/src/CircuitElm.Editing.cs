using System;
using System.Drawing;

namespace Circuit
{
  /// <summary>
  /// What hit tests ask of an element: whether it takes touches, how far a point is from it.
  /// </summary>
  public abstract partial class CircuitElm
  {
    /// <summary>
    /// Whether hit tests consider the element at all.
    /// </summary>
    public bool IsChecked { get; set; } = true;

    /// <summary>
    /// Whether the element takes touches.
    /// </summary>
    public bool MouseHit { get; set; } = true;

    /// <summary>
    /// Whether the element is being moved with the keyboard, which makes its handles win hits.
    /// </summary>
    public bool IsManipulatedByKeyboard { get; set; }

    /// <summary>
    /// Whether p falls on one of the element's editing handles: its end points.
    /// </summary>
    public bool EditHit(bool themeEditable, PointF p) => GetEditHit(themeEditable, p).HasValue;

    /// <summary>
    /// The editing handle at p: 0 for point1, 1 for point2, null for none.
    /// </summary>
    public int? GetEditHit(bool themeEditable, PointF p)
    {
      if (p.Distance(point1) <= CurrentDotSpacing / 2)
        return 0;
      if (p.Distance(point2) <= CurrentDotSpacing / 2)
        return 1;
      return null;
    }

    /// <summary>
    /// The squared distance from p to the segment from point1 to point2.
    /// </summary>
    public double GetFirstDistanceSq(PointF p)
    {
      double ax = point1.X, ay = point1.Y, bx = point2.X - ax, by = point2.Y - ay;
      double len2 = bx * bx + by * by;
      double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - ax) * bx + (p.Y - ay) * by) / len2));
      double dx = p.X - (ax + t * bx), dy = p.Y - (ay + t * by);
      return dx * dx + dy * dy;
    }

    /// <summary>
    /// Whether p falls inside the element's box.
    /// </summary>
    public bool TestPointSelect(PointF p) => boundingBox.Contains((int)Math.Round(p.X), (int)Math.Round(p.Y));

    /// <summary>
    /// Works the element's points out again from its end points, as after they moved.
    /// </summary>
    public void SetPoints()
    {
      SetPoints(point1.X, point1.Y, point2.X, point2.Y);
    }

    /// <summary>
    /// Whether the element's handles show, and whether its post handle was picked, as a
    /// command-tap on it does.
    /// </summary>
    public bool DrawHandles { get; set; }

    public bool IsPostHandleSelected { get; set; }

    /// <summary>
    /// The element's info lines, one under another below its box.
    /// </summary>
    public void drawInfo(CrossGraphics.IGraphics g)
    {
      var y = boundingBox.Bottom;
      foreach (var line in Infos)
      {
        if (line == null)
          continue;
        y += 12;
        g.DrawString(line, boundingBox.Left, y);
      }
    }

    /// <summary>
    /// Lets go of hardware the element drives, such as audio.
    /// </summary>
    public virtual void DisableHardware()
    {
    }
  }

  public static class PointFExtensions
  {
    public static float Distance(this PointF p, CircuitPoint q) => (float)Math.Sqrt((p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y));
  }
}
