using System;
using System.Collections.Generic;
using CrossGraphics;

namespace Circuit
{
  /// <summary>
  /// Drawing helpers the element files share: the moving current dots, the element's centre, the
  /// highlight and logic-block state.
  /// </summary>
  public abstract partial class CircuitElm
  {
    /// <summary>
    /// How far along the element the current dots have moved, in units of the dot spacing.
    /// </summary>
    protected double curcount;

    public virtual bool IsLogicBlock => false;

    /// <summary>
    /// Logic blocks always show their current dots.
    /// </summary>
    protected bool NeedLogicBlockDrawing => IsLogicBlock;

    public bool NeedsHighlight { get; set; }

    /// <summary>
    /// Number of points the user can drag to shape the element: its two ends.
    /// </summary>
    public virtual int ControlPointCount => 2;

    /// <summary>
    /// Elements whose shape derives further points from their ends work them out here.
    /// </summary>
    protected virtual void CalcOtherPointForPointPlacement()
    {
    }

    /// <summary>
    /// Whether the element sits inside a subcircuit rather than in the circuit the user sees.
    /// </summary>
    protected bool isInternal() => Parent != null;

    /// <summary>
    /// The subcircuit an element belongs to, or null at the top.
    /// </summary>
    public CircuitElm Parent;

    /// <summary>
    /// An arrow head at b pointing away from a, of the given length and half width.
    /// </summary>
    protected static Polygon calcArrow(CircuitPoint a, CircuitPoint b, double al, double aw)
    {
      var poly = new Polygon();
      if (a == null || b == null)
        return poly;
      double adx = b.X - a.X, ady = b.Y - a.Y;
      double l = Math.Sqrt(adx * adx + ady * ady);
      if (l == 0)
        return poly;
      double ux = adx / l, uy = ady / l;
      poly.addPoint(b.X, b.Y);
      poly.addPoint((int)Math.Round(b.X - ux * al - uy * aw), (int)Math.Round(b.Y - uy * al + ux * aw));
      poly.addPoint((int)Math.Round(b.X - ux * al + uy * aw), (int)Math.Round(b.Y - uy * al - ux * aw));
      return poly;
    }

    protected static Polygon calcArrow(CircuitPoint a, CircuitPoint b) => calcArrow(a, b, 8, 4);

    protected void interpPoint(ref CircuitPoint a, ref CircuitPoint b, out CircuitPointD c, double f) => interpPoint(a, b, out c, f);

    protected void interpPoint(ref CircuitPoint a, ref CircuitPoint b, out CircuitPointD c, double f, double g) => interpPoint(a, b, out c, f, g);

    protected void interpPoint2(ref CircuitPoint a, ref CircuitPoint b, out CircuitPoint c, out CircuitPoint d, double f, double g)
    {
      c = new CircuitPoint();
      d = new CircuitPoint();
      interpPoint2(a, b, c, d, f, g);
    }

    /// <summary>
    /// The point a fraction f from a to b, moved g across the segment.
    /// </summary>
    protected CircuitPoint interpolate(ref CircuitPoint a, ref CircuitPoint b, double f, double g)
    {
      var c = new CircuitPoint();
      interpPoint(a, b, c, f, g / Math.Max(dn, 1));
      return c;
    }

    /// <summary>
    /// Lines from each end to its inner point.
    /// </summary>
    protected static void interpPoint2Line(IGraphics g, ref CircuitPoint a, ref CircuitPoint b, ref CircuitPoint c, ref CircuitPoint d)
    {
      g.DrawLine(a, c);
      g.DrawLine(b, d);
    }

    /// <summary>
    /// The box of the segment from a to b, grown by w on every side.
    /// </summary>
    protected void setBbox(ref CircuitPoint a, ref CircuitPoint b, double w) => setBbox(a, b, w);

    /// <summary>
    /// The box of the segment alone, without room for the voltage text.
    /// </summary>
    protected void setBboxNoVoltExt(ref CircuitPoint a, ref CircuitPoint b, double w) => setBbox(a, b, Math.Max(w, 0));

    protected void drawCenteredText(IGraphics g, string s, double px, double py, bool cx) => drawCenteredText(g, s, (int)Math.Round(px), (int)Math.Round(py), cx);

    /// <summary>
    /// The middle of the element, where a circle of the given size is drawn.
    /// </summary>
    protected void CircleCenterF(out CircuitPointD center, double size) => interpPoint(point1, point2, out center, .5);

    /// <summary>
    /// The leads, each drawn from its post to the given point.
    /// </summary>
    protected void draw2Leads(IGraphics g, CircuitPointD to)
    {
      g.DrawLine(new CircuitPointD(point1), to);
      g.DrawLine(new CircuitPointD(point2), to);
    }

    /// <summary>
    /// Where the posts are drawn, for elements that place them themselves.
    /// </summary>
    protected CircuitPoint[] PostPosition { get => _postPosition ?? new[] { point1, point2 }; set => _postPosition = value; }

    CircuitPoint[] _postPosition;

    protected static double distance(CircuitPoint a, CircuitPoint b) => Math.Sqrt((double)(a.X - b.X) * (a.X - b.X) + (double)(a.Y - b.Y) * (a.Y - b.Y));

    /// <summary>
    /// The point a distance along from point1 towards point2 and across by offset, as the
    /// zigzag of a resistor is laid out.
    /// </summary>
    protected CircuitPoint InterpolateSpiral(double along, double across)
    {
      double len = distance(point1, point2);
      if (len == 0)
        return new CircuitPoint(point1);
      double ux = (point2.X - point1.X) / len, uy = (point2.Y - point1.Y) / len;
      return new CircuitPoint((int)Math.Round(point1.X + ux * along - uy * across), (int)Math.Round(point1.Y + uy * along + ux * across));
    }

    protected CircuitPoint InterpolateSpiral(double along) => InterpolateSpiral(along, 0);

    /// <summary>
    /// The element's size in grid steps, for elements drawn as boxes; 0 across a line.
    /// </summary>
    protected int SizeWidth { get; set; }
    protected int SizeHeight { get; set; }

    [Flags]
    protected enum ViewFlags
    {
      None = 0,
      Voltage = 1
    }

    /// <summary>
    /// What the element shows beside its symbol: its values with their units.
    /// </summary>
    protected ViewFlags viewFlags = ViewFlags.Voltage;

    /// <summary>
    /// The colour of the element's lines.
    /// </summary>
    protected Color ElementPen => CirSim.whiteColor;

    protected static CircuitPoint[] newPointArray(int n)
    {
      var a = new CircuitPoint[n];
      for (int i = 0; i != n; i++)
        a[i] = new CircuitPoint();
      return a;
    }

    protected CircuitPoint topRight => new CircuitPoint(boundingBox.Right, boundingBox.Top);

    protected static CircuitPoint interpPoint(CircuitPoint a, CircuitPoint b, double f)
    {
      var c = new CircuitPoint();
      interpPoint(a, b, c, f);
      return c;
    }

    protected static CircuitPoint interpPoint(CircuitPoint a, CircuitPoint b, double f, double g)
    {
      var c = new CircuitPoint();
      interpPoint(a, b, c, f, g);
      return c;
    }

    protected static string VoltageText(string label, double v) => label + " = " + getVoltageText(v);

    protected static string FrequencyText(string label, double f) => label + " = " + getUnitText(f, "Hz");

    protected static CircuitPoint interpPoint(double ax, double ay, double bx, double by, double f) =>
      new CircuitPoint((int)Math.Floor(ax + f * (bx - ax)), (int)Math.Floor(ay + f * (by - ay)));

    protected static void interpPoint(CircuitPoint a, CircuitPoint b, out CircuitPoint c, out CircuitPoint d, double f)
    {
      c = new CircuitPoint(a);
      d = interpPoint(a, b, f);
    }

    /// <summary>
    /// An arrow from a to b: its head, the two ends of its shaft and its middle.
    /// </summary>
    protected void CalcArrow(CircuitPoint a, CircuitPoint b, out Polygon arrow, out CircuitPoint shaft1, out CircuitPoint shaft2, out CircuitPoint center)
    {
      center = interpPoint(a, b, .5);
      shaft1 = interpPoint(a, b, .5 - 8 / Math.Max(dn, 1));
      shaft2 = interpPoint(a, b, .5 + 8 / Math.Max(dn, 1));
      arrow = calcArrow(a, shaft2, 8, 4);
    }

    protected void DrawArrow(IGraphics g, Polygon arrow, CircuitPoint shaft1, CircuitPoint shaft2)
    {
      g.DrawLine(shaft1, shaft2);
      g.FillPolygon(arrow);
    }

    /// <summary>
    /// The grid positions from a to b, in pairs marking the ends of each segment between them.
    /// </summary>
    protected static List<double> DivideIntoComponents(int a, int b, int step)
    {
      var list = new List<double>();
      if (step <= 0)
        return list;
      for (int p = Math.Min(a, b); p + step <= Math.Max(a, b); p += step)
      {
        list.Add(p);
        list.Add(p + step);
      }
      return list;
    }

    /// <summary>
    /// One of the two points where circles about c1 and c2 meet; c1 itself when they do not.
    /// </summary>
    protected static CircuitPoint circleIntersection(CircuitPoint c1, double r1, CircuitPoint c2, double r2)
    {
      double d = distance(c1, c2);
      if (d == 0 || d > r1 + r2 || d < Math.Abs(r1 - r2))
        return new CircuitPoint(c1);
      double a = (r1 * r1 - r2 * r2 + d * d) / (2 * d), h = Math.Sqrt(Math.Max(0, r1 * r1 - a * a));
      double mx = c1.X + a * (c2.X - c1.X) / d, my = c1.Y + a * (c2.Y - c1.Y) / d;
      return new CircuitPoint(mx - h * (c2.Y - c1.Y) / d, my + h * (c2.X - c1.X) / d);
    }

    protected void drawPost(IGraphics g, CircuitPoint p) => drawPost(g, p.X, p.Y, true, false);

    /// <summary>
    /// Grows the box to take in the points.
    /// </summary>
    protected void expandBbox(CircuitPoint[] points)
    {
      foreach (var p in points)
        adjustBbox(p, p);
    }

    /// <summary>
    /// Swaps the sides an element draws its parts on.
    /// </summary>
    protected const int FLAG_SWAP = 1 << 10;

    /// <summary>
    /// Half the height of an element's symbol.
    /// </summary>
    public const int hs = 8;

    protected void interpPoint(CircuitPoint a, CircuitPoint b, out CircuitPoint c, double f, double g)
    {
      interpPoint(a, b, out CircuitPointD d, f, g);
      c = new CircuitPoint(d.X, d.Y);
    }

    /// <summary>
    /// The point a fraction f along the element; a point given already is itself.
    /// </summary>
    protected CircuitPoint Interpolate(double f) => interpPoint(point1, point2, f);

    protected static CircuitPoint Interpolate(CircuitPoint p) => p;

    /// <summary>
    /// The colour to draw with: the selection's when the element is selected.
    /// </summary>
    protected Color SelectColor(Color c) => Selected ? CirSim.selectColor : c;

    protected static void drawThickLine(IGraphics g, Color c, CircuitPoint a, CircuitPoint b) => g.DrawThickLine(c, a, b);

    /// <summary>
    /// Colours a lead by the voltage of post n.
    /// </summary>
    protected void adjustLeadVoltage(int n)
    {
      if (volts != null && n < volts.Length)
        lastLeadVoltage = volts[n];
    }

    protected double lastLeadVoltage;

    /// <summary>
    /// The current's dots along the element.
    /// </summary>
    protected void draw_current(IGraphics g)
    {
      updateDotCount();
      drawDots(g, point1, point2, curcount);
    }

    /// <summary>
    /// A plus mark at the positive end, at b or, swapped, at a.
    /// </summary>
    protected void drawPolarity(IGraphics g, CircuitPoint a, CircuitPoint b, CircuitPoint end, bool swap)
    {
      var p = swap ? a : b;
      g.DrawLine(p.X - 4, p.Y - 8, p.X + 4, p.Y - 8);
      g.DrawLine(p.X, p.Y - 12, p.X, p.Y - 4);
    }

    public CircuitPoint GetCenter() => new CircuitPoint((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2);

    /// <summary>
    /// The element itself when it is a T, else null.
    /// </summary>
    public T GetImplementing<T>() where T : class => this as T;

    /// <summary>
    /// A dot speed held at least at the given floor.
    /// </summary>
    protected static double CapSpeed(double speed, double floor) => Math.Max(speed, floor);

    /// <summary>
    /// Moves a dot count on by the current flowing now, scaled by the circuit's current speed,
    /// and keeps it within one dot spacing.
    /// </summary>
    protected double updateDotCount(double cur, double cc)
    {
      if (Circuit == null || Circuit.stoppedUi)
        return cc;
      double cadd = cur * Circuit.currentSpeed * 100;
      cadd %= CurrentDotSpacing;
      cc += cadd;
      return cc % CurrentDotSpacing;
    }

    /// <summary>
    /// Dots every CurrentDotSpacing along pa to pb, shifted by pos.
    /// </summary>
    protected void drawDots(IGraphics g, CircuitPoint pa, CircuitPoint pb, double pos)
    {
      if (Circuit == null || Circuit.stoppedUi || pos == 0)
        return;
      double dx = pb.X - pa.X, dy = pb.Y - pa.Y;
      double dn = Math.Sqrt(dx * dx + dy * dy);
      int ds = CurrentDotSpacing;
      pos %= ds;
      if (pos < 0)
        pos += ds;
      for (double di = pos; di < dn; di += ds)
        FillCircle(g, (int)(pa.X + di * dx / dn), (int)(pa.Y + di * dy / dn), (int)CurrentDotRadius);
    }
  }

  /// <summary>
  /// A drag handle on one end of an element, which stands for the element under the mouse while
  /// that end is moved.
  /// </summary>
  public interface CircuitElmHandle
  {
  }

  /// <summary>
  /// The handles of all selected elements, moved together.
  /// </summary>
  public interface CircuitElmHandles
  {
  }

  /// <summary>
  /// Draws the library's own shapes (circuit points) with the primitives of a graphics context.
  /// </summary>
  public static class NumberExtensions
  {
    public static int Round(this double v) => (int)Math.Round(v);

    public static int Constrain(this int v, int min, int max) => Math.Max(min, Math.Min(max, v));
  }

  public static class GraphicsExtensions
  {
    /// <summary>
    /// Text with its left end at (x, y), or centred on x.
    /// </summary>
    public static void DrawLeftText(this IGraphics g, string s, double x, double y) => g.DrawString(s, (float)x, (float)y);
    public static void DrawCenterText(this IGraphics g, string s, double x, double y) => g.DrawString(s, (float)(x - g.MeasureString(s).x / 2), (float)y);

    public static void DrawCircleStandard(this IGraphics g, Color c, CircuitPointD center, double r)
    {
      g.SetColor(c);
      g.DrawOval(center.X - r, center.Y - r, 2 * r, 2 * r);
    }

    public static void FillPolygon(this IGraphics g, params CircuitPoint[] points)
    {
      var poly = new Polygon();
      foreach (var p in points)
        poly.addPoint(p.X, p.Y);
      g.FillPolygon(poly);
    }

    public static void FillPolygon(this IGraphics g, Color c, CircuitPoint[] points)
    {
      g.SetColor(c);
      g.FillPolygon(points);
    }

    public static void Draw(this IGraphics g, IImage image, ErcRectangle rect)
    {
      if (image != null)
        g.DrawRect(rect.X, rect.Y, rect.Width, rect.Height);
    }

    public static void DrawArc(this IGraphics g, CircuitPoint center, double radius, double startAngle, double endAngle) => g.DrawArc(center.X, center.Y, radius, startAngle, endAngle);

    public static void DrawArc(this IGraphics g, Color c, double width, double x, double y, double w, double h, double startAngle, double endAngle)
    {
      g.SetColor(c);
      g.LineWidth = width;
      g.DrawArc(x + w / 2, y + h / 2, Math.Min(w, h) / 2, startAngle, endAngle);
    }

    public static void DrawCircle(this IGraphics g, Color c, CircuitPoint center, double r)
    {
      g.SetColor(c);
      g.DrawCircle(center, r);
    }

    public static void FillCircle(this IGraphics g, Color c, CircuitPoint center, double r)
    {
      g.SetColor(c);
      g.FillCircle(center, r);
    }

    /// <summary>
    /// A regular polygon of the given number of sides and size about a centre.
    /// </summary>
    public static void DrawPolygon(this IGraphics g, CircuitPoint center, int sides, double size, ClosePath close, Color c, FillMode fill)
    {
      var poly = new Polygon();
      for (int i = 0; i != sides; i++)
        poly.addPoint((int)Math.Round(center.X + size / 2 * Math.Cos(2 * Math.PI * i / sides)), (int)Math.Round(center.Y + size / 2 * Math.Sin(2 * Math.PI * i / sides)));
      g.SetColor(c);
      if (fill == FillMode.Solid)
        g.FillPolygon(poly);
      else
        g.DrawPolygon(poly);
    }

    public static void DrawPolyline(this IGraphics g, Color c, double width, params CircuitPoint[] points)
    {
      g.SetColor(c);
      g.LineWidth = width;
      for (int i = 1; i < points.Length; i++)
        g.DrawLine(points[i - 1], points[i]);
    }

    public static void DrawCircle(this IGraphics g, Color c, double width, int cx, int cy, int r)
    {
      g.SetColor(c);
      g.LineWidth = width;
      g.DrawOval(cx - r, cy - r, 2 * r, 2 * r);
    }

    public static void DrawPolygon(this IGraphics g, Color c, double width, bool fill, float dash, Polygon poly)
    {
      g.SetColor(c);
      g.LineWidth = width;
      if (fill)
        g.FillPolygon(poly);
      else
        g.DrawPolygon(poly);
    }

    public static void DrawLeftText(this IGraphics g, string s, CircuitPoint p) => g.DrawString(s, p.X, p.Y);

    public static void DrawLeftText(this IGraphics g, string s, CircuitPoint p, int dy) => g.DrawString(s, p.X, p.Y + dy);

    public static void DrawLine(this IGraphics g, CircuitPoint a, CircuitPoint b) => g.DrawLine(a.X, a.Y, b.X, b.Y);

    public static void DrawLine(this IGraphics g, Color c, CircuitPoint a, CircuitPoint b)
    {
      g.SetColor(c);
      g.DrawLine(a, b);
    }

    public static void DrawLine(this IGraphics g, Color c, int x1, int y1, int x2, int y2)
    {
      g.SetColor(c);
      g.DrawLine(x1, y1, x2, y2);
    }

    /// <summary>
    /// A line twice the width of the pen.
    /// </summary>
    public static void DrawThickLine(this IGraphics g, Color c, CircuitPoint a, CircuitPoint b)
    {
      var w = g.LineWidth;
      g.LineWidth = w * 2;
      g.DrawLine(c, a, b);
      g.LineWidth = w;
    }

    public static void DrawLine(this IGraphics g, CircuitPointD a, CircuitPointD b) => g.DrawLine(a.X, a.Y, b.X, b.Y);

    public static void DrawString(this IGraphics g, string s, CircuitPoint p) => g.DrawString(s, p.X, p.Y);

    public static void DrawCircle(this IGraphics g, CircuitPoint c, double r) => g.DrawOval(c.X - r, c.Y - r, 2 * r, 2 * r);

    public static void FillCircle(this IGraphics g, CircuitPoint c, double r) => g.FillOval(c.X - r, c.Y - r, 2 * r, 2 * r);
  }
}
