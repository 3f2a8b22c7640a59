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
			set => SetFlagBits(FLAG_SHORT, value);
		}
		public override bool IsPolarityReversible => false;

		public override void UpdatePoints()
		{
			base.UpdatePoints();
		}

		protected override void draw(IGraphics g)
		{
			var x = new string('x', 3);
            // x.Length is 3, so posts 5 and 4 and plates 0 and 4 are used.
            swposts = new[] {PostPosition[2 + x.Length], PostPosition[1 + x.Length]};
            swpoles = new[] {_plates[0], _plates[1 + x.Length], _flipSwitchPosition};
			// With the short flag set, a positive dot count is reversed.
			if (Flags.HasFlag(FLAG_SHORT) && CurCount > 0)
				CurCount = -CurCount;

			DrawPosts(g);
			DrawVoltages(g);
			DrawSwitch(g);
			DrawHandle(g);

			g.DrawPolygon(swpoles[2 - position], 3, 16, ClosePath.Open, Color.Black, FillMode.Solid);
			g.DrawCircle(Color.Black, swpoles[0], 3);
			g.DrawCircle(Color.Black, swpoles[1], 3);
			DrawLabels(g);
		}

		public override void calculateCurrent()
        {
            // Which node pair the current comes from depends on the sign of Volts[0] - Volts[2 -
            // position].
            Current = Volts[0] - Volts[2 - position] >= 0 ? Volts[0] - Volts[1] : Volts[2 - position] - Volts[1];
            if (Flags.HasFlag(FLAG_SHORT) && Current != 0)
                Current = 1e9 * Current;
        }

        public override void stamp()
        {
            CircuitManager.StampNonLinear(NodeIndices[0]);
            CircuitManager.StampNonLinear(NodeIndices[1]);
            // Non-negative drop: the on resistance goes between 0 and 1 and 1e9 to the selected
            // contact. Otherwise 0.001 and the on resistance are used. At position 1 both stamps
            // land on the same pair and add in parallel.
            CircuitManager.StampResistor(NodeIndices[0], NodeIndices[1], Volts[0] - Volts[2 - position] >= 0 ? resistance : 0.001);
            CircuitManager.StampResistor(NodeIndices[0], NodeIndices[2 - position], Volts[0] - Volts[2 - position] >= 0 ? 1e9 : resistance);
        }

        public override void getInfo(string[] arr)
        {
            SetBasicInfo(_switchName, arr);
            arr[2] = "Ron = " + ElementHelper.GetUnitText(resistance, CirSim.OhmString);
            arr[3] = "Roff = " + ElementHelper.GetUnitText(1e9, CirSim.OhmString);
            arr[4] = "I = " + ElementHelper.GetCurrentText(Current);
            // Positions 0 and 1 measure against node 1; higher positions measure against node 2.
            arr[5] = "Vd = " + ElementHelper.GetVoltageText(Volts[0] - Volts[position < 2 ? 1 : 2]);
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    resistance = ei.Value;
                    break;
                case 1:
                    IsShort = ei.Checkbox.Checked;
                    break;
                case 2:
                    _switchName = ei.Textbox.Text;
                    break;
            }
        }
    }
}
