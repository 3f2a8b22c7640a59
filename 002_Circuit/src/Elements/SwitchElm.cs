using CrossGraphics;
using System.Collections.Generic;

namespace Circuit.Elements
{
	/// <summary>
	/// Two-terminal switch. Position 0 is closed with the set resistance; any other position stamps
	/// 1e9. A momentary switch toggles on touch.
	/// </summary>
	public class SwitchElm : CircuitElm
	{
		#region Constants

		bool _momentaryPressed;

		protected int position;
		protected int posCount;

		CircuitPoint sps, sps2, mp1, mp2;
		protected const int ContactRadius = 8;

		int _interactionStartPosition;

		#endregion

		#region Properties

		public override string DescriptionText => Strings.Get("switch");
		public override string WikipediaUrl => "Switch.html";

		public bool IsMomentary { get; protected set; }

		public override bool IsPolarityReversible => false;
		#endregion

		public override void UpdatePoints()
		{
			// The handle is offset by 3*dsign except at position 1, where it sits on the line.
			var l = 3.0*dsign;
			if (position == 1)
				l = 0;
			CalcLeads(32);
			sps = new CircuitPoint();
			sps2 = new CircuitPoint();
			InterpolateP(0.5, l, sps);
			InterpolateP(0.5, l - 0.2, sps2);
			mp1 = new CircuitPoint();
			mp2 = new CircuitPoint();
			InterpolateP(0.5, 0.4, mp1);
			InterpolateP(0.5, 0.2, mp2);
		}

		protected override void draw(IGraphics g)
		{
			int i;
			for (i = 0; i != 2; i++)
			{
				// A non-momentary switch draws the lead whose index differs from its position. A
				// momentary one draws both leads only while pressed.
				if (!((i != position || IsMomentary) && (!IsMomentary || _momentaryPressed)))
					continue;
				var color = Color.RGB(0.78, 0.65, 0, 1);
				g.DrawLine(color, PostPosition[i], _plates[i]);
			}

			if (CurCount != 0 || Sim.simulationRunning)
			{
				sps = position == 0 ? PostPosition[1] : PostPosition[0];
				var l = CurCount;
				if (position == 0)
					l = -1.0*l;
				drawDots(sps, sps2, l);
				drawDots(_plates[position], _plates[1], l);
			}

			DrawVoltages(g);
			DrawSwitch(g);
		}

		public override bool UserInteractionEnabled => IsMomentary;
		#region CircuitElm Interface

		/// <summary>
		/// Press and release each toggle once. Analysis is requested again only if the position
		/// actually changed.
		/// </summary>
		public override void TouchesBegan(CanvasTouch[] touches)
		{
			base.TouchesBegan(touches);
			if (!IsMomentary)
				return;
			var l = position;
			_momentaryPressed = true;
			toggle(Sim.elmList);
			if (position != l)
				Sim.needAnalyze();
		}

		public override void TouchesEnded(CanvasTouch[] touches)
		{
			base.TouchesEnded(touches);
			if (!IsMomentary)
				return;
			var l = position;
			_momentaryPressed = false;
			toggle(Sim.elmList);
			if (position != l)
				Sim.needAnalyze();
		}

		/// <summary>
		/// A cancelled touch counts as a release, so a momentary switch does not stay held.
		/// </summary>
		public override void TouchesCancelled(CanvasTouch[] touches)
		{
			TouchesEnded(touches);
		}

		public override void calculateCurrent()
		{
			Current = Volts[0] - Volts[1];
		}

		public override void stamp()
		{
			CircuitManager.StampNonLinear(NodeIndices[0]);
			CircuitManager.StampNonLinear(NodeIndices[1]);
			CircuitManager.StampResistor(NodeIndices[0], NodeIndices[1], position == 0 ? resistance : 1e9);
		}

		/// <summary>
		/// Every other momentary switch is set to position 1 before this one advances. posCount
		/// must be nonzero; with 2, the position goes 0, 1, 0.
		/// </summary>
		public virtual void toggle(IEnumerable<CircuitElm> elmList)
		{
			foreach (var ce in elmList.WithElementsOfType<SwitchElm>())
				if (ce != this && ce.IsMomentary)
					ce.position = 1;
			position = ((position + 1)%posCount);
			Sim.needAnalyze();
		}

		public override void getInfo(string[] arr)
		{
			arr[0] = "switch";
			GetBasicInfo(arr);
		}

		public override void setEditValue(int n, EditInfo ei)
		{
		}
		#endregion
	}
}
