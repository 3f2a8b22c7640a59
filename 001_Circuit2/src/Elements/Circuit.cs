using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using SceneKit;
using Newtonsoft.Json;
using Circuit2.Utilities;
using Circuit2.Elements;
using Circuit2.Views;
using EditorViewController = Circuit2.Editor;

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
    public class Circuit : Group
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
        public bool HasJoint { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Circuit()
        {
            simulator = new Simulator();
        }

        protected override void BindReference(string propertyName, Entity reference, bool undoable)
        {
            // Pass it to all child circuits
            if (propertyName == "CircuitBinding")
            {
                foreach (Element el in Elements)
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
            // Pass it to all child circuits
            if (propertyName == "CircuitBinding")
            {
                foreach (Element el in Elements)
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
            foreach (Element el in Elements)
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

            foreach (var c in Elements)
            {
                if (c is ConnectedBulb ceb)
                {
                    ceb.DisconnectFromCircuit();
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
