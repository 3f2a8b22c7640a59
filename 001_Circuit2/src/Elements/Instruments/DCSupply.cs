/*
 * Models a DC supply as a voltage source with a small internal resistance between two ports, and
 * shows the set voltage and the output current on a screen on its top. Setting Voltage or
 * MaxCurrent rewrites the labels. A label whose text changes marks its screen, and the base class
 * redraws marked screens on its own schedule. Stamp adds the source to the simulation, and
 * SetCurrent in the base class feeds the resulting current back for the current label. Two static
 * draw functions feed cached materials for the top and the bottom.
 */
using System;
using SceneKit;
using CircuitTouchLib;
using Circuit2.Utilities;
using UIKit;
using Foundation;
using CoreGraphics;
using CoreAnimation;

namespace Circuit2.Elements.Instruments {
	public sealed class DCSupply : InstrumentBase {
		static readonly double
			width = 40,
			height = 10,
			depth = 40;

		/// <summary>
		/// In ohms, passed to the simulation together with the voltage.
		/// </summary>
		const double internalResistance = .001;

		double voltage = 10, maxCurrent = .1;
		readonly ScreenLabel voltsValueLabel, currentValueLabel;

		/// <summary>
		/// The negative port on the left and the positive on the right, portSeparation apart; the screen
		/// on the top shows the voltage over the current.
		/// </summary>
		public DCSupply() : base(new Descriptor(width, height, depth)) {
			// Stamp passes nets[0] and nets[1] in this port order, so swapping these two ports
			// reverses the source.
			SetPorts(new[] { new Port(-portSeparation / 2, 0, 0), new Port(portSeparation / 2, 0, 0) });
			// The screen covers the full width and half the depth. Each label is depth/4 = 10
			// high, with the volts row at 0 and the current row at 10, and uses a font size of 10.
			var screen = new Screen(0, 0, width, depth / 2);
			voltsValueLabel = new ScreenLabel(screen, depth / 4, 0, 0, width, depth / 4, CATextLayerAlignmentMode.Right);
			currentValueLabel = new ScreenLabel(screen, depth / 4, 0, depth / 4, width, depth / 4, CATextLayerAlignmentMode.Right);
			screen.AddLabel(voltsValueLabel);
			screen.AddLabel(currentValueLabel);
			screens.Add(screen);
		}

		[Circuit2.Utilities.Inspector(Units = "V")]
		public double Voltage {
			get { return voltage; }
			set {
				voltage = value;
				UpdateScreens();
			}
		}

		[Circuit2.Utilities.Inspector(Units = "A")]
		public double MaxCurrent {
			get { return maxCurrent; }
			set {
				maxCurrent = value;
				UpdateScreens();
			}
		}
		
		public override bool IsVoltage { get; } = true;

		public override int VoltageSourceCount { get; } = 1;
		/// <summary>
		/// Returns a current: the smaller of the simulated current and maxCurrent. For example, 0.5
		/// A drawn with the default 0.1 shows 0.1.
		/// </summary>
		public override double PowerOutput => Math.Min(CurrentIn, maxCurrent);
		public override void Stamp(Simulation simulation, int[] nets, int[] volts) {
			simulation.StampVoltageSource(nets[0], nets[1], volts[0], internalResistance, voltage);
		}

		static readonly double
			portSeparation = depth + 5;
		static readonly Circuit2.Utilities.DynamicMaterialCache<int>
			tops = new Circuit2.Utilities.DynamicMaterialCache<int>(DrawTopImage),
			bottoms = new Circuit2.Utilities.DynamicMaterialCache<int>(DrawBottomImage);

		protected override void UpdateScreens(ref Element.UpdateInfo updateInfo) {
			var voltsText = ValueDisplay.Format(voltage, 3, out var voltMagnitude);
			var current = PowerOutput;
			var currentText = ValueDisplay.Format(current, 3, out var currentMagnitude);
			// Units[3] is used when Format returns no magnitude letter and Units[0] otherwise.
			// Measures[0] follows the voltage and Measures[2] the current.
			voltsValueLabel.Text = voltsText + ValueDisplay.Units[voltMagnitude == '\0' ? 3 : 0] + ValueDisplay.Measures[0];
			currentValueLabel.Text = currentText + ValueDisplay.Units[currentMagnitude == '\0' ? 3 : 0] + ValueDisplay.Measures[2];
		}

		/// <summary>
		/// Draws an 8 by 4 grid with dark gray outer lines and gray inner ones, then three bands of
		/// short ticks, four a cell, and finally a 2-point border.
		/// </summary>
		static void DrawTopImage(int key, CGContext c, float w, float h, int propId) {
			const int vdiv = 4;
			const int hdiv = 8;

			float dw = w/hdiv, dh = h/vdiv;

			c.SetTextDrawingMode(CGTextDrawingMode.Fill);
			c.SetLineWidth(1);
			for (var x = 0; x != hdiv + 1; x++) {
				for (var y = 0; y != vdiv + 1; y++) {
					c.SetStrokeColor(x == 0 || x == hdiv || y == 0 || y == vdiv ? UIColor.DarkGray.CGColor : UIColor.Gray.CGColor);
					c.StrokeLineSegments(new[] { new CGPoint(x*dw, 0), new CGPoint(x*dw, h) });
					c.StrokeLineSegments(new[] { new CGPoint(0, y*dh), new CGPoint(w, y*dh) });
				}
			}

			var steps = new[] { "5", "10", "15" };
			UIColor.LightGray.SetStroke();
			for (var i = 0; i < 3; i++) {
				// Shifts a band's ticks right by 5 for each extra digit of its step: "5" gives 0,
				// and "10" and "15" give 5.
				var xx = (steps[i].Length - 1)*5;
				var dx = dw/40;
				for (var x = 0; x <= hdiv; x++) {
					for (var j = 1; j < 5; j++) {
						c.StrokeLineSegments(new[] { new CGPoint(x*dw + j*dx + xx, i*4 + 2), new CGPoint(x*dw + j*dx + xx, i*4 + 4) });
					}
				}

				dx = dw/8;
				// dh is overwritten with h/16 here and stays that way for the later bands; this
				// set of ticks starts at h/2.
				dh = h/16;
				for (var x = 0; x <= hdiv; x++) {
					for (var y = 0; y <= vdiv; y++) {
						for (var j = 1; j < 5; j++) {
							c.StrokeLineSegments(new[] {
								new CGPoint(x*dw + (j + i*4)*dx, y*dh + h/2),
								new CGPoint(x*dw + (j + i*4)*dx, y*dh + h/2 + 4)
							});
						}

					}
				}
			}

			c.SetStrokeColor(UIColor.Gray.CGColor);
			c.SetLineWidth(2);
			c.StrokeRect(new CGRect(0, 0, w, h));
		}

		/// <summary>
		/// Draws a border inset by half a point, then three gray dots of radius 3 at (0.1w, 0.9h),
		/// (0.9w, 0.9h) and (0.85w, 0.1h).
		/// </summary>
		static void DrawBottomImage(int key, CGContext c, float w, float h, int propId) {
			c.SetStrokeColor(UIColor.DarkGray.CGColor);
			c.SetLineWidth(1); c.StrokeRect(new CGRect(0, 0, w - 0.5, h - 0.5));

			c.SetTextDrawingMode(CGTextDrawingMode.Fill);
			const double Radius = 3;
			for (var i = 0; i != 2; i++) UIColor.Gray.SetFill();
			c.FillEllipse(new CGRect(.1 * w - Radius, .9 * h - Radius, 2 * Radius, 2 * Radius));
			c.FillEllipse(new CGRect(.9 * w - Radius, .9 * h - Radius, 2 * Radius, 2 * Radius));
			c.FillEllipse(new CGRect(.85 * w - Radius, .1 * h - Radius, 2 * Radius, 2 * Radius));
		}
	}
}
