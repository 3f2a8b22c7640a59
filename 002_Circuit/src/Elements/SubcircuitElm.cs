using System;
using System.IO;
using System.Linq;
using CrossGraphics;
using System.Collections.Generic;

namespace Circuit.Elements
{
	/// <summary>
	/// Chip whose pins are the port elements of a circuit loaded from a file. Without a path it
	/// falls back to the plain chip pins.
	/// </summary>
	public class SubcircuitElm : ChipElm
	{
		private string _circuitPath;
		private List<CircuitElm> _elements;
		private List<PortElm> _portElements;
		private string _subcircuitRepositoryAppId;
		string _pathLabel, _chipLabel;
		PortElm[] _portFromPost;
		public const int MaxNumberOfPins = 128;

		private static readonly string[] noStrings = {};

		/// <summary>
		/// Reads the path of the circuit file the chip stands for.
		/// </summary>
		public SubcircuitElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
		{
			if (st != null && st.hasMoreTokens())
			{
				_circuitPath = undumpText(st.nextToken());
				pins = null;
				allocNodes();
				UpdatePoints();
			}
		}

		public override int GetTypeId() => 425;

		public override string dump() => base.dump() + " " + dumpText(_circuitPath);

		#region Properties

		public override string DescriptionText => Strings.Get("subcircuit");
		public override string WikipediaUrl => "Chip.html";

		public string CircuitPath
		{
			get {
				return _circuitPath;
			}
		}

		public bool CircuitPathSpecified => !string.IsNullOrWhiteSpace(_circuitPath);

		public string SubcircuitRepositoryAppId
		{
			get => _subcircuitRepositoryAppId;
			// Null and already-bracketed values are kept; anything else is wrapped, e.g. abc
			// becomes [abc].
			private set => _subcircuitRepositoryAppId = value == null || value.StartsWith("[") && value.EndsWith("]") ? value : '[' + value + ']';
		}

		public List<CircuitElm> Elements => _elements;
		#endregion

		protected override void OnNameChanged()
		{
			_pathLabel = _circuitPath;
			// A Name of lib/amp appends " (lib)" to the path label. With no Name the chip label
			// falls back to Label.
			var l = Name?.LastIndexOf('/') ?? -1;
			if (l != -1)
				_pathLabel = _pathLabel + " (" + Name.Substring(0, l) + ")";
			_chipLabel = Name != null ? Name : label;
			SetLabels();
		}

		protected override string ChipLabel => _chipLabel ?? "subcircuit";

		void SetLabels()
		{
			// Skips the rebuild when ports are loaded and the pin count already matches.
			if (_portElements != null && pins != null && pins.Length == PinCount)
				return;
			pins = new Pin[0];
			var images = new Dictionary<int, string>();
			if (_elements != null)
				foreach (var portElement in _portElements)
				{
					var image = portElement.GetChipImage();
					// Images are keyed by port Start, so two ports with the same Start throw here.
					images.Add(portElement.Start, image);
				}
			SetNoPins(PinCount, images);
			_portFromPost = new PortElm[PinCount];
			if (_portElements != null)
				foreach (var portElement in _portElements)
					_portFromPost[portElement.Start] = portElement;
			// Height is the pin count rounded up to even, at least 2: 5 pins give 6.
			sizeX = 2; sizeY = Math.Max(2, (PinCount + 1) / 2 * 2);
		}

		void LoadElements()
		{
			// An empty path clears both lists, and the element then behaves as having no circuit.
			if (string.IsNullOrWhiteSpace(_circuitPath))
			{
				_elements = null;
				_portElements = null;
				return;
			}
			_elements = new List<CircuitElm>();
			_portElements = new List<PortElm>();
			try
			{
				// A leading ~ is stripped before the file is read.
				var relativePath = _circuitPath.StartsWith("~") ? _circuitPath.Substring(1) : _circuitPath;
				// A subcircuit saved in the circuit's repository comes before a file of that name.
				var dump = Circuit.Subcircuits.FirstOrDefault(s => s.Path == _circuitPath)?.Text ?? File.ReadAllText(relativePath);
				if (dump == null)
				{
					StopElm.PopAlert($"Can't find subcircuit {_circuitPath}", default(double), default(double));
					return;
				}
					var randomContext = default(RandomContext);
					// A randomseed entry with a value switches to a seeded context built from the
					// text before %randomseed.
					var seedParts = dump.SubstringUntilNext("randomseed").Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries).ToList();
					CircuitDump circuitDump;
					if (seedParts.Count < 2)
					{
						circuitDump = Circuit.CircuitDumpFrom(dump);
					} else
					{
						var seed = seedParts[1];
						dump = dump.SubstringUntilNext("%randomseed").Trim();
						randomContext = new RandomContext(seed, dump);
						ElementImportUtilities.randomContext = randomContext;
						circuitDump = randomContext.dump;
					}
				Circuit.Dumps.Add(_circuitPath, circuitDump);
				Circuit.Dumps.LastDump = circuitDump.Text;
				var importResult = Circuit.ImportCircuit(circuitDump, false, true);
				if (randomContext != null)
					ElementImportUtilities.randomContext = randomContext;
				else if (!string.IsNullOrWhiteSpace(importResult.ErrorMessage))
				{
					// On an import error the alert shows, the path is taken from the dump, and the
					// current circuit is re-imported. The element keeps empty lists.
					StopElm.PopAlert($"Error loading subcircuit '{_circuitPath}': {importResult.ErrorMessage}", default(double), default(double));
					_circuitPath = circuitDump.Path;
					dump = Circuit.DumpCircuit(false);
					Circuit.ImportCircuit(dump, false);
					return;
				}
				_elements = importResult.Elements;
				foreach (var element in _elements)
				{
					element.Parent = this;
					if (element is PortElm portElm)
					{
						portElm.Parent = this;
						_portElements.Add(portElm);
					}
				}
				// Ports are sorted by Start so that pin order follows port numbering.
				_portElements = _portElements.OrderBy(f => f.Start).ToList();
				SubcircuitRepositoryAppId = importResult.Options.SubcircuitRepositoryAppId;
				SetLabels();
				if (importResult.Options.ViewY != 0f && importResult.Options.ViewX + importResult.Options.ViewWidth < Circuit.CircuitBoundingBox.Width)
					Circuit.CircuitBoundingBox = new System.Drawing.Rectangle(Circuit.CircuitBoundingBox.X, Circuit.CircuitBoundingBox.Y, Circuit.CircuitBoundingBox.Width, Circuit.CircuitBoundingBox.Height);
				Circuit.CircuitInfoMessage = "Loaded subcircuit " + _circuitPath;
			}
			catch (Exception ex2)
			{
				// The error is reported and the path cleared before rethrowing, so the element no
				// longer refers to the file.
				ex2.Report();
				_circuitPath = null;
				throw;
			}
		}

		#region Simulation of the inner circuit

		/// <summary>
		/// The inner circuit's nodes, as its own elements make them.
		/// </summary>
		CircuitNodeList _network;

		/// <summary>
		/// For each inner node, the node of this circuit it is: a pin's node, ground, or one of
		/// this element's internal nodes.
		/// </summary>
		int[] _outerNode;

		/// <summary>
		/// Whether inner node 0 is a ground of its own rather than a post's node.
		/// </summary>
		bool _innerGround;

		/// <summary>
		/// One pin for each port, in the order of the ports' numbers.
		/// </summary>
		public int PinCount => _portElements?.Count ?? 0;

		public int numExternalPins => PinCount;

		public string _SubcircuitName => string.IsNullOrEmpty(_circuitPath) ? null : Path.GetFileNameWithoutExtension(_circuitPath);

		/// <summary>
		/// What the circuit's node list needs of a subcircuit: the nodes it adds beyond its own
		/// (none: the element holds its inner nodes itself) and its inner elements.
		/// </summary>
		public class SubcircuitInfo
		{
			public int numIntNodes;
			public List<CircuitElm> elmList = new List<CircuitElm>();
		}

		public SubcircuitInfo subcircuitInfo => new SubcircuitInfo { elmList = _elements ?? new List<CircuitElm>() };

		/// <summary>
		/// A subcircuit whose value is worked out from other elements of the circuit rather than
		/// by its own elements; a file's circuit never is.
		/// </summary>
		public bool isDependent => false;

		public int voltSources, sizeIndepAndDep;
		public List<CircuitElm> dependentElements;

		/// <summary>
		/// Takes the elements of the circuit the subcircuit is stamped with.
		/// </summary>
		public void AddDepElm(List<CircuitElm> elms)
		{
			dependentElements = elms;
		}

		/// <summary>
		/// Nets that join posts of nested subcircuits; the inner elements carry their own
		/// connections, so there are none.
		/// </summary>
		public NetList GetNetList() => new NetList();

		public class NetList
		{
			public List<Net> GetList() => new List<Net>();
		}

		public class Net
		{
			public List<NetPin> pins = new List<NetPin>();
		}

		public class NetPin
		{
			public CircuitElm elm;
			public int postIndex;
		}

		public void SetInternalNode(int postIndex, int node) => SetNode(postIndex, node);

		/// <summary>
		/// Builds the pins for the ports, each shown with its port's picture.
		/// </summary>
		void SetNoPins(int count, Dictionary<int, string> images)
		{
			pins = new Pin[count];
			for (var i = 0; i != count; i++)
				pins[i] = new Pin(i < (count + 1) / 2 ? i : i - (count + 1) / 2, i < (count + 1) / 2 ? SIDE_W : SIDE_E, images.TryGetValue(i, out var image) ? image : "");
			allocNodes();
		}

		/// <summary>
		/// Numbers the inner circuit's nodes: a port's node is the node of its pin, the inner
		/// ground is ground, and the others become internal nodes of this element.
		/// </summary>
		internal void CreateNetwork()
		{
			_network = null;
			if (_elements == null)
				return;
			_network = new CircuitNodeList();
			_network.AddElements(_elements.Where(e => !(e is SubcircuitHolder)).ToList(), "");
			_innerGround = _network.Count > 0 && _network[0].links.Count == 0;
			_outerNode = new int[_network.Count];
			int internalNodes = 0;
			for (var n = 0; n != _network.Count; n++)
			{
				var port = _network[n].links.Select(l => l.elm).OfType<PortElm>().FirstOrDefault();
				_outerNode[n] = n == 0 && _innerGround ? -1 : port != null ? -2 - port.Start : internalNodes++;
			}
			_internalNodeCount = internalNodes;
		}

		int _internalNodeCount;

		public override int GetInternalNodeCount() => _network == null ? 0 : _internalNodeCount;

		IEnumerable<CircuitElm> Inner => _elements == null ? Enumerable.Empty<CircuitElm>() : _elements.Where(e => !(e is SubcircuitHolder));

		public override int TotalExtVoltageSources => Inner.Sum(e => e.TotalExtVoltageSources);

		public override bool HasGroundConnection(int n) => false;

		public override bool GetConnection(int n1, int n2) => true;

		/// <summary>
		/// The voltage sources of the inner elements follow one another from the first one given.
		/// </summary>
		public override void setVoltageSource(int n, int v)
		{
			foreach (var ce in Inner)
			{
				if (n < ce.TotalExtVoltageSources)
				{
					ce.setVoltageSource(n, v);
					return;
				}
				n -= ce.TotalExtVoltageSources;
			}
		}

		public override void setCurrent(int vs, double c)
		{
			foreach (var ce in Inner)
				ce.setCurrent(vs, c);
		}

		int OuterNode(int innerNode)
		{
			int o = _outerNode[innerNode];
			return o == -1 ? 0 : o < -1 ? nodes[-2 - o] : nodes[NPostCount + o];
		}

		/// <summary>
		/// Gives the inner elements the nodes of this circuit, then stamps them.
		/// </summary>
		public override void stamp()
		{
			if (_network == null)
				return;
			for (var n = 0; n != _network.Count; n++)
				foreach (var link in _network[n].links)
					link.elm.SetNode(link.Post, OuterNode(n));
			// The inner elements belong to this element's circuit, even where they were read apart
			// from it (a pasted copy).
			foreach (var ce in Inner)
			{
				ce.Circuit = Circuit;
				ce.Simulation = Simulation;
				ce.stamp();
			}
		}

		public override void startIteration()
		{
			foreach (var ce in Inner)
				ce.startIteration();
		}

		public override void doStep()
		{
			foreach (var ce in Inner)
				ce.doStep();
		}

		/// <summary>
		/// A voltage of one of this element's nodes reaches every inner post on it.
		/// </summary>
		public override void setNodeVoltage(int n, double c)
		{
			volts[n] = c;
			if (_network == null)
				return;
			int node = nodes[n];
			for (var i = 0; i != _network.Count; i++)
				if (_outerNode[i] != -1 && OuterNode(i) == node)
					foreach (var link in _network[i].links)
						link.elm.setNodeVoltage(link.Post, c);
		}

		#endregion

		#region CircuitElm Implementation

		protected override void CreatePins()
		{
			if (string.IsNullOrWhiteSpace(_circuitPath))
			{
				base.CreatePins();
				return;
			}
			LoadElements();
			SetLabels();
			CreateNetwork();
			sizeX = 2;
			sizeY = Math.Max(2, PinCount - 1);
		}

		/// <summary>
		/// Resets the inner elements along with the chip itself.
		/// </summary>
		public override void reset()
		{
			base.reset();
			if (_elements != null)
			{
				foreach (var ce in _elements)
					ce.reset();
			}
		}

		public override void getInfo(string[] arr)
		{
			if (_elements != null)
			{
				// One line per inner element at its own index, so arr must hold at least the
				// element count. Elements with an empty first line leave their slot untouched.
				for (var i = 0; i < _elements.Count; i++)
				{
					var ce = _elements[i];
					var elementInfo = new string[10];
					for (var i2 = 0; i2 < noStrings.Length; i2++)
						elementInfo [i2] = noStrings[i2];
					ce.getInfo(elementInfo);
					var text = elementInfo[0];
					if (string.IsNullOrEmpty(text))
						continue;
					if (ce is PortElm)
					{
						// Port lines drop the first character of the port name.
						arr[i] = "Port " + ce.Name.Substring(1) + '=' + text;
						continue;
					}
					// Trim trailing spaces
					while (text.EndsWith(" "))
						text = text.Substring(0, text.Length - 1);
					arr[i] = ce.Name + '(' + text + ')';
				}
			} else
			{
				arr[0] = "subcircuit";
				arr[1] = "No circuit!";
			}
		}

		public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Label", _pathLabel ?? "", ""));

		public override void setEditValue(int n, EditInfo ei)
		{
			// Index 0 stores the text as the path label unless it equals Name. Other indices show
			// the path label in the textbox.
			if (n == 0)
			{
				if (Name == ei.ValueText)
					return;
				_pathLabel = ei.ValueText;
				return;
			}
			ei.textf.Text = _pathLabel;
		}

		public void ReloadSubcircuit()
		{
			// Elements are loaded before the network is rebuilt and analysis is requested.
			LoadElements();
			Circuit.CreateSubcircuitNetwork();
			Circuit.SetNeedsAnalysis();
		}
		#endregion
	}
}
