/*
 * A solar cell modelled as a two-post nonlinear element. In each solver step doStep stamps a
 * diode, a shunt resistance and a constant light current between the posts, and calculateCurrent
 * evaluates the same parts to give the current delivered from post 0. SetupModel runs after the
 * constructor and after every edit: it replaces unset or too-small values with defaults and builds
 * a new diode from the forward drop. UpdatePoints works out the centre and the two line segments
 * that draw shows as the light arrows.
 */
using System;
using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements
{
	public class SolarCellElm : CircuitElm
	{
		#region Constants

		private const double MinVoc = 1e-06;
		private const double MinIl = 1e-06;
		private const double MinRs = 1e-06;
		const int GapSize = 8;

		#endregion

		#region Fields

		private double _voc;
		private double _ish;
		private double _rsh;
		private double _rs;
		private double _dForwardDrop;
		private double _tiltDegrees;
		private Diode _diode;

		CircuitPoint[] _arrow0;
		CircuitPoint[] _arrow1;
		CircuitPoint _center;

		#endregion

		/// <summary>
		/// Reads Voc, the light current, the shunt and series resistances and the diode's drop.
		/// </summary>
		public SolarCellElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
		{
			// Only the shunt resistance and the drop have defaults here; the other values stay
			// zero until SetupModel replaces them.
			_rsh = 51800;
			_dForwardDrop = .6;
			if (st != null && st.hasMoreTokens())
			{
				_voc = st.nextDouble();
				_ish = st.nextDouble();
				_rsh = st.nextDouble();
				_rs = st.nextDouble();
				_dForwardDrop = st.nextDouble();
			}
			SetupModel();
		}

		public override int GetTypeId() => 423;

		public override string dump() => base.dump() + " " + dumpValue(_voc) + " " + dumpValue(_ish) + " " + dumpValue(_rsh) + " " + dumpValue(_rs) + " " + dumpValue(_dForwardDrop);

		/// <summary>
		/// The scope chosen to show the cell, none once it carries no current.
		/// </summary>
		int scopeSelected;

		#region Properties

		public override string DescriptionText => Strings.Get("solarelement");
		public override string WikipediaUrl => "Solar_cell.html";
		#endregion

		private void SetupModel()
		{
			// A new cell ends up with Voc 36.48 V, a light current of 0.76 A and a series
			// resistance of 5.6e-6 Ω.
			if (_voc < 0.2)
				_voc = 36.48;
			if (_ish < MinIl)
				_ish = 0.76;
			// A shunt value within 0.01 Ω of 51800 is snapped to exactly 51800.
			if (Math.Abs(_rsh - 51800) < 0.01)
				_rsh = 51800;
			// An edited series resistance of 0.0005 Ω is raised to 1e-6 by setEditValue, then
			// replaced here with 5.6e-6 because it is under 0.001.
			if (_rs < 0.001)
				_rs = 0.0000056;

			// A new diode is built every time, so an edited forward drop takes effect.
			_diode = new Diode(_dForwardDrop);
		}

		#region CircuitElm implementation

		public override void stamp()
		{
			// Both nodes are marked nonlinear because doStep stamps the diode anew at each
			// iteration.
			Simulation.StampNonLinear(nodes[0]);
			Simulation.StampNonLinear(nodes[1]);
		}

		public override void doStep()
		{
			// The cell is its light current (into post 0) beside its diodes and its shunt
			// resistance, both from post 0 to post 1.
			var vd = volts[0] - volts[1];
			// The diode is linearised at the present voltage across the cell.
			_diode.doStep(Simulation, nodes[0], nodes[1], vd);
			Simulation.StampResistor(nodes[0], nodes[1], _rsh);
			Simulation.StampCurrentSource(nodes[1], nodes[0], _ish);
		}

		public override void UpdatePoints()
		{
			calcLeads(32);
			CircuitPoint p3 = Interpolate(0.5);
			_center = p3;
			var l = PostPosition[0].X - p3.X;
			var l2 = PostPosition[0].Y - p3.Y;
			// l4 = π/12 ≈ 0.262. It scales the unit normal (l10, −l11) that sets the second arrow
			// beside the first.
			const double l4 = Math.PI/2.0*30.0/180.0;
			var l5 = PostPosition[1].X - l;
			var l6 = PostPosition[1].Y - l2;
			_tiltDegrees = -Math.Atan2(l6, l5);
			_arrow0 = new [] {
				new CircuitPoint(
					(int)Math.Round(l + p3.X + (l5 + l)/2.0),
					(int)Math.Round(l2 + p3.Y + (l6 + l2)/2.0)
				),
				new CircuitPoint(
					(int)Math.Round(l + p3.X - (l5 + l)/2.0),
					(int)Math.Round(l2 + p3.Y - (l6 + l2)/2.0)
				)
			};
			CircuitPoint p5 = new CircuitPoint();
			var l7 = PostPosition[1].X - PostPosition[0].X;
			var l8 = PostPosition[1].Y - PostPosition[0].Y;
			// l9 is the post-to-post distance; l10 and l11 divide by it to give a unit normal.
			var l9 = Math.Sqrt(l7*l7 + l8*l8);
			var l10 = l8/l9;
			var l11 = l7/l9;
			p5.X = (int)Math.Round(l7/2.0 + p3.X + l4*l10 - l/2.0);
			p5.Y = (int)Math.Round(l8/2.0 + p3.Y - l4*l11 - l2/2.0);
			_arrow1 = new [] {
				new CircuitPoint(
					(int)Math.Round(l + p5.X + (l5 + l)/2.0),
					(int)Math.Round(l2 + p5.Y + (l6 + l2)/2.0)
				),
				new CircuitPoint(
					(int)Math.Round(l + p5.X - (l5 + l)/2.0),
					(int)Math.Round(l2 + p5.Y - (l6 + l2)/2.0)
				)
			};
		}

		protected override void draw(IGraphics g)
		{
			// The bounding box spans the posts, padded by half their distance.
			setBbox(PostPosition[0], PostPosition[1], distance(PostPosition[0], PostPosition[1])/2);

			g.DrawThickLine(Color.White, PostPosition[0], _center);
			g.DrawThickLine(Color.White, PostPosition[1], _center);

			g.DrawLine(Colors.White, _arrow0[0], _arrow0[1]);
			g.DrawLine(Colors.White, _arrow1[0], _arrow1[1]);

			updateDotCount();
			drawDots(g, PostPosition[0], _center, curcount);
			drawDots(g, _center, PostPosition[1], curcount);
			// When no dots move and a scope is active, the scope choice is cleared.
			if (curcount == 0 && Circuit.ActiveScope != null)
				scopeSelected = 0;
			drawPosts(g);
		}

		public override void calculateCurrent()
		{
			// The current the cell delivers from post 0: the light current less what its diodes
			// and its shunt resistance take.
			var vd = volts[0] - volts[1];
			// The shunt term alone at vd = 0.5 V is 0.5/51800 ≈ 9.7 µA, which is taken from the
			// 0.76 A light current along with the diode's share.
			current = _ish - _diode.doStep(vd) - vd / _rsh;
		}

		public override void getInfo(string[] arr)
		{
			arr[0] = "Solar cell";
			arr[1] = "Vd = " + getVoltageText(getVoltageDiff());
			arr[2] = "I = " + getCurrentText(current);
			arr[3] = "P = " + getUnitText(getPower(), "W");
		}

		public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Open-circuit voltage", _voc) { UnitText = "V" },
			new EditInfo("Light current", _ish) { UnitText = "A" }, new EditInfo("Shunt resistance", _rsh) { UnitText = CirSim.OhmString },
			new EditInfo("Series resistance", _rs) { UnitText = CirSim.OhmString }, new EditInfo("Diode forward drop", _dForwardDrop) { UnitText = "V" });

		public override void setEditValue(int n, EditInfo ei)
		{
			switch (n)
			{
				case 0:
					// Each value is clamped to its minimum before SetupModel applies its own
					// defaults; the shunt resistance is taken as entered.
					_voc = Math.Max(MinVoc, ei.Value);
					break;
				case 1:
					_ish = Math.Max(MinIl, ei.Value);
					break;
				case 2:
					_rsh = ei.Value;
					break;
				case 3:
					_rs = Math.Max(MinRs, ei.Value);
					break;
				case 4:
					_dForwardDrop = Math.Max(0, ei.Value);
					break;
			}
			SetupModel();
		}

		#endregion
	}
}
