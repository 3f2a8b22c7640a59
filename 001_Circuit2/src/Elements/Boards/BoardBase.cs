/*
 * Base for every simulated board element. A board holds one BoardController, which starts as
 * BoardControllers.None until InitializeController replaces it with one built from the board's
 * file. The board forwards the simulator's calls to that controller, and Stamp first adds the
 * board's internal resistance between its first two nets. Board files are read from a static
 * archive through LoadEagleFile and cached per name for all boards. The definition overload of
 * InitializeController records the port definitions that UpdatePinsStyle later hides or shows by
 * position, so a pin style needs those definitions in place before PinsStyle is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using CircuitTouchLib;
using CoreGraphics;
using Newtonsoft.Json;
using SceneKit;
using UIKit;

namespace Circuit2.Elements.Boards
{
    public abstract partial class BoardBase : CircuitElement, IHasColor
    {
        protected static readonly nfloat flatness = (nfloat)0.1;
        /// <summary>
        /// Target of every simulation call below. Each InitializeController call replaces it whole,
        /// so VoltageSourceCount and the pin lists follow the most recently loaded file.
        /// </summary>
        private BoardController controller;
        protected UIColor color = UIColor.Blue;
        /// <summary>
        /// Defaults to 0.05 Ω. Stamp places it between nets 0 and 1 on every stamp.
        /// </summary>
        private double internalResistance = 0.05;
        private string arduinoCode;
        private PinsStyle pinsStyle;
        /// <summary>
        /// Appended in file order by the definition overload of InitializeController.
        /// UpdatePinsStyle picks entries by position, and ForEachPortDef walks all of them.
        /// </summary>
        private readonly List<BoardPortDef> allPortDefs = new List<BoardPortDef>();
        /// <summary>
        /// Shared by every board. GetOrAdd keeps one FileData per name, although under contention
        /// its factory can run more than once before one result is stored.
        /// </summary>
        private static readonly ConcurrentDictionary<string, FileData> boardFileDatas = new ConcurrentDictionary<string, FileData>();
        private static readonly ZipArchive boardsZip;

        public UIColor Color
        {
            get => color;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => color = value;
        }

        /// <summary>
        /// The inspector limits edits to 0.001–1000 Ω, but the setter stores any value unchanged.
        /// </summary>
        [Utilities.Inspector(Units = "Ω", Min = 0.001, Max = 1000)]
        public double InternalResistance
        {
            get => internalResistance;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => internalResistance = value;
        }

        [Utilities.Inspector(Order = 200, IsCode = true)]
        public string ArduinoCode
        {
            get => arduinoCode;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => arduinoCode = value;
        }

        /// <summary>
        /// Read from the controller on each access and skipped by Json.NET, so it is not saved with
        /// the element.
        /// </summary>
        [JsonIgnore]
        public bool IsOn
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => controller.IsOn;
        }

        /// <summary>
        /// Name of the controller's first power pin, or null when the controller lists none.
        /// </summary>
        [JsonIgnore]
        public string PowerPin
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => controller.PowerPins.FirstOrDefault()?.Name;
        }

        /// <summary>
        /// Only those controller ports that are BoardPin instances, returned as a new array on
        /// every read.
        /// </summary>
        [JsonIgnore]
        [Utilities.Inspector(InlineList = true)]
        public BoardPin[] DisplayPins
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => controller.Ports.OfType<BoardPin>().ToArray();
        }

        /// <summary>
        /// The board reports no current of its own, whatever SetCurrent passes on to the
        /// controller.
        /// </summary>
        [JsonIgnore]
        public override double Current
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => 0;
        }

        [JsonIgnore]
        public string Controller
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => controller.ToString();
        }

        /// <summary>
        /// Null whenever the current controller is not an ArduinoController.
        /// </summary>
        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public ArduinoController ArduinoController
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => controller as ArduinoController;
        }

        /// <summary>
        /// Write-only; setting it re-applies the style at once. FyzBot reads definitions 0 to 10
        /// and TeensyUsb reads definition 4, so those styles need at least 11 or 5 recorded
        /// definitions respectively. None changes nothing.
        /// </summary>
        public PinsStyle PinsStyle { set { pinsStyle = value; UpdatePinsStyle(); } }

        /// <summary>
        /// A board's file by name from the boards that ship with the app, read once; a name the app
        /// ships no board for (no boards archive is here) gives a file with that name and no data.
        /// </summary>
        public static FileData LoadEagleFile(string name)
        {
            return boardFileDatas.GetOrAdd(name, n =>
            {
                // When a name finds no entry, the FileData with null Bytes is still stored in the
                // dictionary, so later calls for that name return it without searching the archive
                // again.
                var entry = boardsZip?.GetEntry(n);
                var bytes = (byte[])null;
                if (entry != null)
                {
                    using (var s = entry.Open())
                    using (var m = new System.IO.MemoryStream())
                    {
                        s.CopyTo(m);
                        bytes = m.ToArray();
                    }
                }
                return new FileData { FileName = n, Bytes = bytes };
            });
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected BoardBase()
        {
            // Until its file gives it pins, a board has the controller of none.
            controller = BoardControllers.None;
        }

        /// <summary>
        /// Mutates the resistance and the code, where the code's transform appends a space. The
        /// controller goes to random.Mutate only when it implements IMutable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Mutate(Random random)
        {
            InternalResistance = random.Mutation(internalResistance, 0.5, 0.1, 1000);
            ArduinoCode = random.Mutation(arduinoCode, 0.001, (i, c) => c + " ");
            if (controller is IMutable mutable)
            {
                random.Mutate(mutable);
            }
        }

        /// <summary>
        /// Resets the element's own state first, then the controller's. The null check lets Reset
        /// run even when no controller is set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Reset(ResetOptions options)
        {
            base.Reset(options);
            controller?.Reset();
        }

        public override bool IsNonLinear => false;

        public override ulong MinSimBandwidth => 1;

        /// <summary>
        /// Read from the controller on each access, so the count changes whenever
        /// InitializeController swaps controllers.
        /// </summary>
        public override int VoltageSourceCount => controller.VoltageSourceCount;

        /// <summary>
        /// Needs at least two nets: the internal resistor joins nets[0] and nets[1], and then the
        /// controller stamps its own parts into the same system.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Stamp(Simulation simulator, int[] nets, int[] volts)
        {
            simulator.StampResistor(nets[0], nets[1], internalResistance);
            controller.Stamp(simulator, nets, volts);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void StartIteration(Simulation simulator)
        {
            controller.StartIteration(simulator);
        }

        /// <summary>
        /// An exception from the controller is written to debug output and not rethrown. The step
        /// then ends with whatever the controller had done before it threw.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void DoStep(Simulation simulator, int[] nets, int[] volts)
        {
            try
            {
                controller.DoStep(simulator, nets, volts);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void SetCurrent(int x, double c)
        {
            controller.SetCurrent(x, c);
        }

        /// <summary>
        /// Uses ports and LEDs that are already built. Unlike the other overload, it neither calls
        /// SetPorts nor records definitions, so the element's ports and pin styles stay as they
        /// were.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void InitializeController(string fileName, string boardName, Port[] ports, BoardLed[] leds)
        {
            controller = ArduinoController.FromParticleBoard(boardName, fileName, ports, leds);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void InitializeController(string fileName, string boardName, BoardPortDef[] portDefs, BoardLedDef[] ledDefs)
        {
            // Each definition becomes a BoardPin at its point. The pin gets count 3 when its name
            // starts with "3" (a name like "3V3") and count 1 otherwise, so "D0" gets 1. Every LED
            // is yellow and named after its definition.
            controller = ArduinoController.FromParticleBoard(boardName, fileName, Array.ConvertAll<BoardPortDef, Port>(portDefs, p => new BoardPin(count: p.Name.StartsWith("3") ? 3 : 1) { Name = p.Name, Position = p.Point }), Array.ConvertAll<BoardLedDef, BoardLed>(ledDefs, l => new BoardLed { Name = l.Name, Color = UIColor.Yellow }));
            // The element takes its ports from the new controller. The definitions are then
            // recorded in the same order, so position i in allPortDefs is definition i of the
            // file.
            SetPorts(controller.Ports);
            for (int i = 0; i < portDefs.Length; ++i)
            {
                allPortDefs.Add(portDefs[i]);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdatePinsStyle()
        {
            // Style slot and definition position match only for slots 0–3. FyzBot slot 4 uses
            // definition 5 with pin D7, and it skips definition 4, which is the one TeensyUsb
            // binds to D6.
            switch (pinsStyle)
            {
                case PinsStyle.FyzBot:
                    BindPinStyle(0, allPortDefs[0], controller["D0", 1]);
                    BindPinStyle(1, allPortDefs[1], controller["D1", 1]);
                    BindPinStyle(2, allPortDefs[2], controller["D2", 1]);
                    BindPinStyle(3, allPortDefs[3], controller["D4", 1]);
                    BindPinStyle(4, allPortDefs[5], controller["D7", 1]);
                    BindPinStyle(5, allPortDefs[6], controller["D6", 1]);
                    BindPinStyle(6, allPortDefs[7], controller["D7_R", 1]);
                    BindPinStyle(7, allPortDefs[8], controller["D3", 1]);
                    BindPinStyle(8, allPortDefs[9], controller["D4_R", 1]);
                    BindPinStyle(9, allPortDefs[10], controller["D5_R", 1]);
                    break;
                case PinsStyle.TeensyUsb:
                    BindPinStyle(0, allPortDefs[4], controller["D6", 1]);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs UpdateBoardPhysics inside Transaction.Wrap, the same path BindPinStyle takes when a
        /// pin loses its child.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void SetBoardPhysics(CGSize size)
        {
            Transaction.Wrap(UpdateBoardPhysics);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateBoardPhysics()
        {
            InvalidatePhysicsBody();
        }

        /// <summary>
        /// Shows pd while p exists, then assigns p's WhenChanged, replacing any earlier handler.
        /// Once p has no Child, pd is hidden and the physics body is rebuilt.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BindPinStyle(int i, BoardPortDef pd, BoardPin p)
        {
            SetPinVisibility(i, pd, p);
            p.WhenChanged = () =>
            {
                if (p.Child == null)
                {
                    SetPinVisibility(i, pd, null);
                    Transaction.Wrap(UpdateBoardPhysics);
                }
            };
        }

        /// <summary>
        /// Unhides every definition except the one at list position i; for FyzBot slots 4 and up,
        /// that entry is not pd. It then hides pd exactly when p is null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetPinVisibility(int i, BoardPortDef pd, Port p)
        {
            ForEachPortDef((index, def, port) => { if (index != i) def.IsHidden = false; });
            pd.IsHidden = p == null;
        }

        /// <summary>
        /// Pairs each definition with the controller port of the same name, or with null, searching
        /// the ports once per definition.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ForEachPortDef(Action<int, BoardPortDef, Port> action)
        {
            for (int index = 0; index < allPortDefs.Count; index++)
            {
                action(index, allPortDefs[index], controller.Ports.FirstOrDefault(o => o.Name == allPortDefs[index].Name));
            }
        }

        protected partial class BoardPortDef
        {
            public string Name { get; }

            /// <summary>
            /// Becomes the Position of the BoardPin that InitializeController builds from this
            /// definition.
            /// </summary>
            public SCNVector3 Point { get; }

            /// <summary>
            /// A hidden definition shows no pin.
            /// </summary>
            public bool IsHidden { get; set; }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public BoardPortDef(string name, SCNVector3 point)
            {
                Name = name;
                Point = point;
            }
        }

        /// <summary>
        /// InitializeController reads only Name when it builds LEDs; Transform is carried along but
        /// not read there.
        /// </summary>
        protected class BoardLedDef
        {
            private string name;
            public string Name { get => name; set => name = value; }
            public SCNMatrix4 Transform { get; set; }
        }
    }
}
