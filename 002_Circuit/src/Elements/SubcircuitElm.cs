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
			_chipLabel = Name != null ? Name : Label;
			SetLabels();
		}

		protected override string ChipLabel => _chipLabel ?? "subcircuit";

		void SetLabels()
		{
			// Skips the rebuild when ports are loaded and the pin count already matches.
			if (_portElements != null && Pins.Count == PinCount)
				return;
			Pins.Clear();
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
			SetSizeF(2, Math.Max(2, (PinCount + 1) / 2 * 2));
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
				var dump = File.ReadAllText(relativePath);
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
						circuitDump = sim.CircuitDumpFrom(dump);
					} else
					{
						var seed = seedParts[1];
						dump = dump.SubstringUntilNext("%randomseed").Trim();
						randomContext = new RandomContext(seed, dump);
						ElementImportUtilities.ranc = randomContext;
						circuitDump = randomContext.dump;
					}
				sim.Dumps.Add(_circuitPath, circuitDump);
				sim.Dumps.LastDump = circuitDump.Text;
				var importResult = sim.ImportCircuit(circuitDump, false, true);
				var simulationManager = sim;
				simulationManager.Dumps.LastDump = circuitDump.Text;
				if (randomContext != null)
					ElementImportUtilities.ranc = randomContext;
				else if (!string.IsNullOrWhiteSpace(importResult.ErrorMessage))
				{
					// On an import error the alert shows, the path is taken from the dump, and the
					// current circuit is re-imported. The element keeps empty lists.
					StopElm.PopAlert($"Error loading subcircuit '{_circuitPath}': {importResult.ErrorMessage}", default(double), default(double));
					_circuitPath = circuitDump.Path;
					dump = sim.DumpCircuit(false);
					sim.ImportCircuit(dump, false);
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
				if (importResult.Options.ViewY != 0f && importResult.Options.ViewX + importResult.Options.ViewWidth < sim.Bounds.Width)
					sim.CircuitBounds = new Boundary(sim.CircuitBounds.X, sim.CircuitBounds.Y, sim.CircuitBounds.Width, sim.CircuitBounds.Height);
				CircuitManager.CircuitInfoMessage = "Loaded subcircuit " + _circuitPath;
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
			SetWidth(2);
			SetHeight(Math.Max(2, PinCount - 1));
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
					var arr2 = new string[10];
					for (var i2 = 0; i2 < noStrings.Length; i2++)
						arr2 [i2] = noStrings[i2];
					ce.getInfo(arr2);
					var text = arr2[0];
					if (string.IsNullOrEmpty(text))
						continue;
					if (ce is PortElm)
					{
						// Port lines drop the first character of the port name.
						arr[i] = "Port " + ce.Name.SubstringFrom(1) + '=' + text;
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

		public override void setEditValue(int n, EditInfo ei)
		{
			// Index 0 stores the text as the path label unless it equals Name. Other indices show
			// the path label in the textbox.
			if (n == 0)
			{
				if (Name == ei.StringValue)
					return;
				_pathLabel = ei.StringValue;
				return;
			}
			ei.Textbox.Text = _pathLabel;
		}

		public void ReloadSubcircuit()
		{
			// Elements are loaded before the network is rebuilt and analysis is requested.
			LoadElements();
			sim.CreateSubcircuitNetwork();
			sim.needAnalyze();
		}
		#endregion
	}
}
