/*
 * A two-post resistor: it stamps one fixed resistance between its nodes, gives its current by
 * Ohm's law, and draws a zigzag with moving dots. UpdatePoints lays out the posts, the zigzag
 * corners and the two points of the power readout, and draw and DrawRectangle then read them. The
 * Resistance setter is the only path for edits and reading, so the value it stores stays positive
 * and the division in calculateCurrent has a nonzero divisor.
 */
using System;
using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements
{
	public class ResistorElm : CircuitElm
	{
		#region Constants

		protected const int FLAG_HIDE_VALUE = 4;
		private const int FLAG_REVERSE_POLARITY = 8;

		#endregion

		#region Fields

		double _zigzagHeight;
		protected double resistance;

		/// <summary>
		/// The zigzag's corners and the two points of its power readout.
		/// </summary>
		protected CircuitPoint[] VolatePoints;
		protected CircuitPoint[] PowerPostPosition;

		#endregion

		public ResistorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
		{
			Resistance = st != null ? st.nextDouble() : 1000;
		}

		public override int GetTypeId() => 'r';

		public override string dump() => base.dump() + " " + dumpValue(resistance);

		#region Properties

		public override string DescriptionText => Strings.Get("passresistor");
		public override string WikipediaUrl => "Resistor.html";

		public double Resistance
		{
			set {
				// Zero becomes 10e-6 (1e-5 Ω), and anything below 1e-15, negatives included,
				// becomes 1e-15; for example, -5 is stored as 1e-15.
				if (value == 0)
					value = 10e-6;
				if (value < 1e-15)
					value = 1e-15;
				resistance = value;
			}
		}

		public override bool IsPolarityReversible => _flags.HasFlag(FLAG_REVERSE_POLARITY);

		#endregion

		public override void UpdatePoints()
		{
			base.UpdatePoints();
			PostPosition = new [] {
				new CircuitPoint(point1),
				new CircuitPoint(point2)
			};
			// l grows with the distance from 50 Ω and l2 with the distance from 100 Ω, capped at
			// 1.5 and 1.2; for 1000 Ω, l = 1 + 950/300 ≈ 4.17 → 1.5 and l2 = 1 + 900/600 = 2.5 →
			// 1.2.
			var l = 1.0 + Math.Abs(resistance - 50.0) / 300.0;
			if (l > 1.5)
				l = 1.5;
			var l2 = 1.0 + Math.Abs(resistance - 100.0) / 600.0;
			if (l2 > 1.2)
				l2 = 1.2;
			var length = distance(PostPosition[0], PostPosition[1]);
			var zigzagScale = 0.8;
			_zigzagHeight = 10.0;
			// These offsets centre a span of 32·l (readout) or 32·l2 (zigzag) on the element; for
			// a length of 64 and l = 1.5, l3 = (64 − 48)/2 = 8.
			var l3 = (length - 32.0*l) / 2.0;
			var l4 = (length - 32.0*l2) / 2.0;
			// The zigzag uses floor(length/16)+1 points.
			var l5 = (int)Math.Floor(length/16.0);
			// A length of 64 gives l5 = 4: four corners alternating −8 and +8 across the axis
			// (height 10 scaled by 0.8), plus one end point.
			VolatePoints = new CircuitPoint[l5 + 1];
			int j;
			for (j = 0; j != l5; j++)
			{
				var l6 = j%2 == 1 ? _zigzagHeight : -_zigzagHeight;
				VolatePoints[j] = InterpolateSpiral(l4 + (32.0*l2)*j/l5, zigzagScale*l6);
			}
			// After the loop j equals l5, so this point ends the span at l4 + 32·l2, on the axis.
			VolatePoints[j] = InterpolateSpiral(l4 + (32.0*l2)*j/l5, zigzagScale*0.0);
			PowerPostPosition = new CircuitPoint[2];
			for (var k = 0; k != 2; k++)
			{
				PowerPostPosition[k] = new CircuitPoint();
				// The two readout points lie at l3 and l3 + 32·l along the direction from point1,
				// rounded to whole units; Max(length, 1) keeps the divisor nonzero when the posts
				// coincide.
				PowerPostPosition[k].X = (int)(((k == 1 ? (l3 + 32.0*l) : l3)*dx/Math.Max(length, 1) + point1.X) + 0.5);
				PowerPostPosition[k].Y = (int)(((k == 1 ? (l3 + 32.0*l) : l3)*dy/Math.Max(length, 1) + point1.Y) + 0.5);
			}
		}

		protected override void draw(IGraphics g)
		{
			if (!_flags.HasFlag(FLAG_HIDE_VALUE))
			{
				var s = getUnitText(resistance, CirSim.OhmString);
				if (IsPolarityReversible)
					s = _flags.HasFlag(FLAG_REVERSE_POLARITY) ? "< " + s : s + " >";
				drawValues(g, s, 0);
			}
			var last = VolatePoints[Array.FindLastIndex(VolatePoints, p => p != null)];
			g.DrawThickLine(Color.Black, PostPosition[0], VolatePoints[0]);
			DrawRectangle (g);
			g.DrawThickLine(Color.Black, last, PostPosition[1]);

			updateDotCount();
			var i = curcount;
			// Under conventional current the dots run the other way.
			if (Circuit.IsConventional)
				i = -i;
			drawDots(g, PostPosition[0], VolatePoints[0], i);
			drawDots(g, last, PostPosition[1], -i);
			drawDots(g, PowerPostPosition[0], PowerPostPosition[1], IsPolarityReversible && _flags.HasFlag(FLAG_REVERSE_POLARITY) ? -i : i);
			drawPosts(g);
		}

		protected void DrawRectangle(IGraphics g)
		{
			int j;
			// Consecutive corners are joined, and drawing stops at the first null entry.
			for (j = 1; j < VolatePoints.Length && VolatePoints[j] != null; j++)
			{
				var p1 = VolatePoints[j - 1];
				var p2 = VolatePoints[j];
				g.DrawLine (Color.Black, p1, p2);
			}
		}
		public override void calculateCurrent()
		{
			current = (volts[0] - volts[1]) / resistance;
		}

		public override void stamp()
		{
			Simulation.StampResistor(nodes[0], nodes[1], resistance);
		}

		public override void getInfo(string[] arr)
		{
			arr[0] = "resistor";
			getBasicInfo(arr);
			arr[3] = "P = " + getUnitText(getPower(), "W");
			arr[4] = "R = " + getUnitText(resistance, CirSim.OhmString);
		}

		public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Resistance", resistance) { UnitText = CirSim.OhmString });

		/// <summary>
		/// There is only one value, so every index sets the resistance through the clamping setter.
		/// </summary>
		public override void setEditValue(int n, EditInfo ei)
		{
			Resistance = ei.Value;
		}
	}
}
