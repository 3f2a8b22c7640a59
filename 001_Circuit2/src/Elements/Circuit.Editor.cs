using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;

namespace Circuit2.Elements
{
    /// <summary>
    /// What the editor asks of the circuit it shows: its parts and containers, the actions done
    /// on it, and the per-frame work of its scene (the parts brought up to date before physics,
    /// the simulation after it).
    /// </summary>
    public partial class Circuit
    {
        [JsonIgnore]
        [InspectorIgnore]
        public int Count => Children.Count;

        [JsonIgnore]
        [InspectorIgnore]
        public Collection<Element> Parts => Children;

        public int IndexOf(Element element) => Children.IndexOf(element);

        /// <summary>
        /// The parts that hold parts of their own.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public IEnumerable<Element> Containers => Children.OfType<Group>();

        /// <summary>
        /// Where new parts go: the last container, or the circuit itself.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public Element CoordinateSpace => Containers.LastOrDefault() ?? this;

        EventHandler actionPerformed;
        bool watchingActions;

        /// <summary>
        /// Raised after each edit of the circuit (each undoable change, undoing and redoing
        /// included), with what kind of change it was.
        /// </summary>
        public event EventHandler ActionPerformed
        {
            add
            {
                if (!watchingActions)
                {
                    watchingActions = true;
                    RegisteredUndo += (s, e) => actionPerformed?.Invoke(this, new CircuitChangedEventArgs(CircuitChangedEventArgs.ActionOf(e.PropertyName)));
                }
                actionPerformed += value;
            }
            remove { actionPerformed -= value; }
        }

        /// <summary>
        /// The power the circuit's sources give, in watts.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double Power => Children.OfType<CircuitElement>().Sum(x => x.PowerOutput);

        /// <summary>
        /// The energy left in the circuit's batteries, in joules; -1 when it has none and is
        /// powered otherwise.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double TotalEnergy
        {
            get
            {
                var batteries = Children.OfType<Batteries.BatteryBase>().ToArray();
                return batteries.Length == 0 ? -1 : batteries.Sum(x => x.ChargedEnergy);
            }
        }

        /// <summary>
        /// The sky turns with the sun, given in degrees.
        /// </summary>
        public void UpdateSky(SCNNode sky, float sunDegrees)
        {
            if (sky != null)
            {
                sky.EulerAngles = new SCNVector3(0, (float)(sunDegrees * Math.PI / 180), 0);
            }
        }

        /// <summary>
        /// Before the scene's physics runs: the circuit's nodes hang in the scene, and what the
        /// parts queued for the editor's heartbeat runs.
        /// </summary>
        public void InitializeSceneForPhysics(SCNNode rootNode)
        {
            if (Node.ParentNode == null)
            {
                rootNode.AddChildNode(Node);
            }
            Editor?.HeartbeatReceiver.Beat();
        }
    }

    /// <summary>
    /// The kinds of change an edit makes.
    /// </summary>
    public enum CircuitChangeAction
    {
        Structure,
        Move,
        InfoChange,
    }

    public class CircuitChangedEventArgs : EventArgs
    {
        public CircuitChangeAction Action { get; }

        public CircuitChangedEventArgs(CircuitChangeAction action)
        {
            Action = action;
        }

        /// <summary>
        /// A change of a part's place is a move, of the parts a circuit holds a change of its
        /// structure, of anything else a change of information.
        /// </summary>
        public static CircuitChangeAction ActionOf(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Element.Transform):
                case nameof(Element.StuckPosition):
                case nameof(Element.StuckAngles):
                    return CircuitChangeAction.Move;
                case nameof(Group.Children):
                    return CircuitChangeAction.Structure;
                default:
                    return CircuitChangeAction.InfoChange;
            }
        }
    }
}
