/*
 * A seven-segment display built as a chip with ten pins: segments A–G, a decimal point, a common
 * pin and one more. A segment's state comes from its pin voltage measured against the common pin,
 * and the common-anode flag reverses the sign of that test. CreatePins must run before Digit and
 * draw, because it sets the chip size, the segment outline table and the digit bit patterns. draw
 * colours each segment by its pin voltage, marks the decimal point with a dot, and fills the
 * common block unless the FLAG_COMM bits hide it.
 */
using System;
using System.Linq;
using CrossGraphics;
using System.Collections.Generic;

namespace Circuit.Elements
{
	public class SevenSegElm : ChipElm
	{
		#region Constants

		/// <summary>
		/// This flag flips the lit test in IsLit and the brightness scale in setColor.
		/// </summary>
		protected const int FLAG_COMMON_ANODE = 4;
		/// <summary>
		/// Slanted ("round") segments.
		/// </summary>
		protected const int FLAG_ROUND = 8;
		/// <summary>
		/// Two bits for the common block: bit 0 hides it, value 2 draws it mirrored.
		/// </summary>
		protected const int FLAG_COMM = 0x30;

		#endregion

		public SevenSegElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
		{
		}

		public override int GetTypeId() => 157;

		/// <summary>
		/// The outline of a segment and the digit patterns (bit i lights segment i), shared by the
		/// drawing code.
		/// </summary>
		float[] sevenSegLines, sevenSegX, sevenSegY;
		bool sevenSegFilled;
		int[] sevenSegNums;

		/// <summary>
		/// A segment is lit when its pin is more than 2.5 V above the common pin (below it for a
		/// common anode).
		/// </summary>
		public bool IsLit(int segment)
		{
			// volts[8] is the "com" pin. A segment at 5 V with com at 0 V gives v = 5, which is
			// lit; with a common anode, a segment is lit only when it is more than 2.5 V below
			// com.
			double v = volts[segment] - volts[8];
			return _flags.HasFlag(FLAG_COMMON_ANODE) ? v < -2.5 : v > 2.5;
		}

		/// <summary>
		/// The digit the lit segments A-G show, or -1 when they show none.
		/// </summary>
		public int Digit
		{
			get
			{
				int bits = 0;
				// Bit i stands for segment A..G in that order, and the inline table maps i to its
				// pin, because C sits on pin 5 and D on pin 2. For example, A, B and C lit give
				// bits 0–2, or 7; that is index 7 of sevenSegNums, so the digit is 7. Lighting
				// only B and C gives 6, which is index 1.
				for (int i = 0; i != 7; i++)
					if (IsLit(new[] { 0, 1, 5, 2, 3, 4, 6 }[i]))
						bits |= 1 << i;
				return Array.IndexOf(sevenSegNums, bits);
			}
		}

		public override void getInfo(string[] arr)
		{
			base.getInfo(arr);
			arr[0] = "seven-segment display, shows " + (Digit < 0 ? "no digit" : Digit.ToString());
		}

		#region Properties

		public override string DescriptionText => Strings.Get("sevensegelm");
		public override string WikipediaUrl => "Seven-segment_display.html";

		public bool IsCommonAnode
		{
			set => SetFlag(FLAG_COMMON_ANODE, value);
		}
		#endregion

		protected override void CreatePins()
		{
			// 32 by 64 units: two grid steps wide, four tall.
			sizeX = 2;
			sizeY = 4;
			sevenSegLines = new[] {10f, 32.4f, 22, 32.4f, 16, 40, 16, 56, 22, 64, 10, 56, 10.4f, 40, 16, 24, 22, 32, 22, 16, 16, 8};
			sevenSegX = new[] {13f, 19, 26};
			sevenSegY = new[] {33f, 41, 48, 55, 63};
			sevenSegFilled = true;
			sevenSegNums = new[] {63, 6, 91, 79, 102, 109, 125, 7, 127, 111};
			// Each name gives the index of its pin, and createPins makes one pin per entry, ten in
			// all.
			var indices = new Dictionary<string, int> { { "A", 0 },{ "B", 1 },{ "C", 5 },{ "D", 2 },{ "E", 3 },{ "F", 4 },{ "G", 6 },{ "DP", 7 },{ "com", 8 },{ "Gr", 9 } };
			createPins(indices.Count, 16, 0.0);
			foreach (var pin in indices)
				pins[pin.Value].text = pin.Key;
		}

		protected override void draw(IGraphics g)
		{
			if (label != null)
				g.DrawString(label, x + 16, y + 32);
			var sevenSegCommonLeftEdge = 22;
			// Narrower spacing when any FLAG_COMM bit is set; otherwise common anode uses 5.6 and
			// common cathode 6.0.
			var sevenSegSpacing = (GetFlagBits(FLAG_COMM) != 0) ? 5.0 : (_flags.HasFlag(FLAG_COMMON_ANODE) ? 5.6 : 6.0);
			for (int segment = 0; segment != 8; segment++) {
				// Brightness comes from the pin voltage clamped at 0 and truncated to an integer;
				// the decimal point always gets 0.
				setColor(g, segment == 7 ? 0 : (int)Math.Max(volts[segment], 0));
				for (int i = 0; i < sevenSegLines.Length; i += 2) {
					int fromX = (int)sevenSegLines[i];
					int fromY = (int)sevenSegLines[i + 1];
					int toX, toY;
					// The outline is closed: the last pair connects back to the first.
					if (i + 2 == sevenSegLines.Length) {
						toX = (int)sevenSegLines[0];
						toY = (int)sevenSegLines[1];
					}
					else {
						toX = (int)sevenSegLines[i + 2];
						toY = (int)sevenSegLines[i + 3];
					}
					// The decimal point is a dot at pin 7, drawn once, after which the outline
					// loop ends.
					if (segment == 7)
					{
						g.FillCircle(Color.Red, pins[7].pos, 2);
						break;
					}
					// A segment fills a triangle from its pin to the outline edge that lies wholly
					// on row arrowPointY and ends at X = 22 + spacing·segment; with spacing 6,
					// segment 2 looks for X = 34.
					int arrowPointX = (int)(sevenSegCommonLeftEdge + sevenSegSpacing * segment);
					int arrowPointY = GetFlagBits(FLAG_ROUND) != 0 ? 4 : 0;
					if (fromY == arrowPointY && toY == arrowPointY && toX == arrowPointX) {
							 CircuitPoint [] polygon = {
								new CircuitPoint(pins[segment].pos.X, pins[segment].pos.Y),
								new CircuitPoint((int)sevenSegLines[i], (int)sevenSegLines[i + 1]),
								new CircuitPoint((int)sevenSegLines[i + 2], (int)sevenSegLines[i + 3])
							};
							g.FillPolygon(Color.Red, polygon);
									break;
					}
				}
			}
			// The lowest FLAG_COMM bit skips the common block entirely.
			if ((GetFlagBits(FLAG_COMM) & 1) != 0)
				return;
			setColor(g, (int)Math.Max(volts[8], 0));
			// With value 2, the block's corners move 4 units outward, and its points are listed in
			// reverse order.
			int sevenSegCommonBump = (GetFlagBits(FLAG_COMM) == 2) ? 4 : 0;
			const int comBlockYOffset = 4;
			var comSegment = new List<CircuitPoint> {
				new CircuitPoint(pins[2].pos.X - sevenSegCommonBump, pins[2].pos.Y - comBlockYOffset),
				new CircuitPoint(pins[5].pos.X - sevenSegCommonBump, pins[5].pos.Y + comBlockYOffset),
				new CircuitPoint(pins[4].pos.X + sevenSegCommonBump, pins[4].pos.Y + comBlockYOffset),
				new CircuitPoint(pins[3].pos.X + sevenSegCommonBump, pins[3].pos.Y - comBlockYOffset),
			};
			if (GetFlagBits(FLAG_COMM) == 2)
				comSegment = comSegment.ToArray().Reverse().ToList();

			g.FillPolygon(Color.Red, comSegment.ToArray());
		}

		void setColor(IGraphics g, int p)
		{
			if (_flags.HasFlag(FLAG_COMMON_ANODE))
				p = 5 - p;
				const int lum = 255;
				// p = 4 gives 4·255/5 = 204 and p = 2 gives 102. Because col2 is red, a value
				// above 200 picks red and anything else picks pink.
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

		public override IEnumerable<EditInfo> EditInfos => Numbered(null, new EditInfo("Common anode", _flags.HasFlag(FLAG_COMMON_ANODE)));

		/// <summary>
		/// Index 1 is the common-anode checkbox; every other index goes to the chip's own edits.
		/// </summary>
		public override void setEditValue(int n, EditInfo ei)
		{
			if (n == 1)
			{
				SetFlag(FLAG_COMMON_ANODE, ei.checkbox.Checked);
				return;
			}
			base.setEditValue(n, ei);
		}
	}
}
