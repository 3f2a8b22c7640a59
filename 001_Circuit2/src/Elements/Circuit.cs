using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using UIKit;
using SceneKit;
using Newtonsoft.Json;
using Circuit2.Utilities;
using Circuit2.Elements;
using Circuit2.Views;

namespace Circuit2.Elements
{
    /// <summary>
    /// A circuit element that stores more circuit elements.
    /// <para>
    /// This is the highest level circuit element: it stores all lower level circuit elements.
    /// </para>
    /// <para>
    /// This circuit element also acts as the simulator interface for the simulator.
    /// Whenever something in the above level changes, you call the necessary functions
    /// on this element to get the simulator response.
    /// </para>
    /// </summary>
    public partial class Circuit : Group
    {
        readonly Simulator simulator;

        WeakReference<EditorViewController> editor;

        bool isTemplate = false;

        /// <summary>
        /// Represents the simulation engine.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public Simulator Simulator
        {
            // The property returns the simulator created in the constructor, so each circuit keeps
            // the same instance for its whole lifetime.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => simulator;
        }

        /// <summary>
        /// A weak ref to the editor that this circuit is currently in.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public EditorViewController Editor
        {
            get => editor != null && editor.TryGetTarget(out var e) ? e : null;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // A null value clears the reference. Any other value is held weakly, so the
                // circuit does not keep the editor alive.
                if (value == null)
                {
                    editor = null;
                }
                else
                {
                    editor = new WeakReference<EditorViewController>(value);
                }
            }
        }

        /// <summary>
        /// If true, then this circuit is visible for selecting as a template to
        /// start a new circuit or link it in.
        /// </summary>
        public bool IsTemplate
        {
            get => isTemplate;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                isTemplate = value;
                // The simulator is only re-pointed and its analysis recomputed when an edit mode
                // is set. Otherwise only the flag is stored.
                if (EditMode != null)
                {
                    simulator.Circuit = this;
                    Simulator.RestartDCAnalysis();
                    Simulator.dirty = true;
                    simulator.CalcCircuitInfo();
                }
            }
        }

        /// <summary>
        /// True when this circuit contains a joint.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public bool HasJoint { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => Children.OfType<Joint>().Any(); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Circuit()
        {
            simulator = new Simulator();
            simulator.Circuit = this;
        }

        readonly Stack<UndoEventArgs> undos = new Stack<UndoEventArgs>();
        readonly Stack<UndoEventArgs> redos = new Stack<UndoEventArgs>();
        bool isUndoing, isRedoing;

        /// <summary>
        /// What the latest undo registered changes, or null when it does not say.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public string UndoActionDescription { get; private set; }

        /// <summary>
        /// The element the user is about to add, kept until the next edit.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public Element PrototypeElement { get; set; }

        [JsonIgnore]
        [InspectorIgnore]
        public bool CanUndo => undos.Count > 0;

        [JsonIgnore]
        [InspectorIgnore]
        public bool CanRedo => redos.Count > 0;

        [JsonIgnore]
        [InspectorIgnore]
        public string NextUndoDescription => undos.Count > 0 ? undos.Peek().PropertyName : null;

        [JsonIgnore]
        [InspectorIgnore]
        public string NextRedoDescription => redos.Count > 0 ? redos.Peek().PropertyName : null;

        /// <summary>
        /// Every undo registered in the circuit lands here: while undoing it is the redo of the
        /// step undone, otherwise a new step that clears what could be redone.
        /// </summary>
        protected override void OnRegisteredUndo(UndoEventArgs e)
        {
            if (step != null)
            {
                step.Add(e);
                return;
            }
            if (isUndoing)
            {
                redos.Push(e);
            }
            else
            {
                undos.Push(e);
                if (!isRedoing)
                {
                    redos.Clear();
                }
            }
            UndoActionDescription = e.PropertyName;
            base.OnRegisteredUndo(e);
        }

        List<UndoEventArgs> step;

        /// <summary>
        /// What the edit registers is undone, and then redone, as one step.
        /// </summary>
        void AsOneUndoStep(Action edit)
        {
            var outer = step;
            step = new List<UndoEventArgs>();
            try
            {
                edit();
            }
            finally
            {
                var done = step;
                step = outer;
                if (done.Count > 0)
                {
                    AddUndo(c => ((Circuit)c).AsOneUndoStep(() => { foreach (var u in Enumerable.Reverse(done)) u.Undo(u.Entity); }), done[0].PropertyName);
                }
            }
        }

        public void Undo() => Replay(undos, ref isUndoing);

        public void Redo() => Replay(redos, ref isRedoing);

        /// <summary>
        /// Plays back the edit on top of the stack, if any, with the flag set while it plays.
        /// </summary>
        static void Replay(Stack<UndoEventArgs> stack, ref bool playing)
        {
            if (stack.Count == 0)
            {
                return;
            }
            var e = stack.Pop();
            playing = true;
            try
            {
                e.Undo(e.Entity);
            }
            finally
            {
                playing = false;
            }
        }

        public void ClearUndo()
        {
            undos.Clear();
            redos.Clear();
        }

        public void Add(Element element)
        {
            Children.Add(element);
        }

        /// <summary>
        /// The editor's clipboard commands on the selection, through the pasteboard given; the
        /// parts go as they are, with their own types, so the library they came from is not
        /// asked again.
        /// </summary>
        public void CutSelection(UIPasteboard pasteboard, Library library)
        {
            CopySelection(pasteboard, library);
            AsOneUndoStep(DeleteSelected);
        }

        public void CopySelection(UIPasteboard pasteboard, Library library)
        {
            var selected = SelectedElements;
            if (selected.Length > 0)
            {
                CircuitLoader.Copy(pasteboard, selected);
            }
        }

        public void DeleteSelection()
        {
            AsOneUndoStep(DeleteSelected);
        }

        /// <summary>
        /// Copies of the selection are added beside it; with select set they become the selection.
        /// </summary>
        public void DuplicateSelection(Library library, bool select)
        {
            var selected = SelectedElements;
            if (selected.Length == 0)
            {
                return;
            }
            var copies = SerializationHelper.Clone(selected);
            foreach (var e in copies)
            {
                e.Transform = e.Transform * SCNMatrix4.CreateTranslation(DuplicateOffset, 0, DuplicateOffset);
            }
            AddElements(copies);
            if (select)
            {
                Select(copies);
            }
        }

        /// <summary>
        /// The parts on the pasteboard are added, and become the selection.
        /// </summary>
        public void PasteWithSelection(UIPasteboard pasteboard, Library library)
        {
            var pasted = CircuitLoader.Paste(pasteboard);
            if (pasted == null || pasted.Length == 0)
            {
                return;
            }
            AddElements(pasted);
            Select(pasted);
        }

        void Select(Element[] elements)
        {
            // What was pasted before is no longer part of the selection either.
            foreach (var c in Children.Where(c => c.CurrentViewMode == ViewMode.Pasted).ToArray())
            {
                c.SetViewMode(ViewMode.Normal);
            }
            DeselectAllExcept(null);
            foreach (var e in elements)
            {
                e.SetViewMode(ViewMode.Pasted);
            }
        }

        /// <summary>
        /// While set, the simulator works the circuit out on its own thread, and each frame's
        /// update shows what it found.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public bool IsSimulating
        {
            get => simulator.IsRunning;
            set
            {
                if (value == simulator.IsRunning)
                {
                    return;
                }
                if (value)
                {
                    simulator.CalcCircuitInfo();
                    simulator.Start();
                }
                else
                {
                    simulator.Stop();
                }
                // Running or not is no change to the document, which passes over this name.
                Notify("SimulationStopped");
            }
        }

        double lastUpdateTime;
        readonly Random updateRandom = new Random();

        /// <summary>
        /// Updates the parts for the frame at the time, in seconds since the circuit started; an
        /// element being dragged gets an update of its own.
        /// </summary>
        public void UpdateSimulation(double time, Element draggedElement = null)
        {
            var info = new UpdateInfo(updateRandom, default(ProjectionInfo), null)
            {
                Editor = Editor,
                Animated = true,
                Time = time,
                Dt = Math.Max(0, time - lastUpdateTime),
            };
            if (draggedElement != null)
            {
                draggedElement.Update(ref info);
                return;
            }
            lastUpdateTime = time;
            Update(ref info);
        }

        public bool IsEmpty() => Children.Count == 0;

        /// <summary>
        /// True when nothing changed since the circuit was last analyzed.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public bool IsClean => !simulator.dirty;

        /// <summary>
        /// The last DC analysis of the circuit.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public AnalysisResult Dc => new AnalysisResult(simulator.LastSimulation);

        /// <summary>
        /// Analyses of the circuit with its motors as Norton or Thevenin equivalents, when made.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public AnalysisResult MotorNorton { get; set; }

        [JsonIgnore]
        [InspectorIgnore]
        public AnalysisResult MotorThevenin { get; set; }

        /// <summary>
        /// The circuits inside this one, at any depth.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public List<Element> AllSubcircuits => Children.OfType<Circuit>().SelectMany(c => new Element[] { c }.Concat(c.AllSubcircuits)).ToList();

        protected override void BindReference(string propertyName, Entity reference, bool undoable)
        {
            base.BindReference(propertyName, reference, undoable);
            // Pass it to all child circuits
            if (propertyName == "CircuitBinding")
            {
                foreach (Element el in Children)
                {
                    if (el is Circuit child)
                    {
                        child.BindReference(propertyName, reference, false);
                    }
                }
            }
        }

        protected override void UnbindReference(string propertyName, Entity reference, bool undoable)
        {
            base.UnbindReference(propertyName, reference, undoable);
            // Pass it to all child circuits
            if (propertyName == "CircuitBinding")
            {
                foreach (Element el in Children)
                {
                    if (el is Circuit child)
                    {
                        child.UnbindReference(propertyName, reference, false);
                    }
                }
            }
        }

        protected override void OnEditModeChanged(EditMode oldMode)
        {
            // Let the simulator know about the edit mode change
            simulator.EditMode = EditMode;

            // At this point, our new mode is not automatically transferred to the children, because the super
            // method hasn't been called. We transfer the values ourselves by setting the new mode to the children.
            foreach (Element el in Children)
            {
                el.EditMode = EditMode;
            }
        }

        public override void Reset(ResetOptions options)
        {
            // Reset simulator
            simulator.Reset();
            // Do normal reset stuff
            base.Reset(options);
        }

        public void MakeTemplate()
        {
            IsTemplate = true;

            // All subcircuits
            List<Element> subcircuits = AllSubcircuits;

            foreach (var c in Children)
            {
                if (c is ConnectedBulb bulb)
                {
                    bulb.DisconnectFromCircuit();
                }
            }

            // Only subcircuits that implement IRemovable are detached. Any others stay in place.
            foreach (Element el in subcircuits)
            {
                if (el is IRemovable removable)
                {
                    removable.RemoveFromParent();
                }
            }
        }
    }
}
