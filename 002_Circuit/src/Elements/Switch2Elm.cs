using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements
{
	/// <summary>
	/// Multi-position switch. The contact in use is node 2 - position, so position must stay in
	/// 0..2.
	/// </summary>
	public class Switch2Elm : SwitchElm
    {
		public const int FLAG_SHORT = 16;

		CircuitPoint[] swposts;
		CircuitPoint[] swpoles;

		public override string WikipediaUrl => "Rotary_switch.html";

		public bool IsShort
		{
			set => SetFlag(FLAG_SHORT, value);
		}
		public override bool IsPolarityReversible => false;

		/// <summary>
		/// Reads the position, whether it is momentary, and the name shown beside it.
		/// </summary>
		public Switch2Elm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
		{
			posCount = 3;
			if (st != null && st.hasMoreTokens())
				_switchName = undumpText(st.nextToken());
		}

		public override int GetTypeId() => 'S';

		public override string dump() => base.dump() + " " + dumpText(_switchName);

		string _switchName = "switch";

		/// <summary>
		/// Post 0 is the common contact at point1; post 1 is at point2 and post 2 a grid step beside
		/// it.
		/// </summary>
		public override int NPostCount => 3;

		public override CircuitPoint Post(int i) => i == 2 ? _throw2 : base.Post(i);

		CircuitPoint _throw2 = new CircuitPoint();

		/// <summary>
		/// Where the lever points when flipped to the second contact.
		/// </summary>
		CircuitPoint _flipSwitchPosition => _throw2;

		/// <summary>
		/// The switch's name beside it.
		/// </summary>
		void DrawLabels(IGraphics g)
		{
			g.DrawString(_switchName ?? "", point2);
		}

		public override void UpdatePoints()
		{
			base.UpdatePoints();
			_throw2 = point2 + (point2 - point1).setLength(16).rotate90();
		}

		protected override void draw(IGraphics g)
		{
            // The lever turns about post 0 to post 1 (position 0) or post 2 (position 1).
            swposts = new[] {point2, _throw2};
            swpoles = new[] {point1, _flipSwitchPosition, point2};
			// With the short flag set, a positive dot count is reversed.
			if (_flags.HasFlag(FLAG_SHORT) && curcount > 0)
				curcount = -curcount;

			drawPosts(g);
			DrawVoltages(g);
			DrawSwitch(g);
			DrawHandle(g, -2);

			g.DrawPolygon(swpoles[2 - position], 3, 16, ClosePath.Open, Color.Black, FillMode.Solid);
			g.DrawCircle(Color.Black, swpoles[0], 3);
			g.DrawCircle(Color.Black, swpoles[1], 3);
			DrawLabels(g);
		}

		public override void calculateCurrent()
        {
            // The current through the closed contact (post 1 at position 0, post 2 at position 1).
            current = position < 2 ? (volts[0] - volts[1 + position]) / resistance : 0;
            if (_flags.HasFlag(FLAG_SHORT) && current != 0)
                current = 1e9 * current;
        }

        public override void stamp()
        {
            Simulation.StampNonLinear(nodes[0]);
            Simulation.StampNonLinear(nodes[1]);
            // Position 0 closes post 0 to post 1, position 1 closes it to post 2, and any other
            // position leaves both open.
            Simulation.StampResistor(nodes[0], nodes[1], position == 0 ? resistance : 1e9);
            Simulation.StampResistor(nodes[0], nodes[2], position == 1 ? resistance : 1e9);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = _switchName; getBasicInfo(arr);
            arr[2] = "Ron = " + getUnitText(resistance, CirSim.OhmString);
            arr[3] = "Roff = " + getUnitText(1e9, CirSim.OhmString);
            arr[4] = "I = " + getCurrentText(current);
            // Positions 0 and 1 measure against node 1; higher positions measure against node 2.
            arr[5] = "Vd = " + getVoltageText(volts[0] - volts[position < 2 ? 1 : 2]);
        }

        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Resistance", resistance) { UnitText = CirSim.OhmString },
            new EditInfo("Short", _flags.HasFlag(FLAG_SHORT)), new EditInfo("Name", _switchName, ""));

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    resistance = ei.Value;
                    break;
                case 1:
                    IsShort = ei.checkbox.Checked;
                    break;
                case 2:
                    _switchName = ei.textf.Text;
                    break;
            }
        }
    }
}
