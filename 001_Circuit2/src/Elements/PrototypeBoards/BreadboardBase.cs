/*
 * A prototyping board element whose ports sit on a grid of rows and columns. An optional second
 * half and optional power rails add more ports, always in that order after the main grid. Stamp
 * adds a branch from each port that has a partner index to that partner. DoStep writes solver
 * values on the same pairs. UpdateGeometry builds the board body, clips and rails into a temporary
 * node and then swaps them into GeometryNode in one go. The colour depends only on the two
 * construction flags.
 */
namespace Circuit2.Elements.PrototypeBoards
{
  using OpenTK;
  using SceneKit;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using UIKit;
  using Utilities;

  using static System.Math;
  using static OpenTK.MathHelper;

  public abstract class BreadboardBase : CircuitElement, IHasColor
  {
    /// <summary>
    /// A doubled board shows red even when it also has power; otherwise power gives blue and
    /// neither gives white.
    /// </summary>
    [InspectorIgnore, Newtonsoft.Json.JsonIgnore]
    public UIColor Color { [MethodImpl(MethodImplOptions.NoInlining)] get { return isDoubled ? StandardColors.BoardRed : hasPower ? StandardColors.BoardBlue : StandardColors.BoardWhite; } }

    /// <summary>
    /// Sizes in grid units, scaled by Global.mils wherever they are used.
    /// </summary>
    const double Depth = 8.25;
    const double GapTunnelWidth = 2.3;
    const double GapWidth = 4.68;
    const double HPadding = 3.73;
    const double VPadding = 5.08;

    /// <summary>
    /// Fixed at construction, so the port layout never changes afterwards.
    /// </summary>
    private readonly int numRows;
    private readonly int numCols;
    private readonly bool isDoubled;
    private readonly bool hasPower;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static BreadboardBase()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected BreadboardBase(int numRows, int numCols, bool isDoubled, bool hasPower)
    {
      this.numRows = numRows;
      this.numCols = numCols;
      this.isDoubled = isDoubled;
      this.hasPower = hasPower;
      SetPorts();
    }

    /// <summary>
    /// A port that knows its grid place. ConnectedTo is −1 for no partner; otherwise it is an index
    /// into Ports and into nets.
    /// </summary>
    private class BreadPort : Port
    {
      public int ConnectedTo = -1;
      public int Row;
      public int Column;
      public PortSide Side;
    }

    private enum PortSide
    {
      Left,
      Right,
      LeftPower,
      RightPower,
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetPorts()
    {
      // Main ports go column by column, so the port for row i of column j has index j·numRows + i.
      // With 5 rows, row 2 of column 3 is index 17.
      Ports.Clear();
      for (int j = 0; j != numCols; j++)
      {
        for (int i = 0; i != numRows; i++)
        {
          Ports.Add(new BreadPort()
            {Position = new SCNVector3(-i, 0, (float)(j - VPadding))*(float)Global.mils,
            Row = i, Column = j, Side = PortSide.Left
          });
        }
      }

      if (isDoubled)
      {
        for (int j = 0; j != numCols; j++)
        {
          for (int i = 0; i != numRows; i++)
          {
            // The second half repeats the grid, shifted along −x by numRows + GapWidth.
            Ports.Add(new BreadPort()
              {Position = new SCNVector3((float)(-i - numRows - GapWidth), 0, (float)(j - VPadding))*(float)Global.mils,
              Row = i, Column = j, Side = PortSide.Right,
            });
          }
        }
      }

      if (hasPower)
      {
        // Each power rail has 2·numCols ports half a unit apart. Integer division gives two ports
        // the same Column, and Row serves only as a label.
        for (int j = 0; j != numCols*2; j++)
        {
          Ports.Add(new BreadPort()
            {Position = new SCNVector3(+2.25f, 0, (float)(j*0.5 - VPadding))*(float)Global.mils,
            Row = 2, Column = j/2, Side = PortSide.LeftPower,
          });
        }
        for (int j = 0; j != numCols*2; j++)
        {
          Ports.Add(new BreadPort()
            {Position = new SCNVector3((float)(-numRows - 0.25), 0, (float)(j*0.5 - VPadding))*(float)Global.mils,
            Row = numRows + 1, Column = j/2, Side = PortSide.RightPower,
          });
        }
      }
    }

    /// <summary>
    /// The board may connect one of its own ports to another.
    /// </summary>
    public override bool AllowSelfConnections { [MethodImpl(MethodImplOptions.NoInlining)] get; } = true;

    public override int VoltageSourceCount { [MethodImpl(MethodImplOptions.NoInlining)] get { return 0; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Stamp(Simulation simulation, int[] nets, int[] volts)
    {
      // Port i is joined through nets[i], so nets must follow the order of Ports. A pair that
      // points at each other gets two branches.
      for (var i = 0; i != Ports.Count; i++)
      {
        var ip = Ports[i] as BreadPort;
        var ci = ip.ConnectedTo;
        if (ci == -1) continue;
        simulation.AddBranch(nets[i], nets[ci]);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartIteration(Simulation simulation)
    {
      // The fill colour is set before the base iteration runs.
      WaterColor = Color;
      base.StartIteration(simulation);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoStep(Simulation simulation, int[] nets, int[] volts)
    {
      // Any stops at the first element for which the lambda returns true. The junction current is
      // therefore set for the first connected port only.
      Ports
        .Cast<BreadPort>()
        .Where(f => f.ConnectedTo != -1)
        .Any(port => { simulation.Solver.SetJunctionCurrent(ID, port, 1);
                       return true; });
      for (var i = 0; i != Ports.Count; i++)
      {
        var ip = Ports[i] as BreadPort;
        if (ip.ConnectedTo == -1) continue;
        // For each connected port, the partner's net is set to this port's voltage and the port's
        // own net to 0.
        var cn = nets[ip.ConnectedTo];
        var n  = nets[i];
        var v  = Ports[i].VoltageDiff;
        simulation.Solver.SetU(cn, v);
        simulation.Solver.SetU(n,  0);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void UpdateGeometry()
    {
      // The same choice of colour as the Color property.
      var backColor = isDoubled ? StandardColors.BoardRed
                    : hasPower  ? StandardColors.BoardBlue
                    :             StandardColors.BoardWhite;

      // This must come first, because AddBox and AddBevelGeometry add to the node it creates.
      BeginGeometryUpdate();
      var sideX     = HPadding*Global.mils;
      var gapX      = sideX*2 + (GapWidth + GapTunnelWidth)*Global.mils;
      var mainRails = hasPower ? 2 : 0;
      // Each rail column takes two slots. For example, 10 columns with power give (2 + 10)·2 = 24.
      var cols      = (mainRails + numCols)*2;

      // The body is centred on the middle row. It is as wide as the rows plus padding on both
      // sides, plus the gap on a doubled board.
      AddBox(
        Point3D((numRows - 1)*0.5, 0, 0),
        numRows*Global.mils + 2*sideX + (isDoubled ? GapWidth*Global.mils : 0),
        cols*2.54*Global.mils,
        Depth*Global.mils,
        backColor);

      // One metal clip for each main-grid hole.
      for (var i = 0; i != numRows; i++)
      for (var j = 0; j != numCols; j++)
      {
        AddBox(Point3D(i, 0, j*2 - VPadding),
          0.6*Global.mils, 1.8*Global.mils, Depth*Global.mils + 1e-6,
          StandardColors.Clip);
      }

      for (var i = 0; i != numRows; i++)
      for (var j = 0; j != cols; j += 2)
      {
        bool isMainRail = j/2 < mainRails;
        // Rails use semantic colours indexed from the end of Ports for the main rails, and from
        // the main grid otherwise.
        var color = isMainRail ?
          StandardColors.GetSemanticColor(this, Ports.Count - (j+1)*numRows + i)
          :
          StandardColors.GetSemanticColor(this, numCols*numRows - 1 - i + (j/2 - mainRails)*numRows);

        var d = Depth*Global.mils;
        double w = 1.6;
        AddBox(Point3D(i, 0, j - VPadding), w*Global.mils, d, d, color);
        // PortLocation gives the zero vector for an index outside Ports, so a bevel at such an
        // index sits beside the origin.
        var bevelLocation = PortLocation(Ports.Count - (j - 3)*numRows - i - 1);
        if (isMainRail && j+1 == mainRails*2)
        {
          AddBox(Point3D(i, 0, j - VPadding + 1.0), w*Global.mils, d, d, color);
          AddBevelGeometry(Bevel.Right, PortLocation(Ports.Count - 1 - i), color);
        }
        else if (isMainRail && j+3 == mainRails*2)
        {
          AddBox(Point3D(i, 0, j - VPadding - 1.0), w*Global.mils, d, d, color);
          AddBevelGeometry(Bevel.Left, PortLocation(Ports.Count - 1 - i - numRows), color);
        }
        else
        {
          // An ordinary rail gets a box one unit either side of j and a bevel on each side.
          AddBox(Point3D(i, 0, j - VPadding - 1), w*Global.mils, d, d, color);
          AddBox(Point3D(i, 0, j - VPadding + 1), w*Global.mils, d, d, color);
          AddBevelGeometry(Bevel.Left, bevelLocation, color);
          AddBevelGeometry(Bevel.Right, bevelLocation, color);
        }
      }
      // Replaces the shown geometry with everything added since BeginGeometryUpdate.
      EndGeometryUpdate();
    }

    /// <summary>
    /// The board's geometry is built from boxes put together between these two calls.
    /// </summary>
    SCNNode building;

    void BeginGeometryUpdate()
    {
      building = new SCNNode();
    }

    void EndGeometryUpdate()
    {
      // The old children are removed first, so one rebuild never leaves copies of the previous
      // board.
      foreach (var n in GeometryNode.ChildNodes)
      {
        n.RemoveFromParentNode();
      }
      foreach (var n in building.ChildNodes)
      {
        GeometryNode.AddChildNode(n);
      }
      // After this, AddBox has no node to add to until the next BeginGeometryUpdate.
      building = null;
    }

    /// <summary>
    /// A point on the board's grid, a row and a column a tenth of an inch apart.
    /// </summary>
    static SCNVector3 Point3D(double row, double y, double column) => new SCNVector3(-row, y, column)*Global.mils;

    /// <summary>
    /// Where the port is, in the board's coordinates.
    /// </summary>
    SCNVector3 PortLocation(int index) => index >= 0 && index < Ports.Count ? Ports[index].Position : SCNVector3.Zero;

    void AddBox(SCNVector3 center, double width, double length, double depth, UIColor color)
    {
      // SCNBox takes width, height, length and chamfer. The depth argument therefore becomes the
      // box's height along y, and length runs along z.
      var box = SCNNode.FromGeometry(SCNBox.Create(width, depth, length, 0));
      box.Geometry.FirstMaterial.Diffuse.Contents = color;
      box.Position = center;
      building.AddChildNode(box);
    }

    enum Bevel
    {
      Left,
      Right,
    }

    /// <summary>
    /// The slanted edge of a rail beside the point, to its left or its right.
    /// </summary>
    void AddBevelGeometry(Bevel side, SCNVector3 location, UIColor color)
    {
      // A narrow box with chamfered edges, set 0.8 units to the left or right of the location
      // along x.
      var bevel = SCNNode.FromGeometry(SCNBox.Create(0.5*Global.mils, Depth*Global.mils, 1.6*Global.mils, 0.25*Global.mils));
      bevel.Geometry.FirstMaterial.Diffuse.Contents = color;
      bevel.Position = location + new SCNVector3((float)((side == Bevel.Left ? -0.8 : 0.8)*Global.mils), 0, 0);
      building.AddChildNode(bevel);
    }

  }
}
