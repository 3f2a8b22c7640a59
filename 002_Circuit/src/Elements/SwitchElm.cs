/*
 * A two-post switch. Position 0 stamps a small on resistance between the posts, and any other
 * position stamps 1e9 Ω; calculateCurrent uses the same two values. toggle steps the position
 * through posCount values and asks the circuit to be analysed again. A momentary switch toggles on
 * each press and each release of a touch, and every toggle first sets every other momentary switch
 * in the list to position 1. UpdatePoints sets the leads, lever tips and plates that draw,
 * DrawVoltages and DrawSwitch read, and derived classes reuse these helpers.
 */
using CrossGraphics;
using System.Collections.Generic;
using System.Linq;

namespace Circuit.Elements
{
	public class SwitchElm : CircuitElm
	{
		#region Constants

		bool _momentaryPressed;

		/// <summary>
		/// position 0 is closed. posCount is the number of positions toggle cycles through: 2 here,
		/// more in a class that raises it.
		/// </summary>
		protected int position;
		protected int posCount;

		CircuitPoint leverTip, leverTip2, mp1, mp2;
		protected const int ContactRadius = 8;

		int _interactionStartPosition;

		#endregion

		/// <summary>
		/// The on resistance is not dumped, so every switch read from a dump starts at 1 mΩ.
		/// </summary>
		protected double resistance = 1e-3;

		/// <summary>
		/// The common point of a switch with more throws, and its state: closed, with several
		/// throws, measured across the open pole, closed when at rest.
		/// </summary>
		protected CircuitPoint cpos = new CircuitPoint();
		protected bool closed => position == 0;
		protected bool multiThrow => posCount > 2;
		protected bool openhs;
		protected bool defaultClosed => position == 0;

		/// <summary>
		/// Whether the info lines stop before the debugging ones.
		/// </summary>
		protected bool getDebugInfo;

		/// <summary>
		/// The contacts' ends, where the lever meets them.
		/// </summary>
		protected CircuitPoint[] _plates = newPointArray(5);

		/// <summary>
		/// Reads the position (0 closed, 1 open) and whether the switch is momentary.
		/// </summary>
		public SwitchElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
		{
			posCount = 2;
			if (st != null)
			{
				// The position is read first, then the momentary flag, matching the order dump
				// writes them.
				position = st.nextInt();
				IsMomentary = st.nextBoolean();
			}
		}

		public override int GetTypeId() => 's';

		public override string dump() => base.dump() + " " + position + " " + IsMomentary.ToString().ToLowerInvariant();

		#region Properties

		public override string DescriptionText => Strings.Get("switch");
		public override string WikipediaUrl => "Switch.html";

		public bool IsMomentary { get; protected set; }

		public override bool IsPolarityReversible => false;
		#endregion

		public override void UpdatePoints()
		{
			base.UpdatePoints();
			// At position 0 the lever tip sits 3 units to the side of the midpoint, following
			// dsign; at position 1 it lies on the axis. leverTip2 is 0.2 further along that same
			// side offset.
			var l = 3.0*dsign;
			if (position == 1)
				l = 0;
			calcLeads(32);
			leverTip = new CircuitPoint();
			leverTip2 = new CircuitPoint();
			interpPoint(lead1, lead2, leverTip, 0.5, l);
			interpPoint(lead1, lead2, leverTip2, 0.5, l - 0.2);
			mp1 = new CircuitPoint();
			mp2 = new CircuitPoint();
			interpPoint(lead1, lead2, mp1, 0.5, 0.4);
			interpPoint(lead1, lead2, mp2, 0.5, 0.2);
			PostPosition = new[] { point1, point2 };
			_plates[0] = lead1;
			_plates[1] = lead2;
		}

		protected override void draw(IGraphics g)
		{
			int i;
			for (i = 0; i != 2; i++)
			{
				// A switch that is not momentary draws only the lead of the post that differs from
				// its position; at position 0 that is post 1. A momentary switch draws both leads,
				// and only while pressed.
				if (!((i != position || IsMomentary) && (!IsMomentary || _momentaryPressed)))
					continue;
				var color = Color.RGB(0.78, 0.65, 0, 1);
				g.DrawLine(color, PostPosition[i], _plates[i]);
			}

			if (curcount != 0 || Circuit.SimIsRunning)
			{
				leverTip = position == 0 ? PostPosition[1] : PostPosition[0];
				var l = curcount;
				// Dots run reversed while the switch is closed.
				if (position == 0)
					l = -1.0*l;
				drawDots(g, leverTip, leverTip2, l);
				drawDots(g, _plates[position], _plates[1], l);
			}

			DrawVoltages(g);
			DrawSwitch(g);
		}

		/// <summary>
		/// The leads in the colours of their voltages.
		/// </summary>
		protected void DrawVoltages(IGraphics g)
		{
			setVoltageColor(g, volts[0]);
			g.DrawLine(point1, lead1);
			setVoltageColor(g, volts[1]);
			g.DrawLine(point2, lead2);
		}

		/// <summary>
		/// The lever: from lead1 to the contact when closed, lifted off it when open.
		/// </summary>
		protected void DrawSwitch(IGraphics g)
		{
			g.Color = CirSim.whiteColor;
			// Closed, the lever reaches lead2; open, it ends at the lever tip.
			g.DrawLine(lead1, position == 0 ? lead2 : leverTip);
		}

		public override bool UserInteractionEnabled => IsMomentary;
		#region CircuitElm Interface

		public override void TouchesBegan(CanvasTouch[] touches)
		{
			base.TouchesBegan(touches);
			if (!IsMomentary)
				return;
			// The previous position is kept so that only a real change triggers reanalysis.
			var l = position;
			_momentaryPressed = true;
			toggle(Circuit.Elements);
			if (position != l)
				Circuit.SetNeedsAnalysis();
		}

		public override void TouchesEnded(CanvasTouch[] touches)
		{
			base.TouchesEnded(touches);
			if (!IsMomentary)
				return;
			var l = position;
			_momentaryPressed = false;
			toggle(Circuit.Elements);
			if (position != l)
				Circuit.SetNeedsAnalysis();
		}

		public override void TouchesCancelled(CanvasTouch[] touches)
		{
			// A cancelled touch counts as a release, so the switch does not stay pressed.
			TouchesEnded(touches);
		}

		public override void calculateCurrent()
		{
			// 1e9 matches the open resistance in stamp, so the reported current agrees with what
			// was stamped.
			current = (volts[0] - volts[1]) / (position == 0 ? resistance : 1e9);
		}

		public override void stamp()
		{
			Simulation.StampNonLinear(nodes[0]);
			Simulation.StampNonLinear(nodes[1]);
			Simulation.StampResistor(nodes[0], nodes[1], position == 0 ? resistance : 1e9);
		}

		public virtual void toggle(IEnumerable<CircuitElm> elmList)
		{
			// Other momentary switches go to position 1 before this switch moves.
			foreach (var ce in elmList.OfType<SwitchElm>())
				if (ce != this && ce.IsMomentary)
					ce.position = 1;
			// The position wraps around: with posCount 2, position 1 goes to 0.
			position = ((position + 1)%posCount);
			Circuit.SetNeedsAnalysis();
		}

		public override void getInfo(string[] arr)
		{
			arr[0] = "switch";
			getBasicInfo(arr);
		}

		/// <summary>
		/// There are no editable values.
		/// </summary>
		public override void setEditValue(int n, EditInfo ei)
		{
		}
		#endregion
	}
}
