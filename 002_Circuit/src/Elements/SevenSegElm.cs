using System;
using System.Linq;
using CrossGraphics;
using System.Collections.Generic;

namespace Circuit.Elements
{
	/// <summary>
	/// Seven-segment display chip. The common-anode flag inverts the drive level before it becomes
	/// a brightness.
	/// </summary>
	public class SevenSegElm : ChipElm
	{
		#region Constants

		protected const int FLAG_COMMON_ANODE = 4;

		#endregion

		#region Properties

		public override string DescriptionText => Strings.Get("sevensegelm");
		public override string WikipediaUrl => "Seven-segment_display.html";

		public bool IsCommonAnode
		{
			set => SetFlagBits(FLAG_COMMON_ANODE, value);
		}
		#endregion

		protected override void CreatePins()
		{
			SetSizeF(32, 64);
			Sim.sevenSegLines = new[] {10f, 32.4f, 22, 32.4f, 16, 40, 16, 56, 22, 64, 10, 56, 10.4f, 40, 16, 24, 22, 32, 22, 16, 16, 8};
			Sim.sevenSegX = new[] {13f, 19, 26};
			Sim.sevenSegY = new[] {33f, 41, 48, 55, 63};
			Sim.sevenSegFilled = true;
			Sim.sevenSegNums = new[] {63, 6, 91, 79, 102, 109, 125, 7, 127, 111};
			// Pin indices do not follow letter order: C is pin 5 and D is pin 2.
			var indices = new Dictionary<string, int> { { "A", 0 },{ "B", 1 },{ "C", 5 },{ "D", 2 },{ "E", 3 },{ "F", 4 },{ "G", 6 },{ "DP", 7 },{ "com", 8 },{ "Gr", 9 } };
			CreatePinsFrom(indices);
		}

		protected override void draw(IGraphics g)
		{
			if (Label != null)
				DrawTextCenteredLabel(g, this.Label, 16, 32);
			var sevenSegCommonLeftEdge = 22;
			var sevenSegSpacing = (GetFlagBits(FLAG_COMM) != 0) ? 5.0 : (Flags.HasFlag(FLAG_COMMON_ANODE) ? 5.6 : 6.0);
			// Segments 0-6 take their colour from their voltage, with negatives clamped to 0.
			// Segment 7 is the decimal point, drawn as a dot at pin 7 in a fixed colour.
			for (int segment = 0; segment != 8; segment++) {
				setColor(g, segment == 7 ? 0 : (int)Math.Max(SegmentVoltage(segment), 0));
				for (int i = 0; i < Sim.sevenSegLines.Length; i += 2) {
					int fromX = (int)Sim.sevenSegLines[i];
					int fromY = (int)Sim.sevenSegLines[i + 1];
					int toX, toY;
					// The last coordinate pair joins back to the first, closing the outline.
					if (i + 2 == Sim.sevenSegLines.Length) {
						toX = (int)Sim.sevenSegLines[0];
						toY = (int)Sim.sevenSegLines[1];
					}
					else {
						toX = (int)Sim.sevenSegLines[i + 2];
						toY = (int)Sim.sevenSegLines[i + 3];
					}
					if (segment == 7)
					{
						g.FillCircle(Color.Red, this.PinPosition[7], 2);
						break;
					}
					int arrowPointX = (int)(sevenSegCommonLeftEdge + sevenSegSpacing * segment);
					int arrowPointY = GetFlagBits(FLAG_ROUND) != 0 ? 4 : 0;
					if (fromY == arrowPointY && toY == arrowPointY && toX == arrowPointX) {
							 ErcPoint [] polygon = {
								new CircuitPoint(PinPosition[segment].X, PinPosition[segment].Y),
								new CircuitPoint((int)Sim.sevenSegLines[i], (int)Sim.sevenSegLines[i + 1]),
								new CircuitPoint((int)Sim.sevenSegLines[i + 2], (int)Sim.sevenSegLines[i + 3])
							};
							g.FillPolygon(Color.Red, polygon);
									break;
					}
				}
			}
			// When the low bit of FLAG_COMM is set, no common block is drawn.
			if ((GetFlagBits(FLAG_COMM) & 1) != 0)
				return;
			setColor(g, (int)Math.Max(SegmentVoltage(8), 0));
			int sevenSegCommonBump = (GetFlagBits(FLAG_COMM) == 2) ? 4 : 0;
			var comSegment = new List<CircuitPoint> {
				new CircuitPoint(PinPosition[2].X - sevenSegCommonBump, PinPosition[2].Y - comBlockYOffset(Sim, g)),
				new CircuitPoint(PinPosition[5].X - sevenSegCommonBump, PinPosition[5].Y + comBlockYOffset(Sim, g)),
				new CircuitPoint(PinPosition[4].X + sevenSegCommonBump, PinPosition[4].Y + comBlockYOffset(Sim, g)),
				new CircuitPoint(PinPosition[3].X + sevenSegCommonBump, PinPosition[3].Y - comBlockYOffset(Sim, g)),
			};
			// FLAG_COMM value 2 reverses the vertex order of the common block.
			if (GetFlagBits(FLAG_COMM) == 2)
				comSegment = comSegment.ToArray().Reverse().ToList();

			g.FillPolygon(Color.Red, comSegment.ToArray());
		}

		/// <summary>
		/// Drive level p is expected in 0..5; common anode uses 5 - p. Brightness is p*255/5, e.g.
		/// 3 gives 153. A level of 6 wraps through the byte mask to 306 &amp; 0xFF = 50.
		/// </summary>
		void setColor(IGraphics g, int p)
		{
			if (Flags.HasFlag(FLAG_COMMON_ANODE))
				p = 5 - p;
				const int lum = 255;
				int col = (int)(p * lum / 5) & 0xFF;
			var col2 = Colors.Red;
			if (col2 == Colors.Black)
					col2 = Colors.DarkGrey;
			Color col3 = (col > 200)
				? col2 : (col2 == Colors.Red)
				  ? Colors.Pink
				  : new Color(Colors.Red.R + col, Colors.Red.G + col, Colors.Red.B + col);

			g.FillColor = col3;
			g.Color = col3;
			g.DrawLine(Colors.White, new CircuitPoint(0,0), new CircuitPoint(1,1));
		}

		public override void setEditValue(int n, EditInfo ei)
		{
			// Index 1 is the common-anode checkbox. All other indices go to the chip base.
			if (n == 1)
			{
				SetFlagBits(FLAG_COMMON_ANODE, ei.Checkbox.Checked);
				return;
			}
			base.setEditValue(n, ei);
		}
	}
}
