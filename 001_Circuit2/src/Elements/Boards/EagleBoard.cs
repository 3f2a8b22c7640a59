using System;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using Graph3D;
using UIKit;
using CoreGraphics;
using SceneKit;
using System.Collections.Generic;
using System.Linq;
using Circuit.Elements;
using Circuit.Elements.Hidden;
using Circuit2.FileFormats.Eagle;
using Foundation;
using Circuit2.Efl;
using System.Diagnostics;
using Circuit.Elements.Passive;
using Circuit2.Utilities;

namespace Circuit2.Elements.Boards
{
	public class EagleBoard : BoardBase
	{
		class GeoInfo
		{
			public CGPoint topOffset;
			public CGPoint bottomOffset;
			public Vector2i pointsSize;
			public NBounds bounds;
		}

		FileData file;
		GeoInfo geoInfo;

		/// <summary>
		/// Each file's archive is unzipped and parsed once; the first entry is read, with retries
		/// on failure.
		/// </summary>
		static readonly Utilities.Cache<FileData, EagleFile> readerCache = new Utilities.Cache<FileData, EagleFile>(f => new EagleFile(Retry.Do(() => BoardManipulator.Unzip(f.Data).First())));

		public FileData File
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				file = value;
				InvalidateState();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EagleBoard()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void UpdateGeometry()
		{
		}

		static readonly UIKit.UIColor black = Color.FromArgb(0x000421);
		static readonly Regex sizeRe = new Regex(@"([0-9.]+)in ([0-9.]+)in");

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void DisposeBuffersAndTextures()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void PrintSize()
		{
			Debug.WriteLine($"{this.file.OriginalFileName} ({this.holder.TotalWidth:0.000}, {this.holder.TotalHeight:0.000})");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void AddPackage3D(SCNNode gn, Instance e, CGPoint offset)
		{
			var pi = new MaterialNodeInfo (e.StableId)
			           .WithGeo(new GeoPackages(e.Package().Name).NGeo)
			           .At(e.X - offset.X, -e.Y - offset.Y, e.Rotation.Angle, e.Rotation.MirrorY)
			           .WithScale(1, -1, -1);

			var node = Scene.New(pi.Id, Generator.BToM(pi));
			node.RemoveFromParentNode();
			node.CastsShadow = false;
			gn.AddChildNode(node);
		}

		static readonly UIFont fb = UIFont.FromName("Helvetica-Bold", 0.2f);
		const float wscale = 1.25f;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void UpdateMaterial()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void DrawElements(Material material, Predicate<DrawingElement> predicate, GeoInfo info, bool isTop, int colorId, CGContext c)
		{
			var reader = readerCache[material.FileData];
			// The layer with color 24 is looked up only for boards whose bounds span at least 10
			// units; smaller boards draw no text.
			var dimensionLayer = info.bounds.Max - info.bounds.Min >= 10 ?
				reader.Drawing.Board.Layers.FirstOrDefault(z => z.Color == 24) : null;

			Debug.WriteLine($"DimensionLayer={dimensionLayer}");

			// The delayed lead brush is made only for the bottom side; the top side passes null.
			var g = !isTop ? new DelayedBrush(new FunctionBrush(CacheablePixelBrushInfo.Lead.Instance, reader, predicate, info)) : null;

			GnuPlot.board(reader, c,
				(CollisionPolygon cp) => predicate(cp.V.Tag as DrawingElement) &&
					!(cp.V.Tag is Dimension),
					(le, t) =>
				{
					if (le is PadBase padBase)
					{
						return padBase.TopColor;
					}
					else if (le is Pad pad)
					{
						return pad.Material;
					}
					else if (t)
					{
						if (le is Wire w)
						{
							return w.Layer.Color;
						}
						else if (le is Polygon polygon)
						{
							return polygon.Layer.Color;
						}
						else if (le is Rectangle rectangle)
						{
							return rectangle.Layer.Color;
						}
						else if (le is Circle ccc)
						{
							return ccc.Layer.Color;
						}
						else if (le is Text text)
						{
							return text.Layer.Color;
						}
					}

					// Any element with no pad or layer color, or any non-pad element when the flag
					// is false, falls back to color 7.
					return 7;
				},
				true, g, fb, 64f * wscale, null, false, spare: (gf) =>
			{
				// State saved here is restored in the second callback, so the text color and font
				// set between them do not leak into later drawing.
				c.SaveState();

				if (dimensionLayer != null)
				{
					foreach (var z in (from d in reader.Drawing.Board.Elements
						where d.YourType() == YourType.Text
						select d).Cast<Text>())
					{
						c.SetStrokeColor(new CGColor(z.Layer.Color / 255f, 0, 0));
						c.SelectFont(fb.Name, 0.2f, CGTextEncoding.MacRoman);
						c.ShowTextAtPoint(z.X - info.topOffset.X, z.Y + info.topOffset.Y, z.Contents.Replace ("\\", ""));
					}
				}
			}, spare2: (gf) =>
			{
				c.RestoreState();
			});
			c.SelectFont("Courier", 0.5f, CGTextEncoding.MacRoman);

			// Ratsnest layer wires, element wires mirrored in Y, and tPlace package wires placed
			// by their instance transform are drawn together, thinnest first.
			DrawWires((from w in (from de in reader.Drawing.Board.Elements
				where de.YourType() == YourType.Layer
				select de as Layer).SelectMany(z => z)
				where w.Layer.Is("Ratsnest")
				let transformOffset = isTop ? info.topOffset : info.bottomOffset
				select (w, new CGAffineTransform(1, 0, 0, 1, transformOffset.X, transformOffset.Y))).Concat((
				from b in reader.Drawing.Board.Elements
				where b.YourType() == YourType.Element
				from w in (IEnumerable<DrawingElement>)(b as Element)
				where w.YourType() == YourType.Wire
				select (w as Wire, CGAffineTransform.MakeScale(1, -1))).Concat(
				from pi in reader.Pcb.Elements
				where pi.PackageInstance != null
				let pa = pi.Package
				from w in pa.Wires.Where(z => z.Layer.Is("tPlace"))
				select (w, Utilities.CGAffineTransform.XY (pi.PackageInstance.X - info.topOffset.X, -pi.PackageInstance.Y -info.topOffset.Y,pi.PackageInstance.Rotation.Angle, pi.PackageInstance.Rotation.MirrorY,
					pi.PackageInstance.Rotation.Flip))))
				.OrderBy(z => z.Item1.width).ToList(), c);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void DrawWires(List<(Wire, CGAffineTransform)> wires, CGContext c)
		{
			foreach (var wire in wires)
			{
					var w = wire.Item1;
					c.SaveState();
					c.ConcatCTM(wire.Item2);

					// A zero curve draws a straight segment; otherwise the wire is drawn as an arc
					// whose sweep is the curve value, taking the long way past 180.
					if (w.Curve.Length1 == 0)
					{
						c.AddLines(new[]
						{
							new CGPoint(w.X1, w.Y1),
							new CGPoint(w.X2, w.Y2)
						});
						c.StrokePath();
					}
					else
					{
						var angleComt = Wire.CalculateCoordinate(w.X1, w.Y1, w.X2, w.Y2, w.Curve.Length1);
						var path = UIBezierPath.FromArc(new CGPoint(angleComt.X, angleComt.Y), angleComt.Ray,
							                angleComt.StartAngle, angleComt.EndAngle, w.Curve.Length1 > 180);

						c.SetLineWidth((float) w.width);
						path.LineWidth = (float) w.width;

						if (w.Curve.Length1 < 0)
						{
							// Negative curves rescale the arc so its bounding box spans from the
							// second end point to the first, with the origin at the second end
							// point.
							var fx = (float) w.X2;
							var fy = (float) w.Y2;
							var fx2 = (float) w.X1;
							var fy2 = (float) w.Y1;

							var f2 = new CGAffineTransform(
								xx: (fx - fx2) /
								    (path.Points().Max(p => p.X) - path.Points().Min(p => p.X)),
								yx: 0,
								xy: 0,
								yy: (fy - fy2) /
								    (path.Points().Max(p => p.Y) - path.Points().Min(p => p.Y)),
								x0: fx, y0: fy);

							var newP = Scene.Transformed(path, f2);
							path = newP;
						}

						// The arc is flipped in Y to match the board coordinates used for straight
						// wires.
						path.ApplyTransform(new CGAffineTransform(1, 0, 0, -1, 0, 0));
						path.Stroke();
						c.StrokePath();
					}

					c.RestoreState();
			}
		}
	}

	public class BoardController
	{
		readonly string name;
		readonly Port[] ports;
		readonly BoardLed[] leds;

		bool needsAnalysis = false;

		protected readonly Action setNeedsAnalysis;
		protected string errorMessage;

		bool isOn;

		protected readonly BoardPin[] gnds;
		protected readonly BoardPin[] allv3s;
		protected readonly BoardPin[] v3s;
		protected readonly BoardPin[] vdds;
		protected readonly BoardPin[] allv5s;
		protected readonly BoardPin[] v5s;
		protected readonly BoardPin[] vccs;
		protected readonly BoardPin[] vusbs;
		protected readonly BoardPin[] allvins;
		protected readonly BoardPin[] vins;
		protected readonly BoardPin[] vbats;

		protected readonly BoardPin[] powerPins;
		protected double groundVoltage;
		protected double threshVoltage;

		double internalResistance;

		BoardPin[] gndsConnected, powersConnected, voltageSourcePorts;

		public string Name => name;
		public Port[] Ports => ports;
		public BoardLed[] Leds => leds;

		public string ErrorMessage => errorMessage;
		public virtual ulong MinSimBandwidth { get; }
		public bool IsOn { get => isOn; protected set => isOn = value; }
		public BoardPin[] PowerPins => powerPins;
		public bool Is3V { get; }
		public double GroundVoltage => groundVoltage;
		public double Current { get; }

		public double InternalResistance
		{
			set
			{
				if (internalResistance != value)
				{
					internalResistance = value;

					SetNeedsAnalysis();
				}
			}
		}

		public BoardController(string name, Port[] ports, BoardLed[] leds, Action needsAnalysis)
		{
			this.name = name;
			this.ports = ports;
			this.leds = leds;

			this.setNeedsAnalysis = needsAnalysis;

			// A null port list, as for BoardControllers.None, gives empty pin groups instead of
			// throwing.
			var pins = ports?.OfType<BoardPin>().ToArray() ?? new BoardPin[0];

			gnds = pins.Where(z => z.ElectricalType == PortElectricalType.Ground).ToArray();
			allv3s = pins.Where(z => z.ElectricalType == PortElectricalType.Power3v3 || z.ElectricalType == PortElectricalType.PowerVin3v3).ToArray();
			v3s = pins.Where(z => z.ElectricalType == PortElectricalType.Power3v3).ToArray();
			vdds = pins.Where(z => z.ElectricalType == PortElectricalType.PowerVdd3v3).ToArray();
			allv5s = pins.Where(z => z.ElectricalType == PortElectricalType.Power5v || z.ElectricalType == PortElectricalType.PowerVin5v).ToArray();
			v5s = pins.Where(z => z.ElectricalType == PortElectricalType.Power5v).ToArray();
			vccs = pins.Where(z => z.ElectricalType == PortElectricalType.PowerVccBuck3v3).ToArray();
			vusbs = pins.Where(z => z.ElectricalType == PortElectricalType.PowerVccBuck5v).ToArray();
			allvins = pins.Where(z => z.ElectricalType == PortElectricalType.PowerVin3v3 || z.ElectricalType == PortElectricalType.PowerVin5v).ToArray();
			vins = pins.Where(z => z.ElectricalType == PortElectricalType.PowerVin).ToArray();
			vbats = pins.Where(z => z.ElectricalType == PortElectricalType.PowerVccBuckBat).ToArray();

			// PowerVin3v3 is tested twice; the set is VIN 3.3 V, VIN 5 V and the two buck types,
			// so plain Power3v3/Power5v pins are derived rails, not sources.
			powerPins = pins.Where(z => z.ElectricalType == PortElectricalType.PowerVin3v3 || z.ElectricalType == PortElectricalType.PowerVin3v3 || z.ElectricalType == PortElectricalType.PowerVccBuck3v3 || z.ElectricalType == PortElectricalType.PowerVin5v || z.ElectricalType == PortElectricalType.PowerVccBuck5v).ToArray();

			// Initialize runs from the base constructor, before a subclass constructor body has
			// set its own fields.
			Initialize();
		}

		public virtual void Initialize()
		{
		}

		public void SetNeedsAnalysis()
		{
			needsAnalysis = true;
			setNeedsAnalysis?.Invoke();
		}

		public virtual int VoltageSourceCount { get; }

		public virtual void Stamp(Simulation simulation, int[] nets, int[] volts)
		{
			needsAnalysis = false;

			int voltageSourceIndex = 0;
			// Only power pins that have a connection get a voltage source, so volts must hold at
			// least one entry per connected power pin, indexed in this order.
			powersConnected = PowerPins.Where(z => z.Connections.Any()).ToArray();
			foreach (var v in powersConnected)
			{
				// Connections[0] is taken as the source's other end; the Any() filter above
				// ensures it exists.
				var from = nets[v.Connections[0]];
				var to = nets[v.NetId];

				simulation.stampVoltageSource(from, to, volts[voltageSourceIndex]);
				v.OffsetVoltage = 0;
				v.Current = 0;

				// The internal resistance is stamped in parallel with each source; its value comes
				// from the InternalResistance setter, which also requests a new analysis.
				simulation.stampResistor(to, from, internalResistance);

				if (v.Voltage == 0)
				{
					simulation.RaiseSimZeroVoltages();
				}
				else if (v.Voltage > 5.5f)
				{
					simulation.RaiseSimOverVoltage();
				}

				voltageSourceIndex++;
			}

			gndsConnected = gnds.Where(z => z.Connected).ToArray();

			// Sized by the count of stamped sources and filled in the same order, so index x in
			// SetCurrent matches volts[x].
			voltageSourcePorts = new BoardPin[voltageSourceIndex];
			int p = 0;
			foreach (var v in PowerPins)
			{
				if (!v.Connections.Any())
				{
					continue;
				}

				voltageSourcePorts[p] = v;
				p++;
			}
		}

		public virtual void StartIteration(Simulation simulator)
		{
			powersConnected = PowerPins.Where(z => z.Connections.Any()).ToArray();

			// With no power pin connected every power output is forced to zero and the rest of the
			// iteration is skipped, leaving ground voltage and LEDs unchanged.
			if (powersConnected.Length < 1)
			{
				foreach (var p in powerPins)
				{
					p.OutputVoltage = 0;
				}
				return;
			}

			groundVoltage = 0;
			// Ground voltage is the mean of connected ground pins, or zero when none are
			// connected; gndsConnected comes from the last Stamp, so Stamp must run first.
			if (gndsConnected.Any())
			{
				foreach (var v in gndsConnected)
				{
					groundVoltage += v.Voltage;
				}
				groundVoltage /= gndsConnected.Length;
			}

			foreach (var v in powersConnected)
			{
				v.StartIteration(simulator);
			}

			// Board counts as 3.3 V when the mean of the connected pins' readings reaches
			// threshVoltage; VIN pins count one volt below their reading and 5 V/VBUS pins are
			// scaled by vcc5to3v3. If no listed pin is connected, Average() throws on the empty
			// sequence.
			var is3V = allv3s.Where(z => z.Connected).Select(z => z.Voltage).Concat(allvins.Where(z => z.Connected).Select(z => z.Voltage - 1)).Concat(v5s.Where(z => z.Connected).Select(z => Constants.vcc5to3v3 * z.Voltage)).Concat(vusbs.Where(z => z.Connected).Select(z => Constants.vcc5to3v3 * z.Voltage)).Average() >= threshVoltage;

			if (is3V)
			{
				v3s.Each(z =>
				{
					// Derived 3.3 V rail from a 5 V-driven board: output 3.3 gives 3.4/3*3.3 - 0.8
					// = 2.94 V, clamped at zero so low outputs never go negative.
					z.Voltage = (float)Math.Max(3.4 / 3 * z.OutputVoltage - 0.8, 0);
				});
				v5s.Each(z =>
				{
					z.Voltage = z.OutputVoltage;
				});
			}
			else
			{
				v3s.Each(z =>
				{
					z.Voltage = z.OutputVoltage;
				});
				v5s.Each(z =>
				{
					// Derived 5 V rail from a 3.3 V-driven board: output 3.4 gives 5/3.4*3.4 - 1.5
					// = 3.5 V, clamped at zero.
					z.Voltage = (float)Math.Max(5f / 3.4 * z.OutputVoltage - 1.5, 0);
				});
			}
			vdds.Each(z =>
			{
				z.Voltage = z.OutputVoltage;
			});
			vccs.Each(z =>
			{
				z.Voltage = z.OutputVoltage * Constants.vcc5to3v3;
			});
			vusbs.Each(z =>
			{
				z.Voltage = z.OutputVoltage;
			});
			vins.Each(z =>
			{
				z.Voltage = z.OutputVoltage - 1;
			});
			vbats.Each(z =>
			{
				// A zero output stays zero; otherwise the battery pin is raised by 3.4/3.3, so 3.3
				// V becomes 3.4 V.
				z.Voltage = (z.OutputVoltage == 0) ? 0 : 3.4f / 3.3f * z.OutputVoltage;
			});
			Leds?.Each(z => z.SetOn(true));
		}

		public virtual void DoStep(Simulation simulator, int[] nets, int[] volts)
		{
			// Nothing is driven while the board is off or unpowered; powersConnected is set by
			// Stamp or StartIteration and is null before either has run.
			if (!isOn || !powersConnected.Any())
			{
				return;
			}

			if (errorMessage != null)
			{
				simulator.RaiseDisplayException(errorMessage);
			}

			powersConnected.Each(v =>
			{
				var from = nets[v.Connections[0]];
				var to = nets[v.NetId];

				// A negative sum means the external net pushes against the board's supply, which
				// is reported as a burnt board.
				if (simulator.volts[from] - simulator.volts[to] + v.OffsetVoltage + v.Voltage < 0)
				{
					simulator.RaiseSimFry();
				}

				// The voltage-source slot is found by the pin's position in voltageSourcePorts,
				// which Stamp fills in the same PowerPins order as the sources it stamped; both
				// lists must keep that order or each pin drives another pin's source.
				simulator.updateVoltageSource(from, to, volts[Array.IndexOf(voltageSourcePorts, v)], v.Voltage + v.OffsetVoltage);
				v.StampedVoltage = v.Voltage + v.OffsetVoltage;
				// Current is the target net's absolute voltage over internalResistance; with the
				// resistance left at zero this gives infinity or NaN.
				v.Current = Math.Abs(simulator.volts[to]) / internalResistance;
			});
		}

		public void SetCurrent(int x, double c)
		{
			voltageSourcePorts[x].Current = c;
		}

		public virtual void Reset()
		{
			needsAnalysis = false;

			isOn = false;
		}
	}

	public static class BoardControllers
	{
		static readonly HashSet<string> ignoreArduinoNames = new HashSet<string>() { "led_13", "led_l", "tx_led", "rx_led", "serial1_rx", "serial1_tx", "bos_dp", "bos_dm" };
		static readonly HashSet<string> arduinoNames = new HashSet<string>() {
			"mosi",
			"miso",
			"sck",
			"arefl",
			"areft",
			"led_13",
			"led_l",
			"tx_led",
			"rx_led",
			"serial1_rx",
			"serial1_tx",
		};

		public static readonly BoardController None = new BoardController("none", null, null, () => { });

		static readonly char[] portNameSplits = new[] { '_', ' ' };

	}

	public partial class ArduinoController : BoardController, IArduinoController
	{
		static readonly string[] powerLedNames = new[] { "pwr_led", "POWER_LED" };
		static readonly string[] ledNames = new[] { "rx_led", "tx_led", "LED_RX", "LED_TX" };

		bool needsCompile = true;
		bool needsReset = true;
		bool arduinoOn = false;

		readonly Lazy<ArduinoMachineInfo> arduinoMachineInfo;

		string code;

		public string Code
		{
			set
			{
				if (code != value)
				{
					code = value;

					SetNeedsAnalysis();
					needsCompile = needsReset = true;
				}
			}
		}

		readonly BoardLed powerLed;
		readonly BoardLed ledLed;

		readonly BoardPin[] sdas;
		readonly BoardPin[] scls;
		readonly BoardPin[] resets;

		BoardPin[] connectedResets;

		const int MaxDigitialPins = 64;
		readonly BoardPin[][] digitalPins;
		const int MaxAnalogPins = 16;
		readonly BoardPin[] analogPins;
		double simTime;

		static readonly Regex digitalPinRegex = new Regex(@"d([0-9]+)_");
		const double minSampleCount = 10;
		ulong neededBandwidth;

		public ArduinoMachineInfo MachineInfo { get; }
		public double SimTime { get; }

		public override void Initialize()
		{
		}

		public void SetDigitalPinVoltage(int digitalIndex, double voltage)
		{
			var p = digitalPins[digitalIndex];
			foreach (var v in p)
			{
				v.OutputVoltage = voltage;
			}
		}

		public void SetDigitalPinMode(int digitalIndex, PinMode mode)
		{
			var p = digitalPins[digitalIndex];
			foreach (var v in p)
			{
				v.Mode = mode;
			}
		}

		public override void Reset()
		{
			needsReset = true;
			needsCompile = true;

			base.Reset();
		}

		/// <summary>
		/// Before compiling, or while the board is off, the board asks for no minimum simulation
		/// bandwidth.
		/// </summary>
		public override ulong MinSimBandwidth => !arduinoOn || needsCompile ? 0 : neededBandwidth;

		public override void Stamp(Simulation simulation, int[] nets, int[] volts)
		{

			base.Stamp(simulation, nets, volts);

			connectedResets = resets.Where(z => z.ConnectedTo != -1).ToArray();

			// Until the code is compiled only the base power sources are stamped; bus, analog and
			// supply stamping is skipped.
			if (needsCompile)
			{
				return;
			}

			foreach (var v in sdas)
			{
				// SDA lines are wired between their first two connections, while SCL lines are
				// wired from the pin's own net to its second connection; each needs that many
				// connections.
				int from = nets[v.Connections[0]];
				int to = nets[v.Connections[1]];
				simulation.stampWire(from, to);
				simulation.stampRightSide(from);
			}
			foreach (var v in scls)
			{
				int from = nets[v.NetId];
				int to = nets[v.Connections[1]];
				simulation.stampWire(from, to);
				simulation.stampRightSide(from);
			}

			foreach (var v in analogPins)
			{
				int from = nets[v.NetId];
				simulation.stampNonLinear(from);
			}

			foreach (var v in powerPins)
			{
				foreach (var c in v.Connections)
				{
					var from = nets[c];
					simulation.StampVoltageSourceCommon(from);
				}
			}
			simulation.stampNonLinear(0);
		}

		public override void StartIteration(Simulation simulation)
		{
			base.StartIteration(simulation);
		}

		public void SerialWrite(string s)
		{
			int j = s.Length;
			for (int i = 0; i < j; i++)
			{
				int k = s[i];

				// Characters are appended after the current end of the shared ring buffer,
				// wrapping by its size; the count is not bounded here, so writing more than the
				// buffer holds wraps onto unread data.
				UnoControlHack.serialRingBuffer[(UnoControlHack.rxBufferStart + UnoControlHack.rxBufferCount) % UnoControlHack.SERIAL_RX_BUFFER_SIZE] = k;
				UnoControlHack.rxBufferCount++;
			}
			// Flags the shared serial state so a serial event is raised for the new input.
			UnoControlHack.serialEventRun = true;
		}
	}

	public class BoardPin : Port, IBoardPin
	{
		PinMode mode;

		public int ArduinoPin;
		double pwmFrequency;
		double pwmFreqTimeZero;
		double pwmDutyCycle;
		double pwmEndTime;
		bool isPwm;
		double pulseInStartTime;
		bool pulseInHigh;
		double pulseInTimeout;
		double lowToHighTime;
		double highToLowTime;
		int shiftInValue;

		public double OutputVoltage;
		public int OutputGroundPortIndex;

		public int ConnectedTo = -1;
		public double Current;

		public PinMode Mode { set => mode = value; }

		public bool IsOutput { get; }
		public double PwmFrequency { set => pwmFrequency = value; }
		public double PwmFreqTimeZero { set => pwmFreqTimeZero = value; }
		public double PwmDutyCycle { set => pwmDutyCycle = value; }
		public double PwmEndTime { set => pwmEndTime = value; }
		public bool IsPwm { set => isPwm = value; }
		public double PulseInStartTime { set => pulseInStartTime = value; }
		public bool PulseInHigh { set => pulseInHigh = value; }
		public double PulseInTimeout { set => pulseInTimeout = value; }
		public double LowToHighTime { set => lowToHighTime = value; }
		public double HighToLowTime { set => highToLowTime = value; }
		public int ShiftInValue { set => shiftInValue = value; }

		public bool BoolValue { get; }

		public void SetPwmVoltage(double simTime, double newFrequency, double dc)
		{
			// At 20 kHz or above the duty cycle is used directly as the voltage. Below that, a
			// changed nonzero frequency picks the square-wave half-cycle from elapsed time: 2.5 ms
			// at 100 Hz rounds 0.5 up to 1 half-cycle, which is odd, so the current voltage is
			// kept. Zero frequency gives zero.
			Voltage = pwmFrequency >= 20000 ? dc :
				(dc != 0 && newFrequency != pwmFrequency) ? (newFrequency == 0 ? 0 :
					(Math.Round((simTime - pwmFreqTimeZero) * 2 * newFrequency) % 2) * Voltage) : Voltage;
		}

		/// <summary>
		/// Pins with equal names compare equal, so de-duplication by this comparer keeps one pin
		/// per name.
		/// </summary>
		public class PinNameComparer : IEqualityComparer<BoardPin>
		{
			public bool Equals(BoardPin x, BoardPin y)
			{
				return x.Name == y.Name;
			}

			public int GetHashCode(BoardPin obj)
			{
				return obj.Name.GetHashCode();
			}
		}
	}

	public class BoardLed : Element, IHasColor
	{
		UIColor color;
		bool isOn;

		readonly Lazy<SCNNode> lightNode;

		public UIColor Color { set => color = value; }

		public BoardLed(Random random) : this()
		{
		}

		public BoardLed()
		{
		}

		public void SetOn(bool on)
		{
			isOn = on;
			// Only emission materials are replaced, lit red when on and black when off; other
			// materials are cloned unchanged. Nothing happens while lightNode is null.
			lightNode?.Value.ReplaceByMaterialNMatching (mi=> mi is EmissionMaterialMatching ? new EmissionMaterialMatching (2) { SetLight = new UIColor (isOn ? 1 : 0, 0, 0, 1) } : mi.Clone ());
		}
	}

	public class Esp8266Dev : EagleBoard
	{
		public Esp8266Dev()
		{
			Eagle = BoardBase.LoadEagleFile("ESP8266-Dev.brd");
		}
	}

	public class Esp01 : EagleBoard
	{
		public Esp01()
		{
			Eagle = BoardBase.LoadEagleFile("ESP-01.brd");
		}
	}
}
