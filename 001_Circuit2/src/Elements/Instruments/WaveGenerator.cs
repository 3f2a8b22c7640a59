/*
 * Models a function generator as a voltage source with a small internal resistance, whose voltage
 * Stamp computes each step from the waveform, frequency, amplitude, offset, duty cycle and phase
 * at the present simulated time. Each setter rewrites the five labels, one screen row a setting,
 * and DoStep marks the screen every step, while the base class decides when it is redrawn.
 * MinSimBandwidth asks the simulation for twenty times the frequency. Two static draw functions
 * paint cached top and bottom materials.
 */
using System;
using System.Drawing;
using SceneKit;
using CircuitTouchLib;
using Circuit2.Utilities;
using Metal;
using Foundation;
using CoreGraphics;
using UIKit;
using CoreAnimation;

namespace Circuit2.Elements.Instruments {
	public sealed class WaveGenerator : InstrumentBase {
		static readonly double screenWidth, screenHeight;
		static readonly double width = 40, height = 20, depth = 40;
		/// <summary>
		/// Makes the screen 35 by 12 on the 40 by 40 top.
		/// </summary>
		static WaveGenerator() {
			screenWidth = 35;
			screenHeight = 12;
		}
		
		const double internalResistance = .001;

		Waveform waveform = Waveform.DC;
		double frequency = 10;
		double amplitude = 5;
		double offset = 0;
		double dutyCycle = 50;
		double phase = 0;
		double maxCurrent = 1;
		
		readonly ScreenLabel
			frequencyValueLabel, amplitudeValueLabel, offsetValueLabel, dutyCycleValueLabel,
			phaseValueLabel;

		/// <summary>
		/// The output's negative port on the left and its positive on the right, portSeparation apart; the
		/// screen shows a row a setting.
		/// </summary>
		public WaveGenerator() : base(new Descriptor(width, height, depth)) {
			// Stamp passes nets[0] and nets[1] in this port order, so swapping the ports inverts
			// the output.
			SetPorts(new[] { new Port(-portSeparation / 2, 0, 0), new Port(portSeparation / 2, 0, 0) });
			frequencyValueLabel = AddRow(0);
			amplitudeValueLabel = AddRow(1);
			offsetValueLabel = AddRow(2);
			dutyCycleValueLabel = AddRow(3);
			phaseValueLabel = AddRow(4);
			// mainScreen is a field initializer, so it already exists when the constructor body
			// calls AddRow.
			screens.Add(mainScreen);
		}

		ScreenLabel AddRow(int row) {
			// Each row is 12 / 5 = 2.4 high at row * 2.4, with a font size of 2.4.
			var label = new ScreenLabel(mainScreen, screenHeight / 5, 0, row * screenHeight / 5, screenWidth, screenHeight / 5, CATextLayerAlignmentMode.Right);
			mainScreen.AddLabel(label);
			return label;
		}

		public Waveform Waveform {
			get { return waveform; }
			set {
				waveform = value;
				UpdateScreens();
				HandleWaveChanged();
			}
		}

		[Circuit2.Utilities.Inspector(Units = "Hz", Min = .001, Max = 1e6)]
		public double Frequency {
			get { return frequency; }
			set {
				frequency = value;
				UpdateScreens();
			}
		}

		[Circuit2.Utilities.Inspector(Units = "V", Min = .001, Max = 1000)]
		public double Amplitude {
			get { return amplitude; }
			set {
				amplitude = value;
				UpdateScreens();
			}
		}

		[Circuit2.Utilities.Inspector(Units = "V", Min = -1000, Max = 1000)]
		public double Offset {
			get { return offset; }
			set {
				offset = value;
				UpdateScreens();
			}
		}

		[Circuit2.Utilities.Inspector(Units = "%", Min = 0, Max = 100)]
		public double DutyCycle {
			get { return dutyCycle; }
			set {
				dutyCycle = value;
				UpdateScreens();
			}
		}

		[Circuit2.Utilities.Inspector(Units = "°", Min = 0, Max = 360)]
		public double Phase {
			get { return phase; }
			set {
				phase = value;
				UpdateScreens();
			}
		}

		[Circuit2.Utilities.Inspector(Units = "A", Min = .001, Max = 1000)]
		public double MaxCurrent {
			get { return maxCurrent; }
			set {
				maxCurrent = value;
				UpdateScreens();
			}
		}

		public override bool IsVoltage => true;

		void HandleWaveChanged() {
		}

		/// <summary>
		/// A frequency of 10 Hz gives 200, and 0.0015 Hz rounds up to 1. A frequency of 0 asks for
		/// nothing.
		/// </summary>
		public override ulong MinSimBandwidth => frequency != 0 ? (ulong)Math.Ceiling(frequency * 20) : 0;

		public override int VoltageSourceCount { get; } = 1;
		public override double PowerOutput => Math.Min(CurrentIn, maxCurrent);
		public override void Stamp(Simulation simulation, int[] nets, int[] volts) {
			double v;
			switch (waveform) {
			case Waveform.DC:
				// With the defaults this gives 5 + 0 = 5.
				v = amplitude + offset;
				break;
			case Waveform.AC:
				// Phase, in degrees, is added to the angle 2πft.
				v = amplitude * Math.Sin(2 * Math.PI * frequency*SimulationTime + phase * Math.PI / 180) + offset;
				break;
			case Waveform.Square:
			case Waveform.Pulse:
				// The output is high while the fractional cycle position is below dutyCycle/100.
				// The shift of 0.5/f*(1-duty) moves the high part within the cycle, a phase of 360°
				// a whole period.
				v = frequency == 0 ? amplitude + offset :
					(CircuitSimulator.SimulationTimeBase + SimulationTime + .5 / frequency * (1 - dutyCycle/100) + phase / 360 / frequency) * frequency % 1 < dutyCycle/100 ? amplitude + offset : offset;
				break;
			case Waveform.Triangle:
				// The triangle is built from a folded ramp, |x % 1 - 0.5|, scaled by 2·amplitude to
				// run from offset to amplitude + offset, and phase shifts the ramp, 360° a period.
				v = frequency == 0 ? amplitude + offset :
					amplitude * 2 * Math.Abs((SimulationTime * frequency + phase / 360) % 1 - .5) + offset;
				break;
			case Waveform.Sawtooth:
				// The ramp runs from offset up toward amplitude + offset once per period, a phase of
				// 360° a whole period.
				v = frequency == 0 ? amplitude + offset :
					amplitude * ((CircuitSimulator.SimulationTimeBase + SimulationTime + .5 / frequency + phase / 360 / frequency) * frequency % 1) + offset;
				break;
			default:
				// Any other waveform value puts NaN into the source.
				v = double.NaN;
				break;
			}
			simulation.StampVoltageSource(nets[0], nets[1], volts[0], internalResistance, v);
		}

		public override void DoStep(Simulation simulation, int[] nets, int[] volts) {
			// Marks the screen every step so the base class's next refresh finds it needing a
			// draw.
			mainScreen.SetNeedsDraw();
		}

		readonly InstrumentBase.Screen mainScreen = new InstrumentBase.Screen(0, 0, screenWidth, screenHeight);
		readonly double freqTimeZero, phaseShift;
		protected override void UpdateScreens() {
			// Each label uses Units[3] when Format returns no magnitude letter and Units[0]
			// otherwise.
			frequencyValueLabel.Text = ValueDisplay.Format(frequency, 3, out var f) + ValueDisplay.Units[f == '\0' ? 3 : 0] + "Hz";
			amplitudeValueLabel.Text = ValueDisplay.Format(amplitude, 3, out var a) + ValueDisplay.Units[a == '\0' ? 3 : 0] + ValueDisplay.Measures[0];
			offsetValueLabel.Text = ValueDisplay.Format(offset, 3, out var o) + ValueDisplay.Units[o == '\0' ? 3 : 0] + ValueDisplay.Measures[0];
			dutyCycleValueLabel.Text = ValueDisplay.Format(dutyCycle, 3, out var d) + ValueDisplay.Units[d == '\0' ? 3 : 0] + "%";
			phaseValueLabel.Text = ValueDisplay.Format(phase, 3, out var p) + ValueDisplay.Units[p == '\0' ? 3 : 0] + "°";
			mainScreen.SetNeedsDraw();
		}

		protected override void DrawScreen(Screen screen, CGContext c) {
			// Screen.Draw fills black and then draws the labels in red.
			screen.Draw(UIColor.Red, c);
		}
		/// <summary>
		/// Gives 35, so the ports stand within the 40-deep box.
		/// </summary>
		static readonly double portSeparation = depth - 5;

		/// <summary>
		/// The key of the text layer the generator's drawings use.
		/// </summary>
		const int textMaterialKey = 1;
		static readonly Circuit2.Utilities.DynamicMaterialCache<int>
			tops = new Circuit2.Utilities.DynamicMaterialCache<int>(DrawTopImage),
			bottoms = new Circuit2.Utilities.DynamicMaterialCache<int>(DrawBottomImage);
				
		static void DrawTopImage(int key, CGContext c, float w, float h, int propId) {
			// Draws the text in an h by h square offset (w - h)/2 down.
			Text.Draw("GENERATOR!", 20, textMaterialKey, new RectangleF(0, (w - h)/2, h, h));
		}
		static void DrawBottomImage(int key, CGContext c, float w, float h, int propId) {
			// Writes a row name at column 0.15 + lh and line * fh down, then "Hz" after it. layout
			// is passed by ref so that sx, the measured width of the name, reaches the "Hz" call.
			void drawRow(string name, double line, ref (double lh, double fh, float sx, UIFont f) layout) {
				layout.sx = Text.Draw(name, 15, textMaterialKey,
					RectangleF.FromLTRB(((nfloat)((.15 + layout.lh) * w)).RoundToInt(),
						((nfloat)((.13 + line * layout.fh) * h)).RoundToInt(),
						((nfloat)(.17 + layout.lh + layout.fh * (5.0 / 11) / 2 * .75) * w).RoundToInt(),
						((nfloat)((.1 + .8 * .2) / layout.fh) * h).RoundToInt()), UIColor.White, Text.AlignLeft, 0).Width;

				Text.Draw("Hz", 10, textMaterialKey, new RectangleF(layout.sx + (float)layout.lh * w, (float)((.13 + line * layout.fh) * h),
						(float)(.17 + layout.lh + layout.fh * (5.0 / 11) / 2 * .75) * w - layout.sx,
						(float)((.1 + .8 * .2) / layout.fh) * h), UIColor.Gray, Text.AlignLeft);
			}

			var rowLayout = (lh: .45, fh: 1.0 / 5, sx: 0f, f: UIFont.SystemFontOfSize(15));
			drawRow("20", 1, ref rowLayout); drawRow(" 2", 2, ref rowLayout); drawRow(" 1", 3, ref rowLayout); drawRow("-1", 4, ref rowLayout);

			c.StrokeRect(new CGRect(0, 0, w, h));
			c.SetLineWidth(1.5F);

			// An 8 by 5 grid; each segment is stroked once for each pair of x and y.
			const int vdiv = 5, hdiv = 8;
			float dw = w / hdiv, dh = h / vdiv;
			for (int x = 0; x != hdiv + 1; x++) {
				for (int y = 0; y != vdiv + 1; y++) {
					c.StrokeLineSegments(new[] { new CGPoint(x * dw, 0), new CGPoint(x * dw, h) });
					c.StrokeLineSegments(new[] { new CGPoint(0, y * dh), new CGPoint(w, y * dh) });
				}
			}

			c.StrokeLineSegments(new[]
			{
				new CGPoint(w / hdiv - dw / 60, h / 2), new CGPoint(h / vdiv + dw / 2, h / 2)
			});
			c.StrokeLineSegments(new[]
			{
				new CGPoint(w / hdiv - dw / 120, h / 2 + dh / 60), new CGPoint(w / hdiv - dw / 120, h / 2 - dh / 12)
			});

			c.SetLineWidth(1);
			for (int x = 0; x <= hdiv; x++) {
				for (int j = 0; j < 5; j++) {
					c.StrokeLineSegments(new[] { new CGPoint(x * dw + j * dw / 40, dh / 30), new CGPoint(x * dw + j * dw / 40, dh / 6) });
				}
			}

			// The finer ticks use a sixth of a cell width, with dh a quarter of that.
			dw /= 6;
			dh = dw / 4;
			for (int x = 0; x <= hdiv; x++) {
				for (int y = 0; y <= vdiv; y++) {
					for (int j = 0; j < 6; j++) {
						c.StrokeLineSegments(new[]
						{
							new CGPoint(x * dw * hdiv + j * dw + dw / 2, y * dh * vdiv + dh / 2), new CGPoint(x * dw * hdiv + j * dw + dw / 2, y * dh * vdiv + dh * 3 / 4)
						});
					}
				}
			}
		}
	}
}
