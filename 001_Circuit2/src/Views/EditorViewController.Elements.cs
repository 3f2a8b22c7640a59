using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SceneKit;
using Circuit2.Elements;

namespace Circuit2.Views
{
    /// <summary>
    /// What the circuit's parts ask of the editor they are shown in.
    /// </summary>
    public partial class EditorViewController
    {
        /// <summary>
        /// The surface the editor shows: the circuit laid out in the scene view.
        /// </summary>
        public Surface DisplayedSurface => new Surface (Circuit, SceneView);

        public class Surface
        {
            public readonly Elements.Circuit Layout;
            public readonly SceneKit.SCNView View;

            public Surface (Elements.Circuit layout, SceneKit.SCNView view)
            {
                Layout = layout;
                View = view;
            }
        }

        /// <summary>
        /// Elements changed since the last update, whose physics must be worked out again.
        /// </summary>
        public HashSet<Element> InvalidatedElements { get; } = new HashSet<Element> ();

        /// <summary>
        /// Runs what the parts queue at the editor's next frame.
        /// </summary>
        public Heartbeat HeartbeatReceiver { get; } = new Heartbeat ();

        /// <summary>
        /// Raised when the inspector must be built again for changed values.
        /// </summary>
        public event EventHandler InspectorInvalidated;

        /// <summary>
        /// Raised when a part breaks, with where it was.
        /// </summary>
        public event Action<SCNVector3> PartBroke;

        public void ReinitInspector ()
        {
            InspectorInvalidated?.Invoke (this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the action on the main thread, for work the simulation hands back to the editor.
        /// </summary>
        public Task InvokeAsBackChannel (Action action)
        {
            var done = new TaskCompletionSource<bool> ();
            BeginInvokeOnMainThread (() => {
                try {
                    action ();
                    done.SetResult (true);
                }
                catch (Exception ex) {
                    done.SetException (ex);
                }
            });
            return done.Task;
        }

        SCNVector3 lastSfxPosition;

        public void RemoveSfx (SCNVector3 position)
        {
            lastSfxPosition = position;
        }

        public void BulbBrokenAction ()
        {
            PartBroke?.Invoke (lastSfxPosition);
        }

        /// <summary>
        /// Actions queued for the next heartbeat of the editor run once, in order.
        /// </summary>
        public class Heartbeat
        {
            readonly Queue<Action> actions = new Queue<Action> ();

            public void OnNextHeartbeat (Action action)
            {
                lock (actions) {
                    actions.Enqueue (action);
                }
            }

            public void Beat ()
            {
                while (true) {
                    Action a;
                    lock (actions) {
                        if (actions.Count == 0) {
                            return;
                        }
                        a = actions.Dequeue ();
                    }
                    a ();
                }
            }
        }
    }
}
