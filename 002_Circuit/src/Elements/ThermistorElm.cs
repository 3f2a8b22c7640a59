/*
 * A resistor whose resistance is computed rather than read. SetResistance derives it from
 * parameters a, b and c and a temperature after the constructor and after every edit, and dump
 * writes those four values where the resistance would be. Edits mark the circuit for reanalysis so
 * the new resistance is stamped. Drawing reuses the resistor's zigzag corners laid out by
 * UpdatePoints, with the posts set at the element's ends.
 */
using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements
{
	public class ThermistorElm : ResistorElm
	{
		#region Constants

		const double MinTemperature = 1e-12;
		const double MinParam = 1e-12;
		
		#endregion
		
		#region Fields

		private double _a;
		private double _b;
		private double _c;
		private double _t;
		CircuitPoint[] _linePoints;

		#endregion
		
		#region Properties

		/// <summary>
		/// Reads the parameters a, b, c and the temperature.
		/// </summary>
		public ThermistorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, null)
		{
			_a = 100;
			_b = 1;
			_c = .01;
			_t = 25;
			if (st != null && st.hasMoreTokens())
			{
				_a = st.nextDouble();
				_b = st.nextDouble();
				_c = st.nextDouble();
				_t = st.nextDouble();
			}
			SetResistance();
		}

		public override int GetTypeId() => 428;

		/// <summary>
		/// The resistance follows from the values, and the constructor does not read it: the
		/// resistor's last value is left out.
		/// </summary>
		public override string dump()
		{
			var head = base.dump();
			// The base dump's last token, the resistance, is cut at the final space and replaced
			// by the four values, so "... 1000" becomes "... a b c t".
			return head.Substring(0, head.LastIndexOf(' ')) + " " + dumpValue(_a) + " " + dumpValue(_b) + " " + dumpValue(_c) + " " + dumpValue(_t);
		}

		/// <summary>
		/// The posts are drawn at the element's ends.
		/// </summary>
		void SetupPins()
		{
			PostPosition = new[] { point1, point2 };
		}

		/// <summary>
		/// A new value changes the resistance, which the circuit stamps at its next analysis.
		/// </summary>
		void AdjustDial()
		{
			Circuit?.SetNeedsAnalysis();
		}

		public override string DescriptionText => Strings.Get("thermistor");
		public override string WikipediaUrl => "Thermistor.html";
		#endregion

		void SetResistance()
		{
			// The defaults give 100 + 25·(1·25·0.01) = 106.25 Ω. The field is set directly, so the
			// Resistance setter's lower bounds do not apply.
			resistance = _a + _t * (_b * _t * _c);
		}

		public override void UpdatePoints()
		{
			base.UpdatePoints();
			_linePoints = new []
			{
				InterpolateSpiral(0),
				InterpolateSpiral(1),
				InterpolateSpiral(5 / 8.0, 1.0),
				InterpolateSpiral(0.5, -1.0),
				InterpolateSpiral(3 / 8.0, 1.0)
			};
		}

		protected override void draw(IGraphics g)
		{
			// The posts are set at the element's ends on every draw. Then the first lead and the
			// zigzag are drawn, with dots on the first lead.
			SetupPins();
			g.DrawThickLine(Color.Yellow, PostPosition[0], VolatePoints[0]);
			DrawRectangle (g);
			drawDots(g, PostPosition[0], VolatePoints[0], curcount);
			drawPosts(g);
		}

		public override void getInfo(string[] arr)
		{
			arr[0] = "thermistor";
			getBasicInfo(arr);
			arr[3] = "T = " + getUnitText(_t, CirSim.DegreesString + "C");
			arr[4] = "R = " + getUnitText(resistance, CirSim.OhmString);
			arr[5] = "P = " + getUnitText(getPower(), "W");
		}

		public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("a", _a), new EditInfo("b", _b), new EditInfo("c", _c),
			new EditInfo("Temperature", _t) { UnitText = CirSim.DegreesString + "C" });

		public override void setEditValue(int n, EditInfo ei)
		{
            switch (n)
			{
				default:
					break;
				case 0:
                {
                    var a = ei.Value;
                    // a and b are kept at 1e-12 or above; c is taken as entered.
                    if (a < MinParam)
						a = MinParam;
                    ei.NeedsNewDialog = true;
                    _a = a;
                    AdjustDial();
				    break;
                }
				case 1:
                {
                    var a = ei.Value;
                    if (a < MinParam)
						a = MinParam;
                    ei.NeedsNewDialog = true;
                    _b = a;
                    AdjustDial();
				    break;
                }
				case 2:
					
						_c = ei.Value;
						ei.NeedsNewDialog = true;
						AdjustDial();
					break;
				case 3:
					
						var a3 = ei.Value;
						// The temperature is kept at 1e-12 or above.
						if (a3 < MinTemperature)
							a3 = MinTemperature;
						_t = a3;
						ei.NeedsNewDialog = true;
						AdjustDial();
					break;
			}
			// This runs for every index, including ones no case handles, so the resistance always
			// matches the stored values.
			SetResistance();
		}
	}
}
