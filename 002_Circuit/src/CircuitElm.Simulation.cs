using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Circuit.Elements;

namespace Circuit
{
  /// <summary>
  /// What an element tells the simulator about itself: its posts and nodes, its voltage sources,
  /// how its posts connect, its dump line, and the texts of its info lines.
  /// </summary>
  public abstract partial class CircuitElm
  {
    static readonly CultureInfo DumpCulture = CultureInfo.InvariantCulture;

    protected CircuitElm() : this(null, 0, 0, 0, 0, 0)
    {
    }

    /// <summary>
    /// Places an element that was made without a circuit, as a dump's constructor does after the
    /// element's own constructor.
    /// </summary>
    protected void Place(CirSim csim, int xa, int ya, int xb, int yb, int f)
    {
      Circuit = csim;
      Simulation = csim;
      _flags = f;
      SetPoints(xa, ya, xb, yb);
      point1.X = xa; point1.Y = ya; point2.X = xb; point2.Y = yb;
      pins = null;
      allocNodes();
    }

    #region Posts and nodes

    /// <summary>
    /// Number of posts; a simple element has two, at point1 and point2.
    /// </summary>
    public virtual int NPostCount => 2;

    /// <summary>
    /// Where post i sits. Post 0 is point1 and every other post of a simple element is point2.
    /// </summary>
    public virtual CircuitPoint Post(int i) => i == 0 ? point1 : point2;

    /// <summary>
    /// Nodes the element needs beyond its posts, numbered after them.
    /// </summary>
    public virtual int GetInternalNodeCount() => 0;

    /// <summary>
    /// Number of voltage sources the element stamps; each gets a row of its own.
    /// </summary>
    public virtual int TotalExtVoltageSources => 0;

    /// <summary>
    /// A one-post source whose other side is ground.
    /// </summary>
    public virtual bool IsRail => false;

    /// <summary>
    /// A source that drives the circuit by itself (voltage, current, rails).
    /// </summary>
    public virtual bool IsIndependentSource => false;

    /// <summary>
    /// Whether post n is tied to ground inside the element, as a rail or a chip's output is.
    /// </summary>
    public virtual bool HasGroundConnection(int n) => false;

    /// <summary>
    /// Whether current can pass between posts n1 and n2 through the element.
    /// </summary>
    public virtual bool GetConnection(int n1, int n2) => true;

    public bool IsSamePosition(int px, int py, int postIndex)
    {
      var p = Post(postIndex);
      return p != null && p.X == px && p.Y == py;
    }

    public bool HasNode(int n) => nodes != null && Array.IndexOf(nodes, n, 0, Math.Min(NPostCount, nodes.Length)) >= 0;

    public string GetDescriptionForHasNode(int n) => ElementTypeName + " (" + x + "," + y + ")";

    /// <summary>
    /// Forgets the node numbers of the last analysis.
    /// </summary>
    public void ClearLinks()
    {
      if (nodes != null)
        Array.Clear(nodes, 0, nodes.Length);
    }

    /// <summary>
    /// Elements this one reads while it is stamped, as a dependent subcircuit does.
    /// </summary>
    public readonly List<CircuitElm> ReferElms = new List<CircuitElm>();

    public string subcircuitName;

    public double getPostVoltage(int i) => volts[i];

    /// <summary>
    /// One pin for each post; a chip builds its own.
    /// </summary>
    protected ChipElm.Pin[] pins;

    protected virtual void CreatePins()
    {
      pins = new ChipElm.Pin[NPostCount];
      for (int i = 0; i != pins.Length; i++)
        pins[i] = new ChipElm.Pin(i, -1, "");
    }

    void BindPins()
    {
      if (pins == null)
        CreatePins();
      for (int i = 0; i != pins.Length; i++)
      {
        pins[i].elm = this;
        pins[i].index = i;
      }
    }

    #endregion

    #region Values

    public virtual double getCurrent() => current;

    public virtual double getVoltageDiff() => volts[0] - volts[1];

    public virtual double getPower() => getVoltageDiff() * current;

    /// <summary>
    /// The phase of a waveform source, which decides which of two overlapping sources a touch
    /// hits; 0 for every other element.
    /// </summary>
    public double phaseShift;

    /// <summary>
    /// Power worked out by elements that know it better than V·I (a fuse, a crystal).
    /// </summary>
    protected double power;

    #endregion

    #region Dump

    /// <summary>
    /// The dump line: type code, the two end points, the flags, then the element's own values.
    /// </summary>
    public virtual string dump()
    {
      var id = GetTypeId();
      var code = id < 127 && char.IsLetter((char)id) ? ((char)id).ToString() : id.ToString(DumpCulture);
      return code + " " + x + " " + y + " " + x2 + " " + y2 + " " + _flags;
    }

    protected static string dumpValue(double v) => v.ToString("R", DumpCulture);

    /// <summary>
    /// Text as one dump token, escaped so it stays one token on one line: a backslash is written \\, a space \s, a tab \t, a line break
    /// \n (and \r), and empty text \0.
    /// </summary>
    protected static string dumpText(string s)
    {
      if (string.IsNullOrEmpty(s))
        return "\\0";
      var sb = new System.Text.StringBuilder(s.Length);
      foreach (char ch in s)
        switch (ch)
        {
          case '\\': sb.Append("\\\\"); break;
          case ' ': sb.Append("\\s"); break;
          case '\t': sb.Append("\\t"); break;
          case '\n': sb.Append("\\n"); break;
          case '\r': sb.Append("\\r"); break;
          default: sb.Append(ch); break;
        }
      return sb.ToString();
    }

    /// <summary>
    /// Reads back what <see cref="dumpText"/> wrote.
    /// </summary>
    protected static string undumpText(string s)
    {
      if (s == null || s == "\\0")
        return "";
      var sb = new System.Text.StringBuilder(s.Length);
      for (int i = 0; i < s.Length; i++)
      {
        char ch = s[i];
        if (ch != '\\' || i + 1 == s.Length)
        {
          sb.Append(ch);
          continue;
        }
        char e = s[++i];
        sb.Append(e == 's' ? ' ' : e == 't' ? '\t' : e == 'n' ? '\n' : e == 'r' ? '\r' : e);
      }
      return sb.ToString();
    }

    #endregion

    #region Editing

    /// <summary>
    /// Takes the edited value of entry n.
    /// </summary>
    public virtual void setEditValue(int n, EditInfo ei)
    {
    }

    /// <summary>
    /// The element's edit entries, in the order setEditValue numbers them; each entry's ValueIndex
    /// is its number there.
    /// </summary>
    public virtual IEnumerable<EditInfo> EditInfos => Enumerable.Empty<EditInfo>();

    /// <summary>
    /// Numbers the entries from 0 as this element's; a null stands for a number that takes no value.
    /// </summary>
    protected IEnumerable<EditInfo> Numbered(params EditInfo[] entries)
    {
      for (int n = 0; n < entries.Length; n++)
        if (entries[n] != null)
        {
          entries[n].ValueIndex = n;
          entries[n].Element = this;
          yield return entries[n];
        }
    }

    #endregion

    #region Info texts

    /// <summary>
    /// How many info lines an element may fill.
    /// </summary>
    public virtual int InfoLength => 10;

    public virtual void getScopeInfo(string[] arr) => getInfo(arr);

    public virtual void getMeterInfo(string[] arr) => getInfo(arr);

    /// <summary>
    /// Fills the current and the voltage across the element; returns the next free line.
    /// </summary>
    public int getBasicInfo(string[] arr)
    {
      arr[1] = "I = " + getCurrentDText(getCurrent());
      arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
      return 3;
    }

    public int getBasicInfo(string[] arr, int start)
    {
      arr[start] = "Vd = " + getVoltageDText(getVoltageDiff());
      return start + 1;
    }

    public static string getUnitText(double v, string u) => getUnitText(v, u, showFormat);

    public static string getShortUnitText(double v, string u) => getUnitText(v, u, shortFormat).Replace(" ", "");

    static string getUnitText(double v, string u, NumberFormat nf)
    {
      double va = Math.Abs(v);
      if (double.IsNaN(v) || double.IsInfinity(v))
        return v.ToString(DumpCulture) + " " + u;
      if (va < 1e-14)
        return "0 " + u;
      if (va < 1e-9)
        return nf.format(v * 1e12) + " p" + u;
      if (va < 1e-6)
        return nf.format(v * 1e9) + " n" + u;
      if (va < 1e-3)
        return nf.format(v * 1e6) + " " + CirSim.MuString + u;
      if (va < 1)
        return nf.format(v * 1e3) + " m" + u;
      if (va < 1e3)
        return nf.format(v) + " " + u;
      if (va < 1e6)
        return nf.format(v * 1e-3) + " k" + u;
      if (va < 1e9)
        return nf.format(v * 1e-6) + " M" + u;
      return nf.format(v * 1e-9) + " G" + u;
    }

    public static string getVoltageText(double v) => getUnitText(v, "V");

    public static string getVoltageText(double v, bool shortText) => shortText ? getShortUnitText(v, "V") : getUnitText(v, "V");

    public static string getVoltageDText(double v) => getUnitText(Math.Abs(v), "V");

    public static string getVoltageShortUnitText(double v, bool abs) => getShortUnitText(abs ? Math.Abs(v) : v, "V");

    public static string getCurrentText(double i) => getUnitText(i, "A");

    public static string getCurrentDText(double i) => getUnitText(Math.Abs(i), "A");

    public static string getPowerText(double p) => getUnitText(p, "W");

    /// <summary>
    /// Reads a value written with an SI prefix, such as "4.7k" or "10 u".
    /// </summary>
    public static double getUnitValue(string s)
    {
      var r = new Evaluator(CultureInfo.InvariantCulture).Evaluate(s);
      return r.Success ? r.Value : 0;
    }

    #endregion

    /// <summary>
    /// Colours for voltages and currents, from the element colour scale.
    /// </summary>
    static class W
    {
      /// <summary>
      /// The voltage that takes the end of the scale.
      /// </summary>
      const double VoltageRange = 5;

      public static CrossGraphics.Color getVoltageColor(CrossGraphics.IGraphics g, double volts)
      {
        int c = (int)((volts + VoltageRange) * (colorScaleCount - 1) / (VoltageRange * 2));
        return colorScale[Math.Max(0, Math.Min(colorScaleCount - 1, c))];
      }

      public static CrossGraphics.Color getCurrentColor(double current) => getVoltageColor(null, current * 1000);
    }
  }

  public static class FlagExtensions
  {
    /// <summary>
    /// Whether every bit of flag is set in flags.
    /// </summary>
    public static bool HasFlag(this int flags, int flag) => (flags & flag) == flag;
  }
}
