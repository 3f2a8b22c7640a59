/*
 * Models a four-channel oscilloscope that only reads probe voltages, since Stamp adds nothing to
 * the circuit. On each step CalculateCurrent reads every channel, tracks its extremes and its
 * rising crossings to estimate a frequency, and every sampleInterval steps appends one sample to
 * shared buffers under lock(this). UpdateScreens, reached through the base class's screen refresh,
 * takes a window of those buffers under the same lock, copies it into each channel's Data and
 * computes the mean and RMS, or fills flat or blank traces when there is nothing to show.
 * DrawScreen paints the channel strips, uploads visibles into a Metal texture, and draws the two
 * extreme readouts. StartIteration derives sampleInterval from DisplayTime and caps the
 * simulation's time step.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using UIKit;
using Circuit2.Utilities;
using System.IO;
using SceneKit;
using System.Linq;
using CoreGraphics;
using CoreAnimation;
using CircuitTouchLib;
using Metal;
using Foundation;

namespace Circuit2.Elements.Instruments {
	public class Scope : InstrumentBase {
		const double InternalResistance = 1e8;

		static readonly double screenWidth, screenHeight, width, topMargin, bottomMargin, height, depth, portSeparation, channelWidth;

		static Scope() {
			// Gives a screen of 21 by 17.64. Width equals the screen width, so both margins are 0,
			// height is 21, depth is 24.64, portSeparation is 19.64, and each channel strip is
			// 0.88 * 17.64 / 8 ≈ 1.94 wide.
			screenHeight = 21;
			screenWidth = .84*screenHeight;
			width = screenWidth;
			topMargin = (width - screenWidth)/2;
			bottomMargin = width - screenWidth - topMargin;
			height = screenHeight + topMargin + bottomMargin;
			depth = screenWidth + 7;
			portSeparation = depth - 5;
			channelWidth = .88*screenWidth/8;
		}

		static readonly Circuit2.Utilities.DynamicMaterialCache<int> 
			tops = new Circuit2.Utilities.DynamicMaterialCache<int>(DrawTopImage),
			bottoms = new Circuit2.Utilities.DynamicMaterialCache<int>(DrawBottomImage);

		/// <summary>
		/// Sizes visibles and the Metal texture descriptors; only the first numChannels (4) entries
		/// are filled.
		/// </summary>
		const int MaxChannels = 8;

		readonly int numChannels;
		readonly Channel[] channels;
		/// <summary>
		/// Length of each sample row. When numSamples reaches it, CalculateCurrent starts new
		/// buffers at index 0.
		/// </summary>
		const int DataLength = 4096;
		double lastTriggerSimTime;

		/// <summary>
		/// The samples taken since the buffers started: row 0 their times, then a row a channel
		/// (its Index); null until the first sample and whenever dropped.
		/// </summary>
		float[][] data;
		int numSamples;

		/// <summary>
		/// The frequency of channel 0, in Hz, from its last period.
		/// </summary>
		double frequency;

		/// <summary>
		/// A signal the scope shows in place of its probes (a recording), and one it plays out;
		/// the app sets neither here.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[Circuit2.Utilities.InspectorIgnore]
		public CoreAudioRecorder InputSignal { get; set; }

		[Newtonsoft.Json.JsonIgnore]
		[Circuit2.Utilities.InspectorIgnore]
		public CoreAudioPlayer OutputSignal { get; set; }

		/// <summary>
		/// Four channels, each a positive probe on the right and a negative on the left, portSeparation
		/// apart, a channel's strip apart along the depth; a screen for the traces, and two for the
		/// readouts of the top and the bottom value.
		/// </summary>
		public Scope() : base(new Descriptor(width, height, depth)) {
			numChannels = 4;
			channels = new Channel[numChannels];
			visibles = new float[MaxChannels];
			var ports = new Port[2 * numChannels];
			for (var i = 0; i < numChannels; i++) {
				// Centres the four probe pairs: with four channels, z is -1.5, -0.5, 0.5 and 1.5
				// channel widths.
				var z = (i - (numChannels - 1) / 2.0) * channelWidth;
				ports[2 * i] = new Port(portSeparation / 2, 0, z);
				ports[2 * i + 1] = new Port(-portSeparation / 2, 0, z);
				// Index is i + 1 because row 0 of data holds the sample times. The odd port, at
				// -portSeparation/2, is the negative probe.
				channels[i] = new Channel(i + 1, ports[2 * i + 1], ports[2 * i]);
				RgbFromIndex(i, out channels[i].Red, out channels[i].Green, out channels[i].Blue);
			}
			SetPorts(ports);
			screens.Add(new Screen(0, 0, screenWidth, screenHeight));
			// The two readout screens split the width in halves below the trace screen, each depth
			// - screenHeight = 3.64 tall.
			screens.Add(new Screen(0, screenHeight, screenWidth / 2, depth - screenHeight));
			screens.Add(new Screen(screenWidth / 2, screenHeight, screenWidth / 2, depth - screenHeight));
		}

		/// <summary>
		/// Each step takes every channel's voltage from its probes (over its negative probe where
		/// that is connected), following its extremes and its rising crossings of their middle,
		/// whose spacing is its period; every sampleInterval steps a sample goes into the buffers.
		/// Buffers that were dropped, taken for the screen or filled start again.
		/// </summary>
		public override void CalculateCurrent(Simulation simulation, int[] nets, int[] volts) {
			// simStepCount gates sampling below, and UpdateScreens treats a count of 1 or less as
			// a fresh start.
			simStepCount++;
			var t = simulation.Time;
			foreach (var channel in channels) {
				channel.IsConnected = channel.PositivePort.Connections.Count > 0;
				channel.NegativePortIsConnected = channel.NegativePort.Connections.Count > 0;
				// The negative probe is subtracted only while it has a connection, so a channel
				// with one probe reads its positive port's VoltageDiff alone.
				var v = channel.PositivePort.VoltageDiff - (channel.NegativePortIsConnected ? channel.NegativePort.VoltageDiff : 0);
				channel.Value = v;
				// MinAcc and MaxAcc start at +∞ and -∞ and only widen, so the first value sets
				// both; MinValue and MaxValue mirror them.
				channel.MinValue = channel.MinAcc = Math.Min(channel.MinAcc, v);
				channel.MaxValue = channel.MaxAcc = Math.Max(channel.MaxAcc, v);
				// A rising crossing of the midpoint sets the frequency. Crossings at 0.010 s and
				// 0.030 s give 1 / 0.02 = 50 Hz. The first crossing after Reset divides by
				// infinity, because TriggerSimTime is -∞, and gives 0.
				var above = v > (channel.MinAcc + channel.MaxAcc) / 2;
				if (above && !channel.IsTriggered) {
					if (t > channel.TriggerSimTime)
						channel.Frequency = 1 / (t - channel.TriggerSimTime);
					channel.TriggerSimTime = t;
				}
				channel.IsTriggered = above;
			}
			frequency = channels[0].Frequency;
			// Math.Max makes an interval of 0, as before StartIteration or with DisplayTime at 0,
			// sample every step instead of taking a modulo by zero.
			if (simStepCount % Math.Max(1, sampleInterval) != 0)
				return;
			// The same lock guards UpdateScreens' reads of data and numSamples.
			lock (this) {
				// New buffers are made when they were dropped by DisplayTime or by UpdateScreens,
				// when their row count differs from numChannels + 1 = 5, or when they are full.
				if (data == null || data.Length != numChannels + 1 || numSamples == DataLength) {
					data = new float[numChannels + 1][];
					for (var i = 0; i < data.Length; i++)
						data[i] = new float[DataLength];
					numSamples = 0;
				}
				// Times are stored as float, so the times row keeps only about seven significant
				// digits.
				data[0][numSamples] = (float)t;
				foreach (var channel in channels)
					data[channel.Index][numSamples] = (float)channel.Value;
				numSamples++;
				sampleTime = t;
			}
		}
		readonly SCNMaterial screenMat;
		nint channelsDeviceHandle;
		readonly float[] visibles;
		static readonly MTLTextureDescriptor 
			visiblesDescriptor = new MTLTextureDescriptor {
				TextureType = MTLTextureType.k1DArray,
				PixelFormat = MetalUtil.TextureFormatFloatRed,
				Width = MaxChannels,
				Height = 1,
				Depth = 1,
				ArrayLength = MaxChannels,
				StorageMode = MTLStorageMode.Shared,
				MipmapLevelCount = 1,
			};

		IMTLTexture visiblesTexture;
		SCNMaterialProperty visiblesProperty;
		static readonly NSString visiblesKey = new NSString("visibles");
		static readonly MTLTextureDescriptor
			channelsDescriptor = new MTLTextureDescriptor {
				TextureType = MTLTextureType.k2D,
				PixelFormat = MetalUtil.TextureFormatFloatRed,
				Width = DataLength,
				Height = MaxChannels,
				Depth = 1,
				StorageMode = MTLStorageMode.Shared,
				MipmapLevelCount = 1,
			};
		
		static readonly NSString
			mixLevelKey = new NSString("mixLevel"),
			displayTimeKey = new NSString("displayTime"),
			displayTimeOffsetKey = new NSString("displayTimeOffset"),
			dataTimeKey = new NSString("dataTime"),
			minKey = new NSString("minimum"), maxKey = new NSString("maximum");
		static readonly NSString[] dataKeys = new[] {
			new NSString("data0"), new NSString("data1"), new NSString("data2"), new NSString("data3"),
			new NSString("data4"), new NSString("data5"), new NSString("data6"), new NSString("data7")
		};

		[Circuit2.Utilities.Inspector(Units = "s")]
		public double DisplayTime {
			get { return displayTime; }
			set {
				// While an OutputSignal is set, DisplayTime stays fixed. Clearing data makes the
				// next sample start new buffers.
				if (OutputSignal != null)
					return;
				displayTime = value;
				data = null;
			}
		}

		int sampleInterval, simStepCount;
		double sampleTime, displayTime;
		bool trigger;
		double lastShowStatsTime;

		[Circuit2.Utilities.Inspector(Units = "s")]
		public bool Trigger {
			get { return trigger; }
			set {
				// Only a change from false to true stamps the trigger time.
				if (!trigger && value)
					lastTriggerSimTime = SimulationTime;
				trigger = value;
			}
		}

		public override void Stamp(Simulation simulation, int[] nets, int[] volts) {}

		public override void Reset(ResetOptions options) {
			base.Reset(options);
			// Clearing the trigger times makes the first crossing after a reset give a frequency
			// of 0 rather than span the reset.
			numSamples = 0;
			foreach (var channel in channels)
				channel.TriggerSimTime = double.NegativeInfinity;
		}

		public override void StartIteration(Simulation simulation) {
			base.StartIteration(simulation);
			double maxDisplayTime = 1 / (20 * simulation.MinSimBandwidth);
			simulation.MaximumTimeStep = Math.Min(maxDisplayTime / DataLength / 8, 1e-7);
			// Converts the display window into steps a sample: 0.01 s / 4096 / 1e-6 s rounds up to
			// 3. A DisplayTime of 0 gives 0, which CalculateCurrent treats as 1.
			sampleInterval = (int)Math.Ceiling(displayTime / DataLength / simulation.TimeStep);
		}

		/// <summary>
		/// Reads column index, which must be 0 to 7, from the table's three rows of eight (red,
		/// then green, then blue) and scales each value by 1/255 into 0 to 1.
		/// </summary>
		static void RgbFromIndex(int index, out double r, out double g, out double b) {
			var Gold = new double[] {
				0, 53, 0, 0, 52, 53, 53, 53,
				255, 162, 255, 153, 126, 200, 196, 188,
				0, 42, 0, 0, 162, 161, 162, 162,
			};
			r = Gold[0*8 + index] / 255;
			g = Gold[1*8 + index] / 255;
			b = Gold[2*8 + index] / 255;
		}

		protected override void UpdateScreens(ref UpdateInfo updateInfo) {
			// With an input signal, the buffers are replaced by three channels' own Data arrays,
			// coloured from entries 0, 4 and 7, and nothing else is updated.
			if (InputSignal != null) {
				RgbFromIndex(0, out channels[0].Red, out channels[0].Green, out channels[0].Blue);
				RgbFromIndex(4, out channels[1].Red, out channels[1].Green, out channels[1].Blue);
				RgbFromIndex(7, out channels[2].Red, out channels[2].Green, out channels[2].Blue);
				this.data = new float[3][];
				this.data[0] = channels[0].Data; this.data[1] = channels[1].Data; this.data[2] = channels[2].Data;
				return;
			}
			// On the first step the four channels are hidden (-1) and the buffers are dropped.
			if (simStepCount <= 1) {
				visibles[0] = visibles[1] = visibles[2] = visibles[3] = -1;
				this.data = null;
			}
			// These per-channel window arrays replace this.data only on the path that reaches the
			// end; the early returns leave the buffers as they are.
			var data = new float[numChannels][];
			lock (this) {
				int numSamples = this.numSamples;
				if (sampleInterval <= 0)
					sampleInterval = 1;
				// With no samples, each connected channel gets a flat trace at its present Value
				// in Data and MinData, and each unconnected one is hidden. Moving
				// lastTriggerSimTime a tenth of displayTime back means the next flat fill comes
				// 0.9 displayTime later.
				if (this.data == null || numSamples < 1) {
					if (SimulationTime > lastTriggerSimTime + displayTime || SimulationTime < lastTriggerSimTime) {
						channelsDeviceHandle = 0;
						for (var i = 0; i != numChannels; i++) {
							data[i] = channels[i].Data;
							visibles[i] = channels[i].IsConnected ? (float)height : -1;
							var lb = channels[i].Value;
							for (int j = 0; j != DataLength; j++) {
								channels[i].Data[j] = (float)lb;
								channels[i].MinData[j] = (float)lb;
							}
						}
						lastTriggerSimTime = SimulationTime - .1 * displayTime;
					}
					return;
				}
				int startIndex = (int)Math.Round((sampleTime - this.data[0][0]) / sampleInterval);
				// Walks back until index 0 or a sample older than a tenth of displayTime before
				// the last sample.
				while (startIndex > 0 && this.data[0][startIndex] >= sampleTime -.1*displayTime)
					startIndex--;
				int length = numSamples - startIndex;
				// Caps the window at 4095 samples.
				if (length > DataLength - 1)
					length = DataLength - 1;

				// Untriggered mode: hidden channels get NaN as Value, and each Data gets its
				// buffer row from start onward. When start is 10, 4086 values are copied and the
				// last 10 slots repeat Data[4085].
				if (!trigger && SimulationTime > lastTriggerSimTime + .1 * displayTime) {
					int start = length - DataLength + 1;
					for (int i = 0; i < numChannels; i++) {
						if (visibles[i] <= 0)
							channels[i].Value = float.NaN;
						var channel = channels[i];
						if (start < 0) {
							this.data[channel.Index][0] = this.data[channel.Index][-start];
							start = 0;
						}
						var num = this.data[channel.Index].Length - start;
						Array.Copy(this.data[channel.Index], start, channel.Data, 0, num);
						for (int j = 0; j < start; j++)
							channel.Data[j + num] = channel.Data[num - 1];
						lastTriggerSimTime = SimulationTime - .1 * displayTime;
					}
					return;
				}

				// minLength is half a period; shorter windows take the blanking path below.
				int period = (int)Math.Round(1 / frequency / sampleInterval), minLength = period / 2;

				if (length < minLength) {
					// Once 0.2 displayTime has passed since the last refresh, every trace is set
					// to NaN and marked visible.
					if (SimulationTime > lastTriggerSimTime + .2 * displayTime && SimulationTime > lastTriggerSimTime) {
						for (int i = 0; i < numChannels; i++) {
							for (int j = 0; j < DataLength; j++) {
								channels[i].Data[j] = channels[i].MinData[j] = float.NaN;
							}
							visibles[i] = 1;
						}
					}
					DrawScreensIfNeeded(ref updateInfo);
					return;
				}

				for (int i = 0; i != numChannels; i++) {
					var channel = channels[i];
					if (data[i] == null)
						data[i] = new float[(length - 1) / period * period + 1];
					var min = double.PositiveInfinity;
					for (int j = 0; j != data[i].Length; j++) {
						var x = this.data[channel.Index][startIndex + j];
						data[i][j] = x;
						if (x < min) {
							min = x;
						}
					}
					// MinData holds the window's minimum in each copied slot. Mean and RMS are
					// taken over the window: samples 1, 2 and 3 give a mean of 2 and an RMS of
					// √(14/3) ≈ 2.16.
					var sum = 0d;
					var sum2 = 0d;
					for (int j = 0; j != data[i].Length; j++) {
						var d = this.data[channel.Index][startIndex + j];
						sum += d;
						sum2 += d * d;
						channel.MinData[j] = (float)min;
					}
					channel.Mean = sum / data[i].Length;
					channel.Rms = Math.Sqrt(sum2 / data[i].Length);
				}

				lastTriggerSimTime = sampleTime;
			}

			// The window has four rows, not numChannels + 1 = 5, so the next sample in
			// CalculateCurrent starts new buffers.
			this.data = data;
		}

		protected override void DrawScreen(InstrumentBase.Screen screen, CGContext c) {
			if (screen == screens[0]) {
				for (var i = 0; i < numChannels; i++) {
					// Draws the four channel strips, each channelWidth tall, stacked down the
					// trace screen.
					DrawChannel(channels[i], c, new CGRect(screen.X, screen.Y + channelWidth*i, screen.Width, channelWidth));
				}
				// The visibles texture and its material property are created on the first draw
				// only.
				if (visiblesTexture == null) {
					visiblesTexture = MetalGlobal.CreateTexture(visiblesDescriptor);
					visiblesProperty = SCNMaterialProperty.Create((NSObject)visiblesTexture);
					visiblesProperty.MappingChannel = 1;
					visiblesProperty.Contents = (NSObject)visiblesTexture;
					Console.WriteLine("created visibles texture");
				}
				// Pinning keeps the visibles array in place while ReplaceRegion copies its 8
				// floats (32 bytes a row). The finally block releases the pin even if the copy
				// throws.
				var visiblesHandle = GCHandle.Alloc(visibles, GCHandleType.Pinned);
				try {
					visiblesTexture.ReplaceRegion(new MTLRegion(new MTLOrigin(0, 0, 0), new MTLSize(MaxChannels, 1, 1)),
						0, visiblesHandle.AddrOfPinnedObject(), sizeof(float) * MaxChannels);
				} finally {
					visiblesHandle.Free();
				}
			} else if (screen == screens[1] || screen == screens[2]) {
				bool isTop = screen == screens[1];
				// The top readout shows channel 0's maximum and the bottom one shows channel 2's
				// minimum.
				var channel = channels[2 - 2*Convert.ToInt32(isTop)];
				char mag = '\0';
				var v = isTop ? channel.MaxValue : channel.MinValue;
				ValueDisplay.Format(v, 3, out mag);
				// v is scaled by the distance of Format's magnitude letter from '_', taken as a
				// char offset; '_' leaves v unchanged.
				if (mag != '_')
					v /= Math.Pow(10, mag - '_');

				// "#.##" prints at most two decimals, and a value of exactly 0 prints as an empty
				// string.
				Text.Draw(v.ToString("#.##"), 20, 92, new RectangleF(-5, 13, 57, 28), UIColor.White, Text.AlignRight);
				string measureText;
				// The text is Measures[0], then 'X' on the top or 'N' on the bottom, then the
				// magnitude letter unless it is '\0' or '_'.
				measureText = ValueDisplay.Measures[0] + (isTop ? 'X' : 'N') + 
					(mag == '\0' ? "" : mag == '_' ? "" : mag.ToString());
				Text.Draw(measureText, 15, 92, new RectangleF(2, 42, 74, 28), UIColor.White, Text.AlignRight);
			}
		}

		/// <summary>
		/// Fills eight cells across the strip with half the complement of the channel's colour, so
		/// a red of 1 gives 0. Even cells grow by a point on each side and downward, and odd cells
		/// by a point to the right, so neighbours overlap without gaps.
		/// </summary>
		static void DrawChannel(Channel channel, CGContext c, CGRect frame) {
			for (int i = 0; i < 8; i++) {
				var rect = new CGRect(frame.X + frame.Width * i / 8, frame.Y, frame.Width / 8, frame.Height);
				c.SetFillColor((nfloat)(.5 * (1 - channel.Red)), (nfloat)(.5 * (1 - channel.Green)), (nfloat)(.5 * (1 - channel.Blue)), 1);
				if (i % 2 == 0)
					c.FillRect(new CGRect(rect.X - 1, rect.Y, rect.Width + 2, rect.Height + 1));
				else
					c.FillRect(new CGRect(rect.X, rect.Y, rect.Width + 1, rect.Height));
			}
		}

		static void DrawTopImage(int key, CGContext c, float w, float h, int propId) {
			const int vdiv = 4;
			const int hdiv = 8;
			float dw = w / hdiv, dh = h / vdiv;
			c.SetTextDrawingMode(CGTextDrawingMode.Fill);
			c.SetLineWidth(1);
			for (var x = 0; x != hdiv + 1; x++) {
				for (var y = 0; y != vdiv + 1; y++) {
					c.SetStrokeColor(x == 0 || x == hdiv || y == 0 || y == vdiv ? UIColor.DarkGray.CGColor : UIColor.Gray.CGColor);
					c.StrokeLineSegments(new[] {
						new CGPoint(x * dw, 0), new CGPoint(x * dw, h)
					});
					c.StrokeLineSegments(new[] {
						new CGPoint(0, y * dh), new CGPoint(w, y * dh)
					});
				}
			}

			var steps = new[] { "5", "10", "15" };
			UIColor.LightGray.SetStroke();
			for (var i = 0; i < 3; i++) {
				var xx = (steps[i].Length - 1) * 5;
				var dx = dw / 40;
				for (var x = 0; x <= hdiv; x++) {
					for (var j = 1; j < 5; j++) {
						c.StrokeLineSegments(new[] {
							new CGPoint(x * dw + j * dx + xx, i * 4 + 2), new CGPoint(x * dw + j * dx + xx, i * 4 + 4)
						});
					}
				}

				dx = dw / 8;
				dh = h / 16;
				for (var x = 0; x <= hdiv; x++) {
					for (var y = 0; y <= vdiv; y++) {
						for (var j = 1; j < 5; j++) {
							c.StrokeLineSegments(new[] {
								new CGPoint(x * dw + (j + i * 4) * dx, y * dh + h / 2),
								new CGPoint(x * dw + (j + i * 4) * dx, y * dh + h / 2 + 4)
							});
						}
					}
				}
			}

			c.SetStrokeColor(UIColor.Gray.CGColor);
			c.SetLineWidth(2);
			c.StrokeRect(new CGRect(0, 0, w, h));

			// dh is h/16 after the tick loops, so these labels start at 0, h/8, h/4, 3h/8 and h/2,
			// each 2·dh tall, in the second column.
			Text.Draw("20", 10, keyText, new RectangleF(0 + 1 * dw, 0 * dh + .5f, dw - 1, 2 * dh - .5f),
				UIColor.White, Text.AlignRight);
			Text.Draw("10", 10, keyText, new RectangleF(0 + 1 * dw, 2 * dh + .5f, dw - 1, 2 * dh - .5f),
				UIColor.White, Text.AlignRight);
			Text.Draw("0", 10, keyText, new RectangleF(0 + 1 * dw, 4 * dh + .5f, dw - 1, 2 * dh - .5f),
				UIColor.White, Text.AlignRight);
			Text.Draw("-10", 10, keyText, new RectangleF(0 + 1 * dw, 6 * dh + .5f, dw - 1, 2 * dh - .5f),
				UIColor.White, Text.AlignRight);
			Text.Draw("-20", 10, keyText, new RectangleF(0 + 1 * dw, 8 * dh + .5f, dw - 1, 2 * dh - .5f),
				UIColor.White, Text.AlignRight);
		}
		/// <summary>
		/// The key of the text layer of the top's scale; the scale's marks, top to bottom after
		/// its measure, divs apart.
		/// </summary>
		const int keyText = 2;
		static readonly string[] vertMarks = { "V", "20", "10", "0", "-10", "-20" };
		const int divs = 4;

		/// <summary>
		/// Draws nine vertical lines. At each one, the five marks after "V" are written h/divs
		/// apart, from "20" at 0 down to "-20" at h.
		/// </summary>
		static void DrawBottomImage(int key, CGContext c, float w, float h, int propId) {
			const int hdiv = 8;
			var dw = w / hdiv;

			c.SetTextDrawingMode(CGTextDrawingMode.Fill);
			c.SetLineWidth(1);
			c.SetStrokeColor(UIColor.DarkGray.CGColor);
			Font.Monospace(6).SetInContext(c);

			for (int i = 0; i <= hdiv; i++) {
				c.StrokeLineSegments(new[] {
					new CGPoint(i * dw, 0), new CGPoint(i * dw, h)
				});

				nfloat xloc = (nfloat)Math.Round(i * dw);
				for (var yy = 1; yy != vertMarks.Length; yy++)
					c.ShowTextAtPoint(xloc - 2, (yy - 1) * h / divs, (vertMarks[yy]).ToString(), (vertMarks[yy]).Length);
			}
		}

		/// <summary>
		/// Data holds the displayed trace and MinData the window minimum. MinAcc, MaxAcc,
		/// IsTriggered and TriggerSimTime carry the crossing detection from step to step.
		/// </summary>
		protected class Channel {
			public readonly int Index;
			public readonly Port NegativePort;
			public readonly Port PositivePort;
			public readonly float[] Data;
			public readonly float[] MinData;
			public IMTLTexture Texture;
			public SCNMaterialProperty MaterialProperty;
			public double Value;
			public double MinValue;
			public double MaxValue;
			public double Mean;
			public double Rms;
			public double Frequency;
			public bool IsConnected;
			public bool NegativePortIsConnected;
			public bool IsTriggered;
			public double TriggerSimTime;
			public double Red;
			public double Green;
			public double Blue;
			public double MinAcc;
			public double MaxAcc;

			public Channel(int index, Port negativePort, Port positivePort) {
				Index = index;
				NegativePort = negativePort;
				PositivePort = positivePort;
				Data = new float[DataLength];
				MinData = new float[DataLength];
				// TriggerSimTime starts at -∞ so the first crossing gives a frequency of 0; the
				// accumulators start at opposite infinities so the first value sets both.
				TriggerSimTime = double.NegativeInfinity;
				MinAcc = double.PositiveInfinity;
				MaxAcc = double.NegativeInfinity;
			}
		}
	}
}
