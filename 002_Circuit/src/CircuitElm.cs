/*
 * Serves as the abstract base for circuit elements: it holds an element's two end coordinates and
 * the geometry derived from them (points, leads, direction terms and bounding box), its solver
 * state (node indices, node voltages, current, voltage-source index and flag bits), and a set of
 * drawing and box helpers that subclasses call from their own draw code. The constructor stores
 * the ends, sizes the node and voltage arrays through the virtual pin and internal-node counts,
 * and builds a first box. Any move goes through UpdatePoints, which recomputes the direction
 * terms, resets the box and leads and marks the element for update. The solver hands over node
 * indices with SetNode and setVoltageSource and pushes results back with setNodeVoltage, which
 * recomputes the current after each node. Draw wraps the virtual draw with temporary selection and
 * highlight overrides and restores them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using CrossGraphics;
using System.Diagnostics;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Circuit
{
  public abstract partial class CircuitElm
  {
    /// <summary>
    /// Bit 9 of _flags; IsPolarityReversed toggles it together with swapping the two ends, so the
    /// bit records whether the ends are currently swapped.
    /// </summary>
    private const int FLAG_REVERSE_POLARITY = 1 << 9;
    /// <summary>
    /// Bit 12 of _flags, set or cleared through the ShowPinNumbers setter.
    /// </summary>
    private const int FLAG_SHOW_PIN_NUMBERS = 1 << 12;

    protected const double pi = Math.PI;

    public static double powerMult;
    public const float CurrentDotRadius = 3f;
    public const int CurrentDotSpacing = 16;
    public const float NodeRadius = 4f;
    public const float ErrorNodeRadius = 4f;

    #region Colors

    /// <summary>
    /// Number of entries in colorScale, set to 32 in the static constructor.
    /// </summary>
    static int colorScaleCount;
    // color scale for wires
    static CrossGraphics.Color[] colorScale;

    /// <summary>
    /// Created once in the static constructor and shared by every element.
    /// </summary>
    protected static readonly CrossGraphics.Font unitsFont, pinNumberFont;

    #endregion

    /// <summary>
    /// Configured in the static constructor with at most 2, 1 and 10 fraction digits; the last also
    /// turns grouping off.
    /// </summary>
    public static NumberFormat showFormat, shortFormat, noCommaFormat; // number display formats
    private static readonly System.Globalization.CultureInfo InvCulture = System.Globalization.CultureInfo.InvariantCulture;

    public const double OpenSwitchResistance = 1e10;

    /// <summary>
    /// The constructor sets Circuit and Simulation to the same object; the colour helpers compare
    /// Simulation with CirSim.theSim or SimulationMain to decide whether to colour by simulated
    /// values.
    /// </summary>
    public CirSim Circuit;
    public SimulationBase Simulation;
    string _dependentContext;

    /// <summary>
    /// UpdatePoints copies x, y and x2, y2 into these when the element has two or more posts;
    /// SetPoints with two CircuitPoint arguments swaps in other objects without touching the
    /// coordinates.
    /// </summary>
    public CircuitPoint point1, point2;  // for simple two-terminal elements

    /// <summary>
    /// Set by calcLeads; draw2Leads draws from each end to its lead, leaving the span between the
    /// leads to the subclass.
    /// </summary>
    protected CircuitPoint lead1, lead2;
    /// <summary>
    /// One voltage per post followed by one per internal node, in the same order as nodes;
    /// allocNodes gives it at least two entries.
    /// </summary>
    protected double[] volts;
    protected double current;
    /// <summary>
    /// Bit field whose starting value is the constructor's f argument.
    /// </summary>
    protected int _flags;
    /// <summary>
    /// Solver node index for each post, followed by the internal nodes; filled entry by entry
    /// through SetNode.
    /// </summary>
    protected int[] nodes;
    string _name;
    int _x;
    int _y;
    int _x2;
    int _y2;
    public bool IsResizable;
    /// <summary>
    /// doAdjust reads this with a post-increment, so the first call evaluates -1 % 3, which is -1
    /// in C# and matches no case; later calls cycle 0, 1, 2.
    /// </summary>
    int _adjustStep = -1;

    /// <summary>
    /// Derived in UpdatePoints from the two ends; they stay zero until UpdatePoints first runs.
    /// </summary>
    protected int dx, dy, dsign;
    protected double dn, dpx1, dpy1, dotOffset;
    System.Drawing.Rectangle _boundingBox;
    protected bool noDiagonal;
    bool _sel;
    bool _selectedIndirectly;
    CrossGraphics.Color _highColor;
    CrossGraphics.Color _highlightColor;

    /// <summary>
    /// Set by the constructor and UpdatePoints and cleared together with _updated by reset.
    /// </summary>
    bool _needsUpdate;
    bool _updated;
    string _errorMessage;
    public const double MinAudioSimBandwidth = 8000;
    public const double SimBandwidthMultiplier = 16;

    public bool IsConverged { get { return _converged; } }

    /// <summary>
    /// Read through IsConverged; DrawError picks white when it is set and red when it is not,
    /// unless a harmful element reports an immediate error.
    /// </summary>
    protected bool _converged;
    bool _pointsUpdated;
    protected bool DrawsSquarePost0;

    /// <summary>
    /// Copied from the numSelected argument of Draw before draw runs, so subclasses can read it
    /// while drawing.
    /// </summary>
    protected int numElementsSelectedInCircuit;

    protected bool CanBeNamed;

    // allow user to interact with elements directly
    public virtual bool UserInteractionEnabled
    {
      // Off by default; subclasses that handle touches override it.
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return false;
      }
    }

    #region Rendering Flags

    /// <summary>
    /// Both are copied from the arguments of Draw; doDots turns showDots on by itself for elements
    /// that need logic-block drawing.
    /// </summary>
    bool drawSelected;
    bool showDots;

    #endregion Rendering Flags

    #region Info Entities

    /// <summary>
    /// A non-null value marks the element as causing an error or warning; the CausingError and
    /// CausingWarning setters store the current message, or "" when there is none.
    /// </summary>
    object _errorInfoEntity = null;
    object _warningInfoEntity = null;

    #endregion

    #region Rendering

    #region Coloured Curent

    int _curIntensity = 0;
    /// <summary>
    /// Four translucent colours, red, green, blue and purple, with alpha between 48 and 64.
    /// </summary>
    static readonly CrossGraphics.Color[] _curColors = new[]
    {
      new CrossGraphics.Color( 255, 0, 0,   48),
      new CrossGraphics.Color( 0, 255, 0,   54),
      new CrossGraphics.Color( 0, 0, 255,   64),
      new CrossGraphics.Color( 128, 0, 255, 64),
    };

    protected const double MinDisplayCurrent = 1e-6;

    #endregion

    #endregion

    /// <summary>
    /// Runs once before any element is used and fills the shared fonts, the voltage colour scale
    /// and the number formats.
    /// </summary>
    static CircuitElm()
    {
      unitsFont = new CrossGraphics.Font("System", 10);
      pinNumberFont = new CrossGraphics.Font("System", 8);
      // Voltages from the most negative (red) through gray to the most positive (green).
      colorScaleCount = 32;
      colorScale = new CrossGraphics.Color[colorScaleCount];
      for (int i = 0; i != colorScaleCount; i++)
      {
        // v runs from -1 at i = 0 to +1 at i = 31. At i = 0, far = 255 and near = 0, giving
        // (255,0,0); at i = 31 the entry is (0,255,0); at i = 15, v is about -0.032, giving
        // roughly (132,123,123).
        double v = i * 2.0 / (colorScaleCount - 1) - 1;
        int far = (int)(128 + 127 * Math.Abs(v)), near = (int)(128 - 128 * Math.Abs(v));
        colorScale[i] = v < 0 ? new CrossGraphics.Color(far, near, near) : new CrossGraphics.Color(near, far, near);
      }
      // Three DecimalFormat instances that differ only in fraction digits, with grouping turned
      // off for the last.
      showFormat = new DecimalFormat();
      showFormat.setMaximumFractionDigits(2);
      shortFormat = new DecimalFormat();
      shortFormat.setMaximumFractionDigits(1);
      noCommaFormat = new DecimalFormat();
      noCommaFormat.setMaximumFractionDigits(10);
      noCommaFormat.setGroupingUsed(false);
    }

    #region Subclass Virtual Members

    /// <summary>
    /// Each concrete element type must supply its numeric type id.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public abstract int GetTypeId();

    /// <summary>
    /// Gets drop-down description of the element.
    /// </summary>
    public virtual string DescriptionText
    {
      // Defaults to the class name without a trailing "Elm".
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return ElementTypeName;
      }
    }

    /// <summary>
    /// Gets the drop-down description of the element, 
    /// after passing the default descriptio nthrough
    /// AppLocalizer.GetString().
    /// </summary>
    public virtual string LocalizedDescriptionText
    {
      // Looks the unlocalized DescriptionText up through AppLocalizer.GetString, so overriding
      // DescriptionText also changes this.
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return AppLocalizer.GetString(DescriptionText);
      }
    }

    /// <summary>
    /// Gets the Wikipedia URL for more information about the element.
    /// </summary>
    public virtual string WikipediaUrl
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return null;
      }
    }

    public virtual string DocumentationHtml
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return null;
      }
    }

    /// <summary>
    /// Yields WikipediaUrl only when it is neither null nor empty; with the default null URL the
    /// sequence is empty.
    /// </summary>
    public virtual IEnumerable<string> Links
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        if (string.IsNullOrEmpty(WikipediaUrl)) yield break;
        yield return WikipediaUrl;
      }
    }

    #endregion

    /// <summary>
    /// Write-only; the value is stored in _dependentContext.
    /// </summary>
    public string DependentContext
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        _dependentContext = value;
      }
    }

    #region Flags

    /// <summary>
    /// Turns on every bit in flag and leaves the rest of _flags unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void SetFlag(int flag)
    {
      _flags |= flag;
    }

    /// <summary>
    /// The flag bits under mask, shifted down so the lowest bit of the mask is bit 0: with mask
    /// 0x30 and flags 0x20 this is 2.
    /// </summary>
    protected int GetFlagBits(int mask) => mask == 0 ? 0 : (_flags & mask) >> System.Numerics.BitOperations.TrailingZeroCount(mask);

    /// <summary>
    /// Sets every bit in flag when s is true and clears every one of them when it is false, so a
    /// multi-bit mask moves as a unit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void SetFlag(int flag, bool s)
    {
      if (s)
      {
        _flags |= flag;
      }
      else
      {
        _flags &= ~flag;
      }
    }

    /// <summary>
    /// Clears every bit of flag in _flags.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void ClearFlag(int flag)
    {
      _flags &= ~flag;
    }

    /// <summary>
    /// Write-only switch over FLAG_SHOW_PIN_NUMBERS.
    /// </summary>
    public bool ShowPinNumbers
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        SetFlag(FLAG_SHOW_PIN_NUMBERS, value);
      }
    }

    #endregion

    #region Indexs, Points, Nodes

    /// <summary>
    /// Returns the nodes array itself, so writes through it change this element's node indices.
    /// </summary>
    public int[] SimulationNodes { [MethodImpl(MethodImplOptions.NoInlining)] get { return nodes; } }

    #endregion Indexs, Points, Nodes

    /// <summary>
    /// The setter calls OnNameChanged on every assignment, even when the value does not change.
    /// </summary>
    public string Name
    {
      get { return _name; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        _name = value;
        OnNameChanged();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnNameChanged()
    {
    }

    /// <summary>
    /// Title falls back to the localized description when the element has no name; FirstEditTitle
    /// gives the raw name, null when unnamed, which DrawBottomName and drawValues test.
    /// </summary>
    public string Title { [MethodImpl(MethodImplOptions.NoInlining)] get { return _name ?? LocalizedDescriptionText; } }
    public string FirstEditTitle { [MethodImpl(MethodImplOptions.NoInlining)] get { return _name; } }

    /// <summary>
    /// Default category for elements that do not override it.
    /// </summary>
    public virtual string CategoryName
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return "Basic";
      }
    }

    #region Properties

    /// <summary>
    /// Raw coordinates of the first end; like y, x2 and y2, setting it does not refresh the points
    /// or box, so follow with UpdatePoints or use SetPoints or Move.
    /// </summary>
    public int x
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return _x;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected set
      {
        _x = value;
      }
    }

    public int y
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return _y;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected set
      {
        _y = value;
      }
    }

    public int x2
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return _x2;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected set
      {
        _x2 = value;
      }
    }

    public int y2
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return _y2;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected set
      {
        _y2 = value;
      }
    }

    /// <summary>
    /// Both read dx and dy, so they hold only after UpdatePoints has run; an element with both ends
    /// at one point is both a row and a column.
    /// </summary>
    public bool IsColumn { [MethodImpl(MethodImplOptions.NoInlining)] get { return dx == 0; } }

    public bool IsRow { [MethodImpl(MethodImplOptions.NoInlining)] get { return dy == 0; } }

    /// <summary>
    /// Stored by setVoltageSource.
    /// </summary>
    protected int voltSource { [MethodImpl(MethodImplOptions.NoInlining)] private set; [MethodImpl(MethodImplOptions.NoInlining)] get; }

    /// <summary>
    /// Rectangle is a struct, so callers get a copy; edits have to be written back through the
    /// setter, as setBbox does.
    /// </summary>
    public System.Drawing.Rectangle boundingBox { [MethodImpl(MethodImplOptions.NoInlining)] protected set { _boundingBox = value; } [MethodImpl(MethodImplOptions.NoInlining)] get { return _boundingBox; } }

    #endregion Properties

    #region Selected

    /// <summary>
    /// Empty hooks for subclasses; the Selected setter below only stores the flag and does not call
    /// them.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnSelect() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDeselect() { }

    public bool Selected { get { return _sel; } [MethodImpl(MethodImplOptions.NoInlining)] set { _sel = value; } }

    public bool SelectedIndirectly { [MethodImpl(MethodImplOptions.NoInlining)] set { _selectedIndirectly = value; } }

    #endregion

    #region Misc Setters

    /// <summary>
    /// Assignments are ignored while the element is selected, so the previous highlight colour
    /// stays.
    /// </summary>
    public CrossGraphics.Color HighlightColor
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (!_sel)
        {
          _highlightColor = value;
        }
      }
    }

    #endregion

    /// <summary>
    /// Creates fresh point objects, stores both ends, then sizes the node and voltage arrays and
    /// sets a first box. allocNodes calls the virtual BindPins, NPostCount and GetInternalNodeCount
    /// from here, so overrides run before the derived constructor body and cannot rely on fields it
    /// sets.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected CircuitElm(CirSim csim, int xa, int ya, int xb, int yb, int f)
    {
      point1 = new CircuitPoint();
      point2 = new CircuitPoint();
      lead1 = new CircuitPoint();
      lead2 = new CircuitPoint();
      Circuit = csim;
      Simulation = csim;
      x = xa; y = ya; x2 = xb; y2 = yb;
      point1.X = xa; point1.Y = ya; point2.X = xb; point2.Y = yb;
      _flags = f;
      // Clears any handlers on the Deleted event.
      Deleted = null;
      // Replaced again by allocNodes on the next line, which sizes it for internal nodes as well.
      volts = new double[NPostCount];
      allocNodes();
      dx = dy = 0; dn = dpx1 = dpy1 = dotOffset = 0;
      boundingBox = new System.Drawing.Rectangle();
      _needsUpdate = true;
      initBoundingBox();
    }

    /// <summary>
    /// Sets a box around both ends with a margin on every side. With ends (0,0) and (64,0) and the
    /// 16 margin of a non-logic element, the box is X = -16, Y = -16, Width = 97, Height = 33.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void initBoundingBox()
    {
      var minSize = this.IsLogicBlock ? CirSim.LogicBlockPostLength : 16;
      _boundingBox.X = Math.Min(_x, _x2) - minSize;
      _boundingBox.Y = Math.Min(_y, _y2) - minSize;
      _boundingBox.Width = Math.Abs(_x - _x2) + (minSize * 2 + 1);
      _boundingBox.Height = Math.Abs(_y - _y2) + (minSize * 2 + 1);
    }

    /// <summary>
    /// Calling this again discards any node indices, voltages and current already held. volts gets
    /// at least two entries so code that reads volts[1], such as drawPost, works on one-post
    /// elements.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void allocNodes()
    {
      BindPins();
      nodes = new int[NPostCount + GetInternalNodeCount()];
      volts = new double[Math.Max(nodes.Length, 2)];
      current = 0.0;
    }

    /// <summary>
    /// Setting true stores the message held at that moment, so assign ErrorMessage first; setting
    /// false removes the entity. CausingWarning below works the same way.
    /// </summary>
    public bool CausingError { get => _errorInfoEntity != null; [MethodImpl(MethodImplOptions.NoInlining)] set { _errorInfoEntity = value ? _errorMessage ?? "" : null; } }

    public bool CausingWarning { get => _warningInfoEntity != null; [MethodImpl(MethodImplOptions.NoInlining)] set { _warningInfoEntity = value ? _errorMessage ?? "" : null; } }

    public string ErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] set { _errorMessage = value; } }

    /// <summary>
    /// Zeroes only the post voltages; internal-node entries of volts keep their values.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void reset()
    {
      foreach (int i in Enumerable.Range(0, NPostCount))
      {
        volts[i] = 0;
      }
      _needsUpdate = _updated = false;
    }

    /// <summary>
    /// The index x is ignored; the element keeps a single current.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void setCurrent(int x, double c)
    {
      current = c;
    }

    public virtual bool NeedsAudioSimBandwidth { [MethodImpl(MethodImplOptions.NoInlining)] get { return false; } }

    /// <summary>
    /// Elements that need audio bandwidth ask for at least 8000; all others ask for 0.
    /// </summary>
    public virtual double MinSimBandwidth { [MethodImpl(MethodImplOptions.NoInlining)] get { return NeedsAudioSimBandwidth ? MinAudioSimBandwidth : 0; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void doStep()
    {
    }

    #region Deleted Handling

    public bool IsDeleted { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    public event EventHandler Deleted;

    /// <summary>
    /// Marks the element deleted before raising Deleted, so handlers already see IsDeleted as true.
    /// Copying the event to a local keeps the null check and the call on the same delegate.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void delete()
    {
      IsDeleted = true;

      var ev = Deleted;
      if (ev != null) ev(this, new EventArgs());
    }
    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void startIteration()
    {
    }

    /// <summary>
    /// Recomputes the current after every single node update, so an element with three nodes runs
    /// calculateCurrent three times per solution.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void setNodeVoltage(int n, double c)
    {
      volts[n] = c;
      calculateCurrent();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void calculateCurrent()
    {
    }

    /// <summary>
    /// Stores the four coordinates and then derives everything else from them through UpdatePoints.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPoints(int xx, int yy, int xx2, int yy2)
    {
      x = xx;
      y = yy;
      x2 = xx2;
      y2 = yy2;
      UpdatePoints();
    }

    /// <summary>
    /// Only replaces the point objects; x, y, x2, y2, the box and leads are left as they were.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPoints(CircuitPoint p0, CircuitPoint p1)
    {
      point1 = p0;
      point2 = p1;
    }

    /// <summary>
    /// Must run after any change to the ends, since drawing and hit testing read the fields it
    /// sets. With ends (0,0) and (30,40): dd = 50, dpx1 = 0.8, dpy1 = -0.6, dsign = 1 and dotOffset
    /// = 0.6.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void UpdatePoints()
    {
      if (this.NPostCount >= 2)
      {
        point1.X = x;
        point1.Y = y;
        point2.X = x2;
        point2.Y = y2;
      }

      // compute other endpoints here
      CalcOtherPointForPointPlacement();

      dx = x2 - x;
      dy = y2 - y;
      double dd = Math.Sqrt(dx * dx + dy * dy);
      // dn is taken before the snapping below; with a cutoff of 0, only an exactly zero dx or dy
      // is snapped, which leaves x2 and y2 unchanged.
      this.dn = dd;
      int disableCutoff = 0;
      if (Math.Abs(dx) <= disableCutoff)
      {
        x2 = x;
        dx = 0;
      }
      if (Math.Abs(dy) <= disableCutoff)
      {
        y2 = y;
        dy = 0;
      }

      // With both ends at one point dd is 0, so these double divisions give NaN instead of
      // throwing.
      dpx1 = dy / dd;
      dpy1 = -dx / dd;
      // The sign follows dy, except for a horizontal element, where it follows dx.
      dsign = (dy == 0) ? Math.Sign(dx) : Math.Sign(dy);
      dotOffset = ((double)Math.Abs(dx)) / dd;
      // The box follows the element's ends; elements with a box of their own set it after.
      initBoundingBox();
      // The leads run the whole element until the element sets its own.
      calcLeads(0);
      _needsUpdate = true;
      _pointsUpdated = true;
    }

    /// <summary>
    /// len is the length of the body between the leads. When len is 0 or longer than the element,
    /// both leads sit on the ends. Otherwise f = (1 - len/dn)/2: for ends (0,0) and (100,0) with
    /// len 40, f = 0.3, giving leads at (30,0) and (70,0).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void calcLeads(int len)
    {
      if (this.NPostCount == 2 && len == 0)
      {
        lead1.X = point1.X;
        lead1.Y = point1.Y;
        lead2.X = point2.X;
        lead2.Y = point2.Y;
      }
      else if (dn < len || len == 0)
      {
        lead1.X = point1.X;
        lead1.Y = point1.Y;
        lead2.X = point2.X;
        lead2.Y = point2.Y;
      }
      else
      {
        var f = (1.0 - len / dn) / 2;
        var dx = point2.X - point1.X;
        var dy = point2.Y - point1.Y;
        lead1.X = (int)Math.Floor(point1.X + f * dx);
        lead1.Y = (int)Math.Floor(point1.Y + f * dy);
        lead2.X = (int)Math.Floor(point2.X - f * dx);
        lead2.Y = (int)Math.Floor(point2.Y - f * dy);
      }
    }

    /// <summary>
    /// Sets c to a + f(b - a), floored to whole pixels; f = 0.5 gives the midpoint and values
    /// outside 0..1 extend past the ends.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void interpPoint(CircuitPoint a, CircuitPoint b, CircuitPoint c, double f)
    {
      var xpd = b.X - a.X;
      var ypd = b.Y - a.Y;
      c.X = (int)Math.Floor(a.X + f * xpd);
      c.Y = (int)Math.Floor(a.Y + f * ypd);
    }

    /// <summary>
    /// Same interpolation on double points with no rounding.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void interpPoint(ref CircuitPointD a, ref CircuitPointD b, out CircuitPointD c, double f)
    {
      var xpd = b.X - a.X;
      var ypd = b.Y - a.Y;
      c = new CircuitPointD(a.X + f * xpd, a.Y + f * ypd);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void interpPoint(CircuitPoint a, CircuitPoint b, out CircuitPointD c, double f)
    {
      var xpd = b.X - a.X;
      var ypd = b.Y - a.Y;
      c = new CircuitPointD(a.X + f * xpd, a.Y + f * ypd);
    }

    /// <summary>
    /// Adds an offset of g times (b.Y - a.Y, a.X - b.X); it is not normalized, so g is a fraction
    /// of the length. For a (0,0), b (100,0), f 0.5, g 0.1: c = (floor(50.48), floor(-9.52)) = (50,
    /// -10). The 0.48 nearly rounds to nearest.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void interpPoint(CircuitPoint a, CircuitPoint b, CircuitPoint c, double f, double g)
    {
      var xpd = b.X - a.X;
      var ypd = b.Y - a.Y;
      var gx = b.Y - a.Y;
      var gy = a.X - b.X;
      c.X = (int)Math.Floor((a.X + f * xpd) + g * gx + .48);
      c.Y = (int)Math.Floor((a.Y + f * ypd) + g * gy + .48);
    }

    /// <summary>
    /// Unlike the static overload, the perpendicular is divided by the length, so g is in pixels;
    /// the length is held at least 1 so coincident points do not divide by zero. The 0.48 is added
    /// but the result is not floored.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void interpPoint(CircuitPoint a, CircuitPoint b, out CircuitPointD c, double f, double g)
    {
      // interpolate between the points, g units across them
      var xpd = b.X - a.X;
      var ypd = b.Y - a.Y;
      var len = Math.Max(Math.Sqrt(xpd * xpd + ypd * ypd), 1);
      var gx = ypd / len;
      var gy = -xpd / len;
      c = new CircuitPointD((a.X + f * xpd) + g * gx + .48, (a.Y + f * ypd) + g * gy + .48);
    }

    /// <summary>
    /// Places c and d on opposite sides of the axis at g times its length. For a (0,0), b (100,0),
    /// f 0.5, g 0.1: c = (50,10) and d = (50,-10), so d falls on the same side as the offset from
    /// interpPoint.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void interpPoint2(CircuitPoint a, CircuitPoint b, CircuitPoint c, CircuitPoint d, double f, double g)
    {
      // interpolate position along and perpendicular to axis
      var xpd = b.X - a.X;
      var ypd = b.Y - a.Y;
      c.X = (int)Math.Floor((a.X + f * xpd) - g * ypd);
      d.X = (int)Math.Floor((a.X + f * xpd) + g * ypd);
      c.Y = (int)Math.Floor((a.Y + f * ypd) + g * xpd);
      d.Y = (int)Math.Floor((a.Y + f * ypd) - g * xpd);
    }

    /// <summary>
    /// Same as the overload above, with 0.48 added before each floor.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void interpPoint2(CircuitPoint a, CircuitPoint b, CircuitPoint c, CircuitPoint d, double f, double g, double og)
    {
      // interpolate position along and perpendicular to axis
      var xpd = b.X - a.X;
      var ypd = b.Y - a.Y;
      c.X = (int)Math.Floor((a.X + f * xpd) - g * ypd + .48);
      d.X = (int)Math.Floor((a.X + f * xpd) + g * ypd + .48);
      c.Y = (int)Math.Floor((a.Y + f * ypd) + g * xpd + .48);
      d.Y = (int)Math.Floor((a.Y + f * ypd) - g * xpd + .48);
    }

    /// <summary>
    /// Double version of interpPoint2, with no rounding.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void interpPoint2(CircuitPoint a, CircuitPoint b, out CircuitPointD c, out CircuitPointD d, double f, double g)
    {
      // interpolate position along and perpendicular to axis
      var xpd = b.X - a.X;
      var ypd = b.Y - a.Y;
      c = new CircuitPointD((a.X + f * xpd) - g * ypd, (a.Y + f * ypd) + g * xpd);
      d = new CircuitPointD((a.X + f * xpd) + g * ypd, (a.Y + f * ypd) - g * xpd);
    }

    /// <summary>
    /// Draws only the two end-to-lead segments set by calcLeads; the symbol between the leads is
    /// the subclass's job.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void draw2Leads(CrossGraphics.IGraphics g)
    {
      // draw first lead
      CircuitElm.drawThickLine(g, point1, lead1);

      // draw second lead
      CircuitElm.drawThickLine(g, point2, lead2);
    }

    /// <summary>
    /// Needs at least three points: index 0 is the tip, and one line runs from it to each of the
    /// next two.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void DrawArrow(CrossGraphics.IGraphics g, CircuitPoint[] arrowPoints)
    {
      CircuitElm.drawThickLine(g, arrowPoints[0], arrowPoints[1]);
      CircuitElm.drawThickLine(g, arrowPoints[0], arrowPoints[2]);
    }

    /// <summary>
    /// Shifts both ends by the same amount and recomputes all derived geometry.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Move(int dx, int dy)
    {
      x += dx; y += dy; x2 += dx; y2 += dy;
      UpdatePoints();
    }

    public virtual bool CanRotate { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } }

    /// <summary>
    /// Math.Round with no mode rounds halves to even, so 2.5 becomes 2. UpdatePoints is not called
    /// here, so the caller must refresh the points and box afterwards.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Transform(Matrix3x2 transform)
    {
      var p1 = new Vector2(this.x, this.y);
      var p2 = new Vector2(this.x2, this.y2);
      p1 = Vector2.Transform(p1, transform);
      p2 = Vector2.Transform(p2, transform);
      x = (int)Math.Round(p1.X);
      y = (int)Math.Round(p1.Y);
      x2 = (int)Math.Round(p2.X);
      y2 = (int)Math.Round(p2.Y);
    }

    /// <summary>
    /// n = 0 moves the first end and any other n moves the second. When ControlPointCount is at
    /// most 1, point2 becomes a new object, so references to the old point2 stop following the
    /// element. UpdatePoints sets the box again after initBoundingBox.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MovePointTo(int n, int newX, int newY)
    {
      if (n == 0)
      {
        x = newX;
        y = newY;
      }
      else
      {
        x2 = newX;
        y2 = newY;
        if (ControlPointCount <= 1)
          point2 = new CircuitPoint(x2, y2);
      }
      initBoundingBox();
      UpdatePoints();
    }

    public virtual bool IsPolarityReversible { [MethodImpl(MethodImplOptions.NoInlining)] get { return false; } }

    /// <summary>
    /// Write-only. Acts only on reversible elements and only when the value differs from the flag:
    /// it swaps the two end positions, toggles the flag and pushes the swapped ends back through
    /// SetPoints.
    /// </summary>
    public bool IsPolarityReversed
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (IsPolarityReversible && value != ((_flags & FLAG_REVERSE_POLARITY) != 0))
        {
          // point1 is changed in place on the next line, so its old position has to be copied
          // first.
          var oldPoint1 = new CircuitPoint(point1.X, point1.Y);
          point1.SetLocation(point2);
          point2.SetLocation(oldPoint1);
          _flags ^= FLAG_REVERSE_POLARITY;
          SetPoints(point1.X, point1.Y, point2.X, point2.Y);
        }
      }
    }

    /// <summary>
    /// Nothing is drawn while the current is exactly zero. An element of one post draws only
    /// that one.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void drawPosts(CrossGraphics.IGraphics g)
    {
      if (current == 0)
        return;
      // The first post may be square, as DrawsSquarePost0 decides; the second is drawn round at
      // point2.
      drawPost(g, point1.X, point1.Y, SimulationNodes[0], DrawsSquarePost0);
      if (SimulationNodes.Length > 1)
        drawPost(g, point2.X, point2.Y, SimulationNodes[1], false);
    }

    /// <summary>
    /// Adds nothing to the solver by default; elements that take part in the circuit override it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void stamp()
    {

    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetNode(int postIndex, int nodeIndex)
    {
      // Internal nodes follow the posts, so the index may pass NPostCount.
      Debug.Assert(postIndex < nodes.Length);
      nodes[postIndex] = nodeIndex;
    }

    /// <summary>
    /// n is ignored, so only the last index given is kept in voltSource.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void setVoltageSource(int n, int v)
    {
      voltSource = v;
    }

    /// <summary>
    /// n is ignored. point2 becomes pt, while pt's coordinates go into x and y; since point2 is now
    /// the caller's object, UpdatePoints writes x2 and y2 into it when the element has two or more
    /// posts.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void SetPoint(int n, CircuitPoint pt)
    {
      point2 = pt;
      x = pt.X; y = pt.Y;
      UpdatePoints();
    }

    /// <summary>
    /// Sets the fill only when this element belongs to CirSim.theSim; otherwise g.FillColor is left
    /// as it was.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void SetElementFillColor(CrossGraphics.IGraphics g)
    {
      var sim = this.Simulation;
      if (sim == CirSim.theSim)
      {
        var col = W.getCurrentColor(this.current);
        g.FillColor = col;
      }
    }

    /// <summary>
    /// For elements of CirSim.theSim the colour comes from passing this.current to
    /// W.getVoltageColor; elements of other simulations are drawn white.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void SetElementColor(CrossGraphics.IGraphics g)
    {
      var sim = this.Simulation;
      if (sim == CirSim.theSim)
      {
        var v = this.current;
        g.Color = W.getVoltageColor(g, v);
      }
      else
      {
        g.Color = CirSim.whiteColor;
      }
    }

    #region Drawing Helpers

    /// <summary>
    /// i &gt;= 0 marks one end, 0 for point1 and anything else for point2, listed twice; i = -2
    /// marks both ends and any other negative only point1. Handles of radius 3 show only while the
    /// mouse is over this element or over a handle element.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrawHandle(CrossGraphics.IGraphics g, int i)
    {
      CircuitPoint[] pt;
      if (i >= 0)
      {
        var v = i == 0 ? point1 : point2;
        pt = new[] { v, v };
      }
      else
      {
        pt = i == -2 ? new[] { point1, point2 } : new[] { point1 };
      }

      var ce = Circuit.mouseElm;
      if (ce == this || ce is CircuitElmHandle || ce is CircuitElmHandles)
      {
        g.FillColor = CirSim.selectColor;
        foreach (var p in pt) CircuitElm.FillCircle(g, p.X, p.Y, 3);
      }
    }

    /// <summary>
    /// A post with post data counting more than one connection is drawn twice: first as a larger
    /// outline without fill, then filled in its node voltage colour. Otherwise it is drawn once,
    /// filled, in the current colour.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void drawPost(CrossGraphics.IGraphics g, int x0, int y0, int nodeIndex, bool square)
    {
      var pd = Simulation.GetPostData(nodeIndex);
      bool draw = pd != null && pd.Count > 1;
      drawPost(g, x0, y0, !draw, square);
      if (!draw)
        return;
      setVoltageColor(g, pd.Voltage);
      drawPost(g, x0, y0, true, square);
    }

    /// <summary>
    /// Returns before drawing anything when powerBrightness is 0. Filled posts use half-size 4 and
    /// outlines 6. Line width and colour are saved and restored, so callers keep their pen; a
    /// filled round post draws its vertical stroke in the colour for volts[1].
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void drawPost(CrossGraphics.IGraphics g, int x0, int y0, bool fill, bool square)
    {
      var prevLineWidth = g.LineWidth;
      var prevColor = g.Color;

      if (this.Circuit.powerBrightness == 0)
        return;

      var s = (fill) ? 4 : 6;
      if (square)
      {
        // draw square
        CircuitElm.drawThickLine(g, x0 - s, y0 - s, x0 + s, y0 - s);
        CircuitElm.drawThickLine(g, x0 + s, y0 - s, x0 + s, y0 + s);
        CircuitElm.drawThickLine(g, x0 - s, y0 + s, x0 + s, y0 + s);
        CircuitElm.drawThickLine(g, x0 - s, y0 - s, x0 - s, y0 + s);
      }
      else
      {
        CircuitElm.drawThickLine(g, x0 - s, y0, x0 + s, y0);
        if (fill)
        {
          g.Color = W.getVoltageColor(g, volts[1]);
        }
        CircuitElm.drawThickLine(g, x0, y0 - s, x0, y0 + s);
      }

      g.LineWidth = prevLineWidth;
      g.Color = prevColor;
    }

    /// <summary>
    /// Width and height count both ends: x1 = 0 and x2 = 10 give Width 11. The box is copied,
    /// edited and written back because Rectangle is a struct.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void setBbox(int x1, int y1, int x2, int y2)
    {
      var boundingBox = this.boundingBox;
      boundingBox.X = Math.Min(x1, x2);
      boundingBox.Y = Math.Min(y1, y2);
      boundingBox.Width = Math.Abs(x1 - x2) + 1;
      boundingBox.Height = Math.Abs(y1 - y2) + 1;
      this.boundingBox = boundingBox;
    }

    /// <summary>
    /// Takes the smallest and largest coordinates across every point of every array. With no points
    /// at all, the extremes stay at int.MaxValue and int.MinValue and are passed to setBbox as they
    /// are.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void setBbox(params CircuitPoint[][] points)
    {
      var x1 = int.MaxValue;
      var y1 = int.MaxValue;
      var x2 = int.MinValue;
      var y2 = int.MinValue;

      for (int i = 0; i < points.Length; i++)
      {
        var p = points[i];
        for (int j = 0; j < p.Length; j++)
        {
          var x = p[j].X;
          var y = p[j].Y;
          if (x < x1) x1 = x;
          if (y < y1) y1 = y;
          if (x > x2) x2 = x;
          if (y > y2) y2 = y;
        }
      }

      setBbox(x1, y1, x2, y2);
    }

    /// <summary>
    /// Same margin in both directions.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void expandBbox(double p)
    {
      expandBbox(p, p);
    }

    /// <summary>
    /// Builds the box from the two end points grown by px and py on each side. For point1 (0,0),
    /// point2 (100,0), px 8 and py 12: X = -8, Y = -12, Width = 117, Height = 25.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void expandBbox(double px, double py)
    {
      var x2 = point1.X;
      var y2 = point1.Y;
      var x = point2.X;
      var y = point2.Y;

      int bx = (int)Math.Floor(Math.Min(x2, x) - px); int mx = (int)Math.Floor(Math.Max(x2, x) + px);
      int by = (int)Math.Floor(Math.Min(y2, y) - py); int my = (int)Math.Floor(Math.Max(y2, y) + py);
      setBbox(bx, by, mx, my);
    }

    /// <summary>
    /// Box around two points grown by w on every side, floored to whole pixels; the next overload
    /// does the same for double points.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void setBbox(CircuitPoint p1, CircuitPoint p2, double w)
    {
      int bx = (int)Math.Floor(Math.Min(p1.X, p2.X) - w); int mx = (int)Math.Floor(Math.Max(p1.X, p2.X) + w);
      int by = (int)Math.Floor(Math.Min(p1.Y, p2.Y) - w); int my = (int)Math.Floor(Math.Max(p1.Y, p2.Y) + w);
      setBbox(bx, by, mx, my);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void setBbox(ref CircuitPointD p1, ref CircuitPointD p2, double w)
    {
      int bx = (int)Math.Floor(Math.Min(p1.X, p2.X) - w); int mx = (int)Math.Floor(Math.Max(p1.X, p2.X) + w);
      int by = (int)Math.Floor(Math.Min(p1.Y, p2.Y) - w); int my = (int)Math.Floor(Math.Max(p1.Y, p2.Y) + w);
      setBbox(bx, by, mx, my);
    }

    /// <summary>
    /// Passes 2 * MinTouchBbPoints as both scale factors to the overload below.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void InflateBbox()
    {
      InflateBbox(AppLocalizer.MinTouchBbPoints * 2, AppLocalizer.MinTouchBbPoints * 2);
    }

    /// <summary>
    /// Rectangle.Inflate grows each side by the amount given, so each dimension grows by twice
    /// max(MinTouchBbPoints, size * factor). With width 40, factor 0.25 and a minimum of 10, each
    /// side moves out by 10 and the width becomes 60.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void InflateBbox(double xfactor, double yfactor)
    {
      _boundingBox.Inflate((int)Math.Max(AppLocalizer.MinTouchBbPoints, _boundingBox.Width * xfactor), (int)Math.Max(AppLocalizer.MinTouchBbPoints, _boundingBox.Height * yfactor));
    }

    /// <summary>
    /// Grows the current box to take in the rectangle spanned by the two corners and never shrinks
    /// it. Box (0,0,10,10) with corners (5,5) and (20,-4) becomes X = 0, Y = -4, Width = 20, Height
    /// = 14.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void adjustBbox(int x1, int y1, int x2, int y2)
    {
      int minx = Math.Min(x1, x2);
      int miny = Math.Min(y1, y2);
      int maxx = Math.Max(x1, x2);
      int maxy = Math.Max(y1, y2);
      int right = Math.Max(_boundingBox.X + _boundingBox.Width, maxx);
      int bottom = Math.Max(_boundingBox.Y + _boundingBox.Height, maxy);
      _boundingBox.Y = Math.Min(_boundingBox.Y, miny);
      _boundingBox.X = Math.Min(_boundingBox.X, minx);
      _boundingBox.Width = right - _boundingBox.X;
      _boundingBox.Height = bottom - _boundingBox.Y;
    }

    /// <summary>
    /// Same union as above, with the corners given as points.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void adjustBbox(CircuitPoint p1, CircuitPoint p2)
    {
      int minx = Math.Min(p1.X, p2.X);
      int miny = Math.Min(p1.Y, p2.Y);
      int maxx = Math.Max(p1.X, p2.X);
      int maxy = Math.Max(p1.Y, p2.Y);
      int right = Math.Max(_boundingBox.X + _boundingBox.Width, maxx);
      int bottom = Math.Max(_boundingBox.Y + _boundingBox.Height, maxy);
      _boundingBox.Y = Math.Min(_boundingBox.Y, miny);
      _boundingBox.X = Math.Min(_boundingBox.X, minx);
      _boundingBox.Width = right - _boundingBox.X;
      _boundingBox.Height = bottom - _boundingBox.Y;
    }

    /// <summary>
    /// Moves x left by half the text width and y down by half its height, so (x, y) as passed is
    /// the text's centre. With adjustBB the box is grown to cover the drawn text.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void drawCenteredText(CrossGraphics.IGraphics g, string s, int x, int y, bool cx, bool adjustBB)
    {
      var bounds = g.MeasureString(s);
      x -= (int)bounds.x / 2;
      y += (int)bounds.y / 2;
      g.DrawString(s, new CircuitPoint(x, y));
      if (adjustBB)
      {
        adjustBbox(x, y - (int)bounds.y,
                x + (int)bounds.x, y);
      }
    }

    /// <summary>
    /// This overload always grows the box to cover the text.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void drawCenteredText(CrossGraphics.IGraphics g, string s, int x, int y, bool cx)
    {
      drawCenteredText(g, s, x, y, cx, true);
    }

    /// <summary>
    /// Draws nothing for an unnamed element. Its y is the smaller end Y plus half the text height,
    /// and drawCenteredText adds another half on top.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrawBottomName(CrossGraphics.IGraphics g)
    {
      if (FirstEditTitle == null)
        return;
      CircuitPoint cc = GetCenter();
      int offset = Math.Min(point1.Y, point2.Y);
      drawCenteredText(g, FirstEditTitle, cc.X, offset + (int)g.MeasureString(FirstEditTitle).y / 2, true);
    }

    /// <summary>
    /// Null values draw nothing. The text is centred on the element's centre, 6 pixels higher when
    /// the element has a name, in the shared units font.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void drawValues(CrossGraphics.IGraphics g, string vals, double hs)
    {
      if (vals == null) return;
      CircuitPoint cc = GetCenter();
      if (!string.IsNullOrEmpty(FirstEditTitle))
        cc.Y -= 6;
      g.setFont(unitsFont);
      drawCenteredText(g, vals, cc.X, cc.Y, true);
    }

    /// <summary>
    /// Draws the coil in 40 segments along p1 to p2, shading each by a voltage interpolated from v1
    /// to v2; at segment 20 the voltage is midway. hsp1 keeps the previous segment's points 1 to 4
    /// for easing, while hsp1[0] stays at the start point.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void drawCoil(CrossGraphics.IGraphics g, int hs, CircuitPoint p1, CircuitPoint p2, double v1, double v2)
    {
      int i;
      int segments = 40;
      double segf = 1.0 / segments;
      double x1, y1;
      double at = CrossGraphics.MathExUtil.atan2(p2.Y - p1.Y, p2.X - p1.X);
      int si;
      var cspc2 = dn * 0.48;
      var strokeLength = hs * 3.5;
      CircuitPointD[] hsp1 = { new CircuitPointD(), new CircuitPointD(), new CircuitPointD(), new CircuitPointD(), new CircuitPointD() };
      CircuitPointD[] hsp2 = { new CircuitPointD(), new CircuitPointD(), new CircuitPointD(), new CircuitPointD(), new CircuitPointD() };
      interpPoint(p1, p2, out hsp1[0], 0, hs);
      interpPoint(p1, p2, out hsp2[0], 1, hs);
      for (i = 0; i != segments; i++)
      {
        // Swaps entries 1 to 4 so hsp1 holds the points just drawn before hsp2 is recomputed.
        for (si = 1; si != 5; si++)
        {
          CircuitPointD hspx; hspx = hsp1[si];
          hsp1[si] = hsp2[si];
          hsp2[si] = hspx;
        }
        double cx = segf * i;
        double v = v1 + (v2 - v1) * i / segments;
        if (Circuit.dragElm != this)
          setVoltageColor(g, v);
        interpPoint(p1, p2, out hsp2[0], cx, hs);
        interpPoint2(p1, p2, out hsp2[1], out hsp2[2], cx, hs);
        interpPoint2(p1, p2, out hsp2[3], out hsp2[4], cx + cspc2 / dn, hs);

        // Pulls each new point back toward the previous one by about 5 percent, 0.052 in x and
        // 0.053 in y.
        for (si = 0; si != 5; si++)
        {
          hsp2[si].X -= ((hsp2[si].X - hsp1[si].X) * 0.1) * .52;
          hsp2[si].Y -= ((hsp2[si].Y - hsp1[si].Y) * 0.1) * .53;
        }

        double xa, ya, xb, yb;
        double xc, yc;
        double sina = 0, cosa = 0;
        // Only the first third and the section past 0.6 get this extra stroke from the centre
        // point.
        if (cx < .33 || cx > .6)
        {
          sina = Math.Sin(at);
          cosa = Math.Cos(at);
          x1 = Math.Abs(v) - 0.75 * Math.Abs(v) * (segf / .33);
          y1 = Math.Abs(v) * 0.5 - 0.75 * Math.Abs(v) * (segf / .33) * 0.5;
          if (cx > .6)
          {
            x1 = -Math.Abs(v);
            y1 = 0.5 * Math.Abs(v);
          }
          double dCircle1 = Math.Sqrt(x1 * x1 + y1 * y1);
          xc = dCircle1 * cosa + hsp2[0].X;
          yc = dCircle1 * sina + hsp2[0].Y;
          drawThickLine(g, (float)xc, (float)yc, (float)hsp2[0].X, (float)hsp2[0].Y);
        }
        for (si = 0; si != 5; si++)
        {
          sina = Math.Sin(at);
          cosa = Math.Cos(at);
          xc = CapSpeed(strokeLength * cosa, -3) + hsp2[si].X;
          yc = CapSpeed(strokeLength * sina, -3) + hsp2[si].Y;
          drawThickLine(g, (float)xc, (float)yc, (float)hsp2[si].X, (float)hsp2[si].Y);
        }
        for (si = 0; si != 4; si += 2)
        {
          // The connecting strokes are drawn only while powerBrightness is positive.
          if (Circuit.powerBrightness > 0)
          {
            // draw hs1-hs2

            {
              xb = CapSpeed(strokeLength * cosa, -3);
              yb = CapSpeed(strokeLength * sina, -3);
              xa = -Circuit.shapeSpeed * yb;
              ya = Circuit.shapeSpeed * xb;
              xb *= 1.4;
              yb *= 1.4;
              xc = -Circuit.shapeSpeed * yb;
              yc = Circuit.shapeSpeed * xb;
              drawThickLine(g, (float)(hsp2[si].X + xa), (float)(hsp2[si].Y + ya), (float)(hsp2[si + 2].X - xc), (float)(hsp2[si + 2].Y - yc));
            }
          }
        }
        if (Circuit.dragElm != this && i % (4 / Circuit.currentSpeed) == 0)
          drawThickLine(g, (float)hsp2[0].X, (float)hsp2[0].Y, (float)(hsp2[0].X - (0.2 * Circuit.currentSpeed * cosa)), (float)(hsp2[0].Y - (0.2 * Circuit.currentSpeed * sina)));
        g.Font = g.CreateMonospacedFont(9);
        // This overload sets g.LineWidth to 0.75 and leaves it there after the coil is drawn.
        drawThickLine(g, (float)hsp2[0].X, (float)hsp2[0].Y, (float)(hsp2[0].X - (1.0 * cosa)), (float)(hsp2[0].Y - (1.0 * sina)), 0.75f);
      }
    }

    /// <summary>
    /// Pairs with EndLines; both pass straight through to the graphics line-style calls.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void BeginLines(CrossGraphics.IGraphics g)
    {
      g.beginLineStyle();
    }

    #region Single Lines

    /// <summary>
    /// Draws with whatever width g already has; it is thick only if the caller set a thick width.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickLine(CrossGraphics.IGraphics g, int x, int y, int x2, int y2)
    {
      g.DrawLine(new CircuitPoint(x, y), new CircuitPoint(x2, y2));
    }

    /// <summary>
    /// The overloads taking w set g.LineWidth and do not restore it, so later lines keep that
    /// width.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickLine(CrossGraphics.IGraphics g, int x, int y, int x2, int y2, float w)
    {
      g.LineWidth = w;
      g.DrawLine(new CircuitPoint(x, y), new CircuitPoint(x2, y2));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickLine(CrossGraphics.IGraphics g, float x, float y, float x2, float y2)
    {
      g.DrawLine(new CircuitPointD(x, y), new CircuitPointD(x2, y2));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickLine(CrossGraphics.IGraphics g, float x, float y, float x2, float y2, float w)
    {
      g.LineWidth = w;
      g.DrawLine(new CircuitPointD(x, y), new CircuitPointD(x2, y2));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickLine(CrossGraphics.IGraphics g, CircuitPoint pa, CircuitPoint pb, float w)
    {
      g.LineWidth = w;
      g.DrawLine(pa, pb);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickLine(CrossGraphics.IGraphics g, CircuitPoint pa, CircuitPoint pb)
    {
      g.DrawLine(pa, pb);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickLine(CrossGraphics.IGraphics g, ref CircuitPointD pa, ref CircuitPointD pb, float w)
    {
      g.LineWidth = w;
      g.DrawLine(pa, pb);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickLine(CrossGraphics.IGraphics g, ref CircuitPointD pa, ref CircuitPointD pb)
    {
      g.DrawLine(pa, pb);
    }

    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void EndLines(CrossGraphics.IGraphics g)
    {
      g.endLineStyle();
    }

    /// <summary>
    /// Draws the first c points of xs and ys as a polygon.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickPolygon(CrossGraphics.IGraphics g, int[] xs, int[] ys, int c)
    {
      g.DrawPolygon(new CrossGraphics.Polygon(xs, ys, c));
    }

    /// <summary>
    /// Directly draws a polyline, thickness defined by g.LineWidth
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawPolyline(CrossGraphics.IGraphics g, int[] xs, int[] ys, int c)
    {
      var origw = g.LineWidth;

      var p1 = new CircuitPoint(xs[0], ys[0]);
      for (int j = 1; j < c; j++)
      {
        var p2 = new CircuitPoint(xs[j], ys[j]);
        g.DrawLine(p1, p2);
        p1 = p2;
      }

      g.LineWidth = origw;
    }

    /// <summary>
    /// Draws at twice the current width minus 0.8, so 1.5 becomes 2.2, and restores the width
    /// afterwards.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawPolyline(CrossGraphics.IGraphics g, float[] xs, float[] ys, int c)
    {
      var origw = g.LineWidth;
      g.LineWidth = (origw * 2.0f) - 0.8f;

      var p1 = new CircuitPointD(xs[0], ys[0]);
      for (int j = 1; j < c; j++)
      {
        var p2 = new CircuitPointD(xs[j], ys[j]);
        g.DrawLine(p1, p2);
        p1 = p2;
      }

      g.LineWidth = origw;
    }

    /// <summary>
    /// Draws each edge and then the closing edge back to the first point; an empty polygon draws
    /// nothing, and a single point draws a zero-length line.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickPolygon(CrossGraphics.IGraphics g, CrossGraphics.Polygon p)
    {
      if (p.Length <= 0) return;
      var p1 = p.Points[0];
      for (int i = 1; i < p.Length; i++)
      {
        var p2 = p.Points[i];
        drawThickLine(g, p1, p2);
        p1 = p2;
      }
      var p3 = p.Points[0];
      drawThickLine(g, p1, p3);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void drawThickCircle(CrossGraphics.IGraphics g, int cx, int cy, int ri)
    {
      g.DrawCircle(new CircuitPoint(cx, cy), ri);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void FillCircle(CrossGraphics.IGraphics g, int cx, int cy, int ri)
    {
      g.FillCircle(new CircuitPoint(cx, cy), ri);
    }

    #endregion Rendering Helpers

    #region Dots Renderer

    /// <summary>
    /// Passes the element's current and the previous curcount to the static overload and keeps the
    /// result.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void updateDotCount()
    {
      curcount = updateDotCount(current, curcount);
    }

    /// <summary>
    /// The count advances even when dots are not drawn, including while this element is dragged, so
    /// dots resume at the right position.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void doDots(CrossGraphics.IGraphics g)
    {
      if (NeedLogicBlockDrawing) showDots = true;
      updateDotCount();
      if (Circuit.dragElm != this && showDots)
      {
        drawDots(g, point1, point2, dotOffset);
      }
    }

    #endregion

    /// <summary>
    /// Overrides Selected and NeedsHighlight only for this call; the finally block restores them
    /// even if draw throws. g.LineCap is left Round after the call.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Draw(CrossGraphics.IGraphics g, int numSelected = 0, bool drawSelected = true, bool drawHighlight = true, bool drawDots = true)
    {
      this.numElementsSelectedInCircuit = numSelected;
      this.drawSelected = drawSelected;
      this.showDots = drawDots;

      var origSelected = _sel;
      var origHighlightEnabled = this.NeedsHighlight;

      if (!drawSelected) this.Selected = false;
      if (!drawHighlight) this.NeedsHighlight = false;
      try
      {
        this.draw(g);

        g.LineCap = CrossGraphics.LineCap.Round;
        // A gray box outline is drawn on top when the circuit has showBbox turned on.
        if (Circuit.showBbox)
        {
          g.Color = CrossGraphics.Color.gray;
          g.DrawRect(boundingBox.X, boundingBox.Y, boundingBox.Width, boundingBox.Height);
        }
      }
      finally
      {
        if (!drawSelected) Selected = origSelected;
        if (!drawHighlight) this.NeedsHighlight = origHighlightEnabled;
      }
    }

    /// <summary>
    /// Colour precedence is gray for an immediate error from a harmful element, then white when
    /// converged, otherwise red; the marker is a radius 4 circle at point2. Any error info panel is
    /// centred on the element.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrawError(CrossGraphics.IGraphics g)
    {
      var harm = this.GetImplementing<IHarmfulElement>();
      if (harm != null && harm.ImmediateError)
      {
        g.FillColor = CirSim.gray;
      }
      else if (IsConverged)
      {
        g.FillColor = CirSim.whiteColor;
      }
      else
      {
        g.FillColor = this.Circuit.redColor;
      }
      FillCircle(g, point2.X, point2.Y, 4);

      if (_errorInfoEntity != null)
      {
        CircuitPoint cc = GetCenter();
        var size = CirSim.theSim.ErrorInfoSize(_errorInfoEntity);
        g.FillColor = CirSim.ErrorInfoBGColor;
        g.DrawRect(cc.X - size.x / 2.0, cc.Y - size.y / 2.0, size.x, size.y);
        CirSim.theSim.DrawErrorInfo(_errorInfoEntity, new CircuitPoint(cc.X - size.x / 2, cc.Y + size.y / 2));
      }
    }

    /// <summary>
    /// Same layout as DrawError, but the marker sits at point1 and is cyan unless a harmful element
    /// reports an immediate error.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrawWarning(CrossGraphics.IGraphics g)
    {
      var harm = this.GetImplementing<IHarmfulElement>();
      if (harm != null && harm.ImmediateError)
      {
        g.FillColor = CirSim.gray;
      }
      else
      {
        g.FillColor = CirSim.theSim.cyanColor;
      }
      FillCircle(g, point1.X, point1.Y, 4);

      if (_warningInfoEntity != null)
      {
        CircuitPoint cc = GetCenter();
        var size = CirSim.theSim.ErrorInfoSize(_warningInfoEntity);
        g.FillColor = CirSim.ErrorInfoBGColor;
        g.DrawRect(cc.X - size.x / 2.0, cc.Y - size.y / 2.0, size.x, size.y);
        CirSim.theSim.DrawErrorInfo(_warningInfoEntity, new CircuitPoint(cc.X - size.x / 2, cc.Y + size.y / 2));
      }
    }

    /// <summary>
    /// Empty by default; Draw calls it between its save and restore steps.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void draw(CrossGraphics.IGraphics g)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void TouchesBegan(CrossGraphics.CanvasTouch[] touches)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void TouchesMoved(CrossGraphics.CanvasTouch[] touches)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void TouchesEnded(CrossGraphics.CanvasTouch[] touches)
    {
    }

    /// <summary>
    /// A cancelled touch is handled exactly like an ended one.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void TouchesCancelled(CrossGraphics.CanvasTouch[] touches)
    {
      TouchesEnded(touches);
    }

    #region Analysis (Equiv)
    /// <summary>
    /// Bit 1 when node 0 is node index 0 or closureLoop is nonzero, bit 2 the same for node 1, bit
    /// 4 when the element has more than two posts.
    /// </summary>
    int adjustmentFlags;

    /// <summary>
    /// Does nothing while stoppedUi is set. Step 0 lowers one voltage by 0.001, step 1 raises the
    /// same one back, and step 2 lowers volts[0] and volts[1] as bits 2 and 4 say. Each step ends
    /// with calculateCurrent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void doAdjust()
    {
      if (Circuit.stoppedUi)
        return;

      switch (_adjustStep++ % 3)
      {
        case 0:
          if ((adjustmentFlags & 1) != 0)
            volts[0] -= .001;
          else
            volts[1] -= .001;
          break;
        case 1:
          if ((adjustmentFlags & 1) != 0)
            volts[0] += .001;
          else
            volts[1] += .001;
          break;
        case 2:
          if ((adjustmentFlags & 2) != 0)
            volts[0] -= .001;
          if ((adjustmentFlags & 4) != 0)
            volts[1] -= .001;
          break;
      }
      calculateCurrent();
    }

    /// <summary>
    /// Fills adjustmentFlags from the node indices, closureLoop and the post count; it reads
    /// nodes[1], so it needs at least two nodes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void setupAdjust()
    {
      adjustmentFlags = 0;
      if (nodes[0] == 0 || Circuit.closureLoop != 0)
        adjustmentFlags |= 1;
      if (nodes[1] == 0 || Circuit.closureLoop != 0)
        adjustmentFlags |= 2;
      if (this.NPostCount > 2)
        adjustmentFlags |= 4;
    }
    #endregion

    #region Render Coloured Symbol Parts

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void setBlankColor(CrossGraphics.IGraphics g)
    {
      g.Color = CirSim.whiteColor;
    }

    /// <summary>
    /// While this element is being dragged, g.Color is left unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void setVoltageColor(CrossGraphics.IGraphics g, double volts)
    {
      if (Circuit.dragElm != this)
      {
        g.Color = W.getVoltageColor(g, volts);
      }
    }

    /// <summary>
    /// Only for elements of the main simulation. yellow flips the sign of the element's power,
    /// which decides between the red and green branches of setConductanceColor.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void setPowerColor(CrossGraphics.IGraphics g, bool yellow)
    {
      var d = Simulation;
      if (d == Circuit.SimulationMain)
        setPowerColor(g, d.getElmPower(this) * (yellow ? -1 : 1));
    }

    /// <summary>
    /// Scales by 0.00814, so a power of about 61.4 maps to 0.5.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void setPowerColor(CrossGraphics.IGraphics g, double w0)
    {
      var d = Simulation;
      if (d == Circuit.SimulationMain)
        setConductanceColor(g, w0 * 0.00814);
    }

    /// <summary>
    /// Positive values give red shades and zero or negative ones green shades, clamped at full
    /// strength. 0.5 gives (191,64,64); 0 takes the green branch and gives (128,128,128) gray.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void setConductanceColor(CrossGraphics.IGraphics g, double w0)
    {
      if (Circuit.dragElm != this)
      {
        int c2;
        if (w0 > 0)
        {
          w0 = Math.Min(w0, 1);
          c2 = (int)(128 * (1 - w0));
          g.Color = CrossGraphics.Color.FromArgb(128 + (int)(127 * w0), c2, c2);
        }
        else
        {
          w0 = Math.Min(-w0, 1);
          c2 = (int)(128 * (1 - w0));
          g.Color = CrossGraphics.Color.FromArgb(c2, 128 + (int)(127 * w0), c2);
        }
      }
    }
    #endregion Render Coloured Symbol Parts

    /// <summary>
    /// Strips a trailing "Elm" from the runtime class name, so "ResistorElm" becomes "Resistor";
    /// other names are returned as they are.
    /// </summary>
    public string ElementTypeName { [MethodImpl(MethodImplOptions.NoInlining)] get { var n = GetType().Name; return n.EndsWith("Elm") ? n.Substring(0, n.Length - 3) : n; } }

    /// <summary>
    /// Leaves the array untouched by default, so Infos then yields only nulls after the type name.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void getInfo(string[] arr)
    {
    }

    #region Property Getting (Equiv)

    /// <summary>
    /// CircuitElm is abstract, so the type check passes for any instance and the type name comes
    /// first. getInfo runs anew each time the sequence is enumerated, and slots it leaves empty are
    /// yielded as null. ScopeInfos and MeterInfos below work the same way.
    /// </summary>
    public IEnumerable<string> Infos { [MethodImpl(MethodImplOptions.NoInlining)] get { if (this.GetType() != typeof(CircuitElm)) yield return this.ElementTypeName; var arr = new string[InfoLength]; getInfo(arr); foreach (string s in arr) yield return s; } }
    public IEnumerable<string> ScopeInfos { [MethodImpl(MethodImplOptions.NoInlining)] get { if (this.GetType() != typeof(CircuitElm)) yield return this.ElementTypeName; var arr = new string[InfoLength]; getScopeInfo(arr); foreach (string s in arr) yield return s; } }
    public IEnumerable<string> MeterInfos
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      { if (this.GetType() != typeof(CircuitElm)) yield return this.ElementTypeName; var arr = new string[InfoLength]; getMeterInfo(arr); foreach (var s in arr) yield return s; }
    }

    #endregion

    #region Property Editing (Equiv)

    /// <summary>
    /// Each entry reads "Name=Value", using ValueText when set and Value.ToString() otherwise.
    /// </summary>
    public IEnumerable<string> EditParameters { [MethodImpl(MethodImplOptions.NoInlining)] get { foreach (var ei in EditInfos) { yield return ei.Name + "=" + (ei.ValueText != null ? ei.ValueText : ei.Value.ToString()); } } }

    /// <summary>
    /// Builds a new EditInfo on each read.
    /// </summary>
    public EditInfo DefaultEditInfo { [MethodImpl(MethodImplOptions.NoInlining)] get { return new EditInfo("Swap ends", this.Circuit.Subcircuits.Count, -1, -1, 1); } }
    #endregion

    #region Selection

    /// <summary>
    /// Selected only when the whole box lies inside r.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void selectRect(System.Drawing.Rectangle r)
    {
      // Deselects the element when its box is not inside r, so each call replaces the previous
      // selection state.
      Selected = r.Contains(boundingBox);
    }

    #endregion

    /// <summary>
    /// Elements report that they cannot flip unless they override this; the default Flip does
    /// nothing.
    /// </summary>
    public virtual bool CanFlip { [MethodImpl(MethodImplOptions.NoInlining)] get { return false; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Flip()
    {
      // do nothing by default
    }
  }
}
