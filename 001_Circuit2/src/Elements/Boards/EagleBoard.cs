/*
 * Builds a 3D circuit board from an Eagle board file and simulates its supply pins. Each file is
 * parsed once through a shared cache. Setting File builds the plate, places a pin for each pad and
 * makes the pins only once per file. The plate's top and bottom faces are painted by drawing the
 * file's shapes into images. BoardController sorts its pins by electrical type and, on each
 * analysis, stamps one voltage source per connected supply pin. Stamp must run before
 * StartIteration and DoStep, which read the connected pins and the source order that Stamp
 * records. ArduinoController adds bus, analog and serial handling, and BoardPin and BoardLed hold
 * per-pin and per-LED state.
 */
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
using Circuit2.FileFormats.Eagle;
using Foundation;
using System.Diagnostics;
using Circuit2.Utilities;
using CLanguage.Interpreter;

namespace Circuit2.Elements.Boards
{
	/// <summary>
	/// A board whose plate, pins and face images all come from the Eagle file assigned to File; the
	/// subclasses at the end pick their file in their constructors.
	/// </summary>
	public class EagleBoard : BoardBase
	{
		/// <summary>
		/// Measurements of the last plate built, kept for painting its faces. The offsets move file
		/// coordinates to the image's origin, pointsSize is ten pixels per file unit (a 50 by 30
		/// plate gives 500 by 300), and bounds runs from zero to the longer side.
		/// </summary>
		class GeoInfo
		{
			public CGPoint topOffset;
			public CGPoint bottomOffset;
			public Vector2i pointsSize;
			public NBounds bounds;
		}

		/// <summary>
		/// pinsFile records which file the current pins were made for, so a rebuild for the same
		/// file keeps the pins and their wires.
		/// </summary>
		FileData file, pinsFile;
		/// <summary>
		/// Written by UpdateGeometry and read by Side, so the geometry must be built before a face
		/// with file data is painted.
		/// </summary>
		GeoInfo geoInfo;

		/// <summary>
		/// Each file is parsed once.
		/// </summary>
		internal static readonly Utilities.Cache<FileData, EagleFile> readerCache = new Utilities.Cache<FileData, EagleFile>(f => new EagleXDocumentReader(new System.IO.MemoryStream(f.Bytes)).Read());

		public FileData File
		{
			get => file;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Stored first because UpdateGeometry reads the field.
				file = value;
				// The plate is built now, its pins with it, before any wire of a document or a
				// paste is bound to them.
				UpdateGeometry();
				InvalidateGeometryAndMaterial();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EagleBoard()
		{
		}

		/// <summary>
		/// Millimetres in the scene's units, and the thickness of a board.
		/// </summary>
		const double mm = Global.mm, thickness = 1.6 * mm;

		/// <summary>
		/// The board as its file draws it: a plate over its outline (the Dimension layer's wires, or
		/// else its pads) with a pin on top for each pad and SMD of its elements, named by the signal
		/// that joins the pad, else by element and pad ("JP1.1"). A board whose file holds no data
		/// (no .brd files ship here for the catalogue's boards) is a blank plate with no pins.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void UpdateGeometry()
		{
			// A file without bytes gets no reader, and everything below falls back to an empty pad
			// list.
			var reader = file?.Bytes != null ? readerCache[file] : null;
			var pads = new List<(string Name, double X, double Y)>();
			foreach (var e in reader?.Board?.Elements.Where(e => e.Package != null) ?? Enumerable.Empty<Instance>())
			{
				// Element rotation in radians for the sine and cosine below.
				var turn = e.Rotation.Degrees * Math.PI / 180;
				foreach (var pad in e.Package.Children.Where(d => d is Pad || d is Smd))
				{
					// Pad coordinates are cast to double; SMD coordinates are used as they are.
					var (name, x, y) = pad is Pad p ? (p.Name, (double)p.X, (double)p.Y) : (pad.Name, ((Smd)pad).X, ((Smd)pad).Y);
					// A mirrored element flips the pad's x before it is turned.
					x = e.Rotation.Mirror ? -x : x;
					// Linear search: the first signal with a contact on this element and pad names
					// the pin.
					var signal = reader.Board.Signals.FirstOrDefault(g => g.ContactRefs.Any(c => c.ElementName == e.Name && c.PadName == name));
					// Turns the pad about the element's origin, then adds the element's position.
					// A pad at (1, 0) on an element at (10, 5) turned 90° lands at (10, 6).
					pads.Add((signal?.Name ?? e.Name + "." + name, e.X + x * Math.Cos(turn) - y * Math.Sin(turn), e.Y + x * Math.Sin(turn) + y * Math.Cos(turn)));
				}
			}
			// Each wire on layer 20 adds both of its ends; this is null when there is no reader.
			var outline = reader?.Board?.Plain.Children.OfType<FileFormats.Eagle.Wire>().Where(w => w.Layer?.Number == 20).SelectMany(w => new[] { (X: (double)w.X1, Y: (double)w.Y1), (X: (double)w.X2, Y: (double)w.Y2) }).ToList();
			// A null or empty outline makes the pads' positions set the plate's extent.
			var corners = outline?.Count > 0 ? outline : pads.Select(p => (p.X, p.Y)).ToList();
			if (corners.Count == 0)
			{
				// With neither outline nor pads, the plate defaults to 50 by 30 file units.
				corners.AddRange(new[] { (0.0, 0.0), (50.0, 30.0) });
			}
			double minX = corners.Min(c => c.X), maxX = corners.Max(c => c.X), minY = corners.Min(c => c.Y), maxY = corners.Max(c => c.Y);
			geoInfo = new GeoInfo
			{
				topOffset = new CGPoint(minX, -maxY),
				bottomOffset = new CGPoint(minX, minY),
				pointsSize = new Vector2i((int)Math.Ceiling((maxX - minX) * 10), (int)Math.Ceiling((maxY - minY) * 10)),
				bounds = new NBounds(0, Math.Max(maxX - minX, maxY - minY)),
			};
			// Width along x, thickness along y, depth along z, and no chamfer.
			GeometryNode.Geometry = SCNBox.Create((maxX - minX) * mm, thickness, (maxY - minY) * mm, 0);
			// Pins are placed relative to the plate's centre on its top face, with file y becoming
			// negative z. With minX 0, maxX 50 and a pad at X 10, x is (10 − 25) mm = −15 mm.
			var pins = pads.Select(p => new BoardPin { Name = p.Name, Position = new SCNVector3((p.X - (minX + maxX) / 2) * mm, thickness / 2, -(p.Y - (minY + maxY) / 2) * mm) }).ToArray();
			// A file's pins are made once: the wires bound to them stay on them when the plate is
			// built again.
			if (pinsFile != file)
			{
				// Set before SetPorts, so a rebuild during the calls below finds the pins already
				// made.
				pinsFile = file;
				SetPorts(pins);
				// Eagle boards get a controller with no LEDs.
				InitializeController(file?.FileName, Name, pins, new BoardLed[0]);
			}
			// The physics footprint matches the plate's width and depth.
			SetBoardPhysics(new CGSize((maxX - minX) * mm, (maxY - minY) * mm));
		}

		static readonly UIKit.UIColor black = UIColor.FromRGB(0x00, 0x04, 0x21);
		/// <summary>
		/// Captures two decimal numbers, each followed by "in" and separated by a space, as in
		/// "2.1in 1.3in".
		/// </summary>
		static readonly Regex sizeRe = new Regex(@"([0-9.]+)in ([0-9.]+)in");

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void DisposeBuffersAndTextures()
		{
			base.DisposeBuffersAndTextures();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void PrintSize()
		{
			// Writes the file name and the frame's width and depth, to three decimals, to the
			// debug output.
			Debug.WriteLine($"{this.file.FileName} ({this.Frame.Width:0.000}, {this.Frame.Depth:0.000})");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void AddPackage3D(SCNNode parent, Instance e, CGPoint offset)
		{
			// The package is placed at the element's position shifted by the offset with y
			// negated, turned and mirrored as the element is, and scaled to flip y and z.
			var pi = new MaterialNodeInfo (e.Name)
			           .WithGeo(new GeoPackages(e.Package.Name).NGeo)
			           .At(e.X - offset.X, -e.Y - offset.Y, e.Rotation.Degrees, e.Rotation.Mirror)
			           .WithScale(1, -1, -1);

			var node = Scene.New(pi.Id, Generator.BToM(pi));
			// Detached from wherever Scene.New attached it, then added to the given parent with
			// shadows off.
			node.RemoveFromParentNode();
			node.CastsShadow = false;
			parent.AddChildNode(node);
		}

		/// <summary>
		/// A bold font 0.2 units high for board text; wscale multiplies the 64 passed to the board
		/// drawing.
		/// </summary>
		static readonly UIFont fb = UIFont.FromName("Helvetica-Bold", 0.2f);
		const float wscale = 1.25f;

		/// <summary>
		/// The plate in the board's colour; its top and bottom show what the file draws on each
		/// side (a blank board shows its colour).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void UpdateMaterial()
		{
			var side = SCNMaterial.Create();
			side.Diffuse.Contents = color;
			// SCNBox takes materials in the order front, right, back, left, top and bottom, so the
			// last two are the painted faces.
			GeometryNode.Geometry.Materials = new[] { side, side, side, side, Side(true), Side(false) };
		}

		SCNMaterial Side(bool isTop)
		{
			var m = SCNMaterial.Create();
			m.Diffuse.Contents = color;
			// A board with no data shows plain colour on both faces.
			if (file?.Bytes == null)
			{
				return m;
			}
			// A non-opaque context at scale 1, so its size in points equals the image's pixels.
			UIGraphics.BeginImageContextWithOptions(new CGSize(geoInfo.pointsSize.X, geoInfo.pointsSize.Y), false, 1);
			try
			{
				// Bottom layers (16 and those named b...) show underneath, the others on top.
				DrawElements(file, e => (e.Layer?.Number == 16 || e.Layer?.Name?.StartsWith("b") == true) != isTop, geoInfo, isTop, 0, UIGraphics.GetCurrentContext());
				// The image is read before the finally block pops the context.
				m.Diffuse.Contents = UIGraphics.GetImageFromCurrentImageContext();
			}
			finally
			{
				UIGraphics.EndImageContext();
			}
			return m;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void DrawElements(FileData file, Predicate<DrawingElement> predicate, GeoInfo info, bool isTop, int colorId, CGContext c)
		{
			var reader = readerCache[file];
			// Only plates at least 10 units across look for this layer, chosen as the first one
			// whose colour number is 24.
			var dimensionLayer = info.bounds.Max - info.bounds.Min >= 10 ?
				reader.Layers.FirstOrDefault(z => z.Color == 24) : null;

			Debug.WriteLine($"DimensionLayer={dimensionLayer}");

			// Only the bottom face gets the delayed brush; the top passes null.
			var g = !isTop ? new DelayedBrush(new FunctionBrush(CacheablePixelBrushInfo.Lead.Instance, reader, predicate, info)) : null;

			// The filter keeps shapes that pass the side's predicate and are not Dimension shapes.
			GnuPlot.board(reader, c,
				(CollisionPolygon cp) => predicate(cp.V.Tag as DrawingElement) &&
					!(cp.V.Tag is Dimension),
					(le, t) =>
				{
					// Pads take their own colours on either face; other shapes take their layer's
					// colour only when t is true, and everything else gets colour number 7.
					if (le is PadBase padBase)
					{
						return padBase.TopColor;
					}
					else if (le is Pad pad)
					{
						return pad.Layer.Color;
					}
					else if (t)
					{
						if (le is FileFormats.Eagle.Wire w)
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
						else if (le is Circle circle)
						{
							return circle.Layer.Color;
						}
						else if (le is Text text)
						{
							return text.Layer.Color;
						}
					}

					return 7;
				},
				true, g, fb, 64f * wscale, null, false, spare: (_) =>
			{
				// The graphics state is saved here and restored in spare2, so the plain-text
				// drawing's colour and font settings are undone.
				c.SaveState();

				if (dimensionLayer != null)
				{
					foreach (var z in reader.Board.Plain.Children.OfType<Text>())
					{
						// The text's red channel is its layer colour number divided by 255.
						c.SetStrokeColor(new CGColor(z.Layer.Color / 255f, 0, 0));
						c.SelectFont(fb.Name, 0.2f, CGTextEncoding.MacRoman);
						// Backslashes are removed from each text before it is drawn.
						c.ShowTextAtPoint(z.X - info.topOffset.X, z.Y + info.topOffset.Y, z.Value.Replace ("\\", ""));
					}
				}
			}, spare2: (_) =>
			{
				c.RestoreState();
			});
			c.SelectFont("Courier", 0.5f, CGTextEncoding.MacRoman);

			// Three groups are drawn: ratsnest signal wires shifted by this side's offset, plain
			// wires flipped in y, and tPlace package wires placed through XY. All are sorted by
			// width, so thinner wires are drawn first and wider ones over them.
			DrawWires((from w in reader.Board.Signals.SelectMany(z => z.Children).OfType<FileFormats.Eagle.Wire>()
				where w.Layer.Name == "Ratsnest"
				let transformOffset = isTop ? info.topOffset : info.bottomOffset
				select (w, new CGAffineTransform(1, 0, 0, 1, transformOffset.X, transformOffset.Y))).Concat((
				from w in reader.Board.Plain.Children.OfType<FileFormats.Eagle.Wire>()
				select (w, CGAffineTransform.MakeScale(1, -1))).Concat(
				from pi in reader.Board.Elements
				where pi.Package != null
				let pa = pi.Package
				from w in pa.Children.OfType<FileFormats.Eagle.Wire>().Where(z => z.Layer.Name == "tPlace")
				select (w, XY (pi.X - info.topOffset.X, -pi.Y -info.topOffset.Y,pi.Rotation.Degrees, pi.Rotation.Mirror,
					pi.Rotation.Spin))))
				.OrderBy(z => z.Item1.Width).ToList(), c);
		}

		/// <summary>
		/// A package's drawing mirrored, turned by its degrees and moved to (x, y); spinning
		/// turns only text.
		/// </summary>
		static CGAffineTransform XY(double x, double y, double degrees, bool mirror, bool spin) =>
			CGAffineTransform.Multiply(CGAffineTransform.Multiply(CGAffineTransform.MakeScale(mirror ? -1 : 1, 1), CGAffineTransform.MakeRotation(degrees * Math.PI / 180)), CGAffineTransform.MakeTranslation(x, y));

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void DrawWires(List<(FileFormats.Eagle.Wire, CGAffineTransform)> wires, CGContext c)
		{
			foreach (var wire in wires)
			{
					var w = wire.Item1;
					// Each wire is drawn in its own saved state, so one wire's transform does not
					// stack onto the next.
					c.SaveState();
					c.ConcatCTM(wire.Item2);

					// A missing curve counts as a straight wire.
					if ((w.Curve ?? 0) == 0)
					{
						c.AddLines(new[]
						{
							new CGPoint(w.X1, w.Y1),
							new CGPoint(w.X2, w.Y2)
						});
						// Straight wires use the context's current line width; only arcs set their
						// own below.
						c.StrokePath();
					}
					else
					{
						// The arc's centre, radius and angles come from the wire's ends and curve,
						// and curves over 180° pass true for the clockwise flag.
						var angleComt = FileFormats.Eagle.Wire.CalculateCoordinate(w.X1, w.Y1, w.X2, w.Y2, w.Curve.Value);
						var path = UIBezierPath.FromArc(new CGPoint(angleComt.X, angleComt.Y), angleComt.Ray,
							                angleComt.StartAngle, angleComt.EndAngle, w.Curve > 180);

						c.SetLineWidth((float) w.Width);
						path.LineWidth = (float) w.Width;

						// For a negative curve, the arc is scaled so its bounding box spans X2 −
						// X1 by Y2 − Y1 and then shifted by (X2, Y2). With ends 0 and 4 and an arc
						// 2 wide, x is doubled.
						if (w.Curve < 0)
						{
							var fx = (float) w.X2;
							var fy = (float) w.Y2;
							var fx2 = (float) w.X1;
							var fy2 = (float) w.Y1;

							var f2 = new CGAffineTransform(
								xx: (fx - fx2) /
								    (path.Points.Max(p => p.X) - path.Points.Min(p => p.X)),
								yx: 0,
								xy: 0,
								yy: (fy - fy2) /
								    (path.Points.Max(p => p.Y) - path.Points.Min(p => p.Y)),
								x0: fx, y0: fy);

							var newP = Scene.Transformed(path, f2);
							path = newP;
						}

						// The path is flipped in y before it is stroked.
						path.ApplyTransform(new CGAffineTransform(1, 0, 0, -1, 0, 0));
						path.Stroke();
						c.StrokePath();
					}

					c.RestoreState();
			}
		}
	}

	/// <summary>
	/// Runs a board's supply pins in the simulation. Pins are grouped by electrical type once, in
	/// the constructor, and those groups drive the stamped sources and the rail voltages.
	/// </summary>
	public class BoardController
	{
		readonly string name;
		readonly Port[] ports;
		readonly BoardLed[] leds;

		/// <summary>
		/// Set by SetNeedsAnalysis; cleared by Stamp and Reset.
		/// </summary>
		bool needsAnalysis = false;

		protected readonly Action setNeedsAnalysis;
		protected string errorMessage;

		bool isOn;

		/// <summary>
		/// The "all" groups also hold the VIN power types, while the plain groups hold only their
		/// own type.
		/// </summary>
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

		/// <summary>
		/// Zero until set; it is stamped as a resistor between the same two nets as each source,
		/// and DoStep divides by it.
		/// </summary>
		double internalResistance;

		/// <summary>
		/// Stamp fills all three and StartIteration refreshes powersConnected; DoStep reads them.
		/// </summary>
		BoardPin[] gndsConnected, powersConnected, voltageSourcePorts;

		public string Name => name;
		public Port[] Ports => ports;
		public BoardLed[] Leds => leds;

		public string ErrorMessage => errorMessage;
		public virtual ulong MinSimBandwidth { get; }
		public bool IsOn { get => isOn; protected set => isOn = value; }
		public BoardPin[] PowerPins => powerPins;

		/// <summary>
		/// The number-th pin of the name, counting from 1.
		/// </summary>
		public BoardPin this[string name, int number] => ports?.OfType<BoardPin>().Where(p => p.Name == name).ElementAtOrDefault(number - 1);
		public bool Is3V { get; }
		public double GroundVoltage => groundVoltage;
		public double Current { get; }

		public double InternalResistance
		{
			// Analysis is requested only when the value actually changes.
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

			// Null ports give empty groups.
			var pins = ports?.OfType<BoardPin>().ToArray() ?? new BoardPin[0];

			gnds = pins.Where(z => z.ElectricalType == PortElectricalType.Gnd).ToArray();
			allv3s = pins.Where(z => z.ElectricalType == PortElectricalType.V3 || z.ElectricalType == PortElectricalType.PowerVin3v3).ToArray();
			v3s = pins.Where(z => z.ElectricalType == PortElectricalType.V3).ToArray();
			vdds = pins.Where(z => z.ElectricalType == PortElectricalType.Vdd).ToArray();
			allv5s = pins.Where(z => z.ElectricalType == PortElectricalType.V5 || z.ElectricalType == PortElectricalType.PowerVin5v).ToArray();
			v5s = pins.Where(z => z.ElectricalType == PortElectricalType.V5).ToArray();
			vccs = pins.Where(z => z.ElectricalType == PortElectricalType.Vcc).ToArray();
			vusbs = pins.Where(z => z.ElectricalType == PortElectricalType.Vusb).ToArray();
			allvins = pins.Where(z => z.ElectricalType == PortElectricalType.PowerVin3v3 || z.ElectricalType == PortElectricalType.PowerVin5v).ToArray();
			vins = pins.Where(z => z.ElectricalType == PortElectricalType.Vin).ToArray();
			vbats = pins.Where(z => z.ElectricalType == PortElectricalType.Vbat).ToArray();

			// The set is VIN 3.3 V, VIN 5 V and the two buck types (Vcc, Vusb),
			// so plain V3/V5 pins are derived rails, not sources.
			powerPins = pins.Where(z => z.ElectricalType == PortElectricalType.PowerVin3v3 || z.ElectricalType == PortElectricalType.Vcc || z.ElectricalType == PortElectricalType.PowerVin5v || z.ElectricalType == PortElectricalType.Vusb).ToArray();

			// Called from the base constructor, so an override runs before the derived
			// constructor's body and before its fields are assigned.
			Initialize();
		}

		public virtual void Initialize()
		{
		}

		public void SetNeedsAnalysis()
		{
			needsAnalysis = true;
			// Also notifies the callback given to the constructor.
			setNeedsAnalysis?.Invoke();
		}

		/// <summary>
		/// Must match the number of sources Stamp adds, since Stamp gives each one the next entry
		/// of volts.
		/// </summary>
		public virtual int VoltageSourceCount => PowerPins.Count(z => z.Connections.Any());

		public virtual void Stamp(Simulation simulation, int[] nets, int[] volts)
		{
			needsAnalysis = false;

			int voltageSourceIndex = 0;
			powersConnected = PowerPins.Where(z => z.Connections.Any()).ToArray();
			foreach (var v in powersConnected)
			{
				// The source runs from the net of the first joined port to the pin's own net. With
				// two connected pins, they take volts[0] and volts[1] in PowerPins order.
				var from = nets[v.Connections[0]];
				var to = nets[v.Index];

				simulation.StampVoltageSource(from, to, volts[voltageSourceIndex]);
				// Offset and current restart at each stamp.
				v.OffsetVoltage = 0;
				v.Current = 0;

				simulation.StampResistor(to, from, internalResistance);

				// The zero and over-5.5 V warnings look at the pin's Voltage at stamp time.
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

			// Kept so StartIteration can average the grounds' voltages.
			gndsConnected = gnds.Where(z => z.HasConnection).ToArray();

			// Filled in the same order as the sources were stamped, so a pin's index here is its
			// position in volts; DoStep and SetCurrent rely on this.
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

			// With no supply connected, every power pin outputs zero and the rails and ground
			// voltage are left as they were.
			if (powersConnected.Length < 1)
			{
				foreach (var p in powerPins)
				{
					p.OutputVoltage = 0;
				}
				return;
			}

			// The mean of the connected grounds' voltages; grounds at 0 and 0.2 give 0.1.
			groundVoltage = 0;
			if (gndsConnected.Any())
			{
				foreach (var v in gndsConnected)
				{
					groundVoltage += v.Voltage;
				}
				groundVoltage /= gndsConnected.Length;
			}

			// Lets PWM supply pins follow their wave.
			foreach (var v in powersConnected)
			{
				v.StartIteration(simulator);
			}

			// Board counts as 3.3 V when the mean of the connected pins' readings reaches
			// threshVoltage; VIN pins count one volt below their reading and 5 V/VBUS pins are
			// scaled by vcc5to3v3. With none of them connected the mean is taken as 0.
			var is3V = allv3s.Where(z => z.HasConnection).Select(z => z.Voltage).Concat(allvins.Where(z => z.HasConnection).Select(z => z.Voltage - 1)).Concat(v5s.Where(z => z.HasConnection).Select(z => Constants.vcc5to3v3 * z.Voltage)).Concat(vusbs.Where(z => z.HasConnection).Select(z => Constants.vcc5to3v3 * z.Voltage)).DefaultIfEmpty().Average() >= threshVoltage;

			// In 3.3 V mode, 3.3 V rails read 3.4/3 of their output less 0.8, never below zero (an
			// output of 3 gives 2.6). Otherwise 5 V rails read 5/3.4 of theirs less 1.5 (3.4 gives
			// 3.5).
			if (is3V)
			{
				Array.ForEach(v3s, z =>
				{
					z.SetVoltage((float)Math.Max(3.4 / 3 * z.OutputVoltage - 0.8, 0));
				});
				Array.ForEach(v5s, z =>
				{
					z.SetVoltage(z.OutputVoltage);
				});
			}
			else
			{
				Array.ForEach(v3s, z =>
				{
					z.SetVoltage(z.OutputVoltage);
				});
				Array.ForEach(v5s, z =>
				{
					z.SetVoltage((float)Math.Max(5f / 3.4 * z.OutputVoltage - 1.5, 0));
				});
			}
			Array.ForEach(vdds, z =>
			{
				z.SetVoltage(z.OutputVoltage);
			});
			Array.ForEach(vccs, z =>
			{
				z.SetVoltage(z.OutputVoltage * Constants.vcc5to3v3);
			});
			Array.ForEach(vusbs, z =>
			{
				z.SetVoltage(z.OutputVoltage);
			});
			Array.ForEach(vins, z =>
			{
				z.SetVoltage(z.OutputVoltage - 1);
			});
			Array.ForEach(vbats, z =>
			{
				// A zero battery output stays zero; otherwise it is raised by 3.4/3.3, so 3.3
				// becomes 3.4.
				z.SetVoltage((z.OutputVoltage == 0) ? 0 : 3.4f / 3.3f * z.OutputVoltage);
			});
			// All LEDs light whenever at least one supply is connected.
			if (Leds != null) Array.ForEach(Leds, z => z.SetOn(true));
		}

		public virtual void DoStep(Simulation simulator, int[] nets, int[] volts)
		{
			// IsOn is only set through its protected setter, so on this class alone DoStep does
			// nothing until a subclass turns the board on.
			if (!isOn || !powersConnected.Any())
			{
				return;
			}

			// The error is raised on every step while the message is set.
			if (errorMessage != null)
			{
				simulator.RaiseDisplayException(errorMessage);
			}

			Array.ForEach(powersConnected, v =>
			{
				var from = nets[v.Connections[0]];
				var to = nets[v.Index];

				// The fry warning is raised when the from-net voltage minus the to-net voltage,
				// plus the pin's offset and voltage, is negative.
				if (simulator.volts[from] - simulator.volts[to] + v.OffsetVoltage + v.Voltage < 0)
				{
					simulator.RaiseSimFry();
				}

				// The source's value follows the pin's voltage plus offset, at the index Stamp
				// recorded.
				simulator.UpdateVoltageSource(from, to, volts[Array.IndexOf(voltageSourcePorts, v)], v.Voltage + v.OffsetVoltage);
				v.StampedVoltage = v.Voltage + v.OffsetVoltage;
				v.Current = Math.Abs(simulator.volts[to]) / internalResistance;
			});
		}

		public void SetCurrent(int x, double c)
		{
			// x is the source's position among the stamped sources.
			voltageSourcePorts[x].Current = c;
		}

		public virtual void Reset()
		{
			// Pin voltages are left as they are; only the flags are cleared.
			needsAnalysis = false;

			isOn = false;
		}
	}

	public static class BoardControllers
	{
		/// <summary>
		/// Six of these names also appear in arduinoNames; bos_dp and bos_dm appear only here.
		/// </summary>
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

		/// <summary>
		/// A controller with no ports or LEDs whose analysis callback does nothing.
		/// </summary>
		public static readonly BoardController None = new BoardController("none", null, null, () => { });

		static readonly char[] portNameSplits = new[] { '_', ' ' };

		/// <summary>
		/// A pin's type from the first part of its name: "GND", "VIN", "VBAT", "RESET", "3V3", "5V" ...;
		/// a name that names no type is Unknown.
		/// </summary>
		public static PortElectricalType ElectricalTypeOf(string name)
		{
			// Takes the part before the first underscore or space and upper-cases it. "5V_OUT"
			// gives V5 and "3.3v" gives V3.
			var first = (name ?? "").Split(portNameSplits)[0].ToUpperInvariant();
			// Names made only of digits are Unknown, since Enum.TryParse would accept them as
			// numbers; an empty or null name is Unknown too.
			return first == "3V3" || first == "3.3V" ? PortElectricalType.V3 : first == "5V" ? PortElectricalType.V5 :
				!first.All(char.IsDigit) && Enum.TryParse(first, true, out PortElectricalType t) ? t : PortElectricalType.Unknown;
		}

	}

	public partial class ArduinoController : BoardController, IArduinoController
	{
		static readonly string[] powerLedNames = new[] { "pwr_led", "POWER_LED" };
		static readonly string[] ledNames = new[] { "rx_led", "tx_led", "LED_RX", "LED_TX" };

		/// <summary>
		/// Both start true and are set again by Code and Reset.
		/// </summary>
		bool needsCompile = true;
		bool needsReset = true;
		bool arduinoOn = false;

		readonly Lazy<Machine> arduinoMachineInfo;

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

		/// <summary>
		/// Resets whose ConnectedTo is not the default −1.
		/// </summary>
		BoardPin[] connectedResets;

		const int MaxDigitialPins = 64;
		/// <summary>
		/// One digital index can map to several pins, and the setters below update each of them.
		/// </summary>
		readonly BoardPin[][] digitalPins;
		const int MaxAnalogPins = 16;
		readonly BoardPin[] analogPins;
		double simTime;

		/// <summary>
		/// Matches "d", digits and an underscore, as in "d13_", capturing 13.
		/// </summary>
		static readonly Regex digitalPinRegex = new Regex(@"d([0-9]+)_");
		const double minSampleCount = 10;
		ulong neededBandwidth;

		public Machine MachineInfo { get; }
		public double SimTime { get; }

		/// <summary>
		/// Replaces the base method and, like it, runs during the base constructor.
		/// </summary>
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
		/// No bandwidth is asked for while the board is off or awaiting compilation.
		/// </summary>
		public override ulong MinSimBandwidth => !arduinoOn || needsCompile ? 0 : neededBandwidth;

		public override void Stamp(Simulation simulation, int[] nets, int[] volts)
		{

			// The supply sources are stamped first, so they take the first entries of volts.
			base.Stamp(simulation, nets, volts);

			connectedResets = resets.Where(z => z.ConnectedTo != -1).ToArray();

			// Until the code is compiled, only the supplies are stamped.
			if (needsCompile)
			{
				return;
			}

			foreach (var v in sdas)
			{
				// SDA joins the nets of its first two joined ports.
				int from = nets[v.Connections[0]];
				int to = nets[v.Connections[1]];
				simulation.stampWire(from, to);
				simulation.StampRightSide(from);
			}
			foreach (var v in scls)
			{
				// SCL joins its own net to the net of its second joined port.
				int from = nets[v.Index];
				int to = nets[v.Connections[1]];
				simulation.stampWire(from, to);
				simulation.StampRightSide(from);
			}

			foreach (var v in analogPins)
			{
				int from = nets[v.Index];
				simulation.StampNonLinear(from);
			}

			// Each net joined to a power pin is marked as common to voltage sources.
			foreach (var v in powerPins)
			{
				foreach (var c in v.Connections)
				{
					var from = nets[c];
					simulation.StampVoltageSourceCommon(from);
				}
			}
			simulation.StampNonLinear(0);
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
				// Each character's code goes at start plus count, wrapped by the buffer size; with
				// start 60, count 5 and size 64, it lands in slot 1.
				int k = s[i];

				UnoControlHack.serialRingBuffer[(UnoControlHack.rxBufferStart + UnoControlHack.rxBufferCount) % UnoControlHack.SERIAL_RX_BUFFER_SIZE] = k;
				UnoControlHack.rxBufferCount++;
			}
			// Flags a serial event after the whole string is queued.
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

		/// <summary>
		/// −1 means unconnected; ArduinoController.Stamp skips resets left at −1.
		/// </summary>
		public int ConnectedTo = -1;
		public double Current;

		public PinMode Mode { set => mode = value; }

		public bool IsOutput => mode == PinMode.Output;

		public PortElectricalType ElectricalType { get; set; }

		/// <summary>
		/// The indexes, among the board's ports, of the ports this pin is joined to on the board:
		/// a supply pin's source runs from the first of them.
		/// </summary>
		public new readonly List<int> Connections = new List<int>();

		public double OffsetVoltage;
		public double StampedVoltage;

		/// <summary>
		/// Called when what is plugged into the pin changes.
		/// </summary>
		public Action WhenChanged;

		public Connection Child => FirstConnection;

		/// <summary>
		/// int.MaxValue leaves the pin effectively unlimited.
		/// </summary>
		readonly int count = int.MaxValue;

		public BoardPin()
		{
		}

		/// <summary>
		/// A pin that takes count connections at most.
		/// </summary>
		public BoardPin(int count)
		{
			this.count = count;
		}

		public override bool CanAddConnection => base.Connections.Count < count;

		/// <summary>
		/// A pin putting out PWM follows its wave.
		/// </summary>
		public void StartIteration(Simulation simulator)
		{
			if (isPwm)
			{
				SetPwmVoltage(simulator.Time, pwmFrequency, pwmDutyCycle);
			}
		}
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
			// At 20 kHz or above the pin takes the duty cycle as its voltage. Below that, a new
			// nonzero frequency gives a square wave: with f = 500, 1 ms gives round(1) % 2 = 1 and
			// full Voltage, and 2 ms gives 0. Called from StartIteration, the two frequencies are
			// equal, so the pin keeps its Voltage.
			SetVoltage(pwmFrequency >= 20000 ? dc :
				(dc != 0 && newFrequency != pwmFrequency) ? (newFrequency == 0 ? 0 :
					(Math.Round((simTime - pwmFreqTimeZero) * 2 * newFrequency) % 2) * Voltage) : Voltage);
		}

		public class PinNameComparer : IEqualityComparer<BoardPin>
		{
			public bool Equals(BoardPin x, BoardPin y)
			{
				// Pins are equal when their names are equal, whatever their positions.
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

		public UIColor Color { get => color; set => color = value; }

		public BoardLed(Random random) : this()
		{
		}

		public BoardLed()
		{
		}

		public void SetOn(bool on)
		{
			isOn = on;
			// Emission is red when on and black when off; without a light node only the flag
			// changes.
			if (lightNode != null) lightNode.Value.Geometry.FirstMaterial.Emission.Contents = new UIColor (isOn ? 1 : 0, 0, 0, 1);
		}
	}

	public class Esp8266Dev : EagleBoard
	{
		public Esp8266Dev()
		{
			// Assigning File builds the plate and pins inside the constructor.
			File = BoardBase.LoadEagleFile("ESP8266-Dev.brd");
		}
	}

	public class Esp01 : EagleBoard
	{
		public Esp01()
		{
			// Assigning File builds the plate and pins inside the constructor.
			File = BoardBase.LoadEagleFile("ESP-01.brd");
		}
	}
}
