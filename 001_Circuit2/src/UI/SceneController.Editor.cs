using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoreGraphics;
using Circuit2.Elements;
using SceneKit;

namespace Circuit2.UI
{
    /// <summary>
    /// The editor's flavour: the scene's nodes come from the editor, which shows them in its
    /// scene view. It keeps the selection hand over the selection, the camera, and the lock that
    /// edits take so they do not meet the scene's updates halfway.
    /// </summary>
    public partial class SceneController
    {
        readonly SCNNode editNode;

        public SceneController (SCNNode rootNode, SCNNode groundNode, SCNNode editNode)
        {
            this.rootNode = rootNode;
            this.groundNode = groundNode;
            this.editNode = editNode;
            camNode = rootNode.FindChildNode ("Camera", false);
            camera = camNode?.Camera;
        }

        /// <summary>
        /// Set when the editor shows its scene over the camera's picture.
        /// </summary>
        public static bool EditorIsAR { get; set; }

        /// <summary>
        /// The touch that edits a trace, while one does.
        /// </summary>
        public static Views.TouchController EditTraceTouchController { get; set; }

        /// <summary>
        /// Cached geometry and materials are let go; they are built again when next needed.
        /// </summary>
        public static void ReleaseCachedNodes ()
        {
            Utilities.Caches.Clear ();
        }

        public SCNNode EditNode => editNode;

        public SCNNode CameraNode => camNode;

        public SCNView SceneView { get; set; }

        public SelectionHandView SelectionHandView { get; set; }

        public SCNNode HeadlampNode { get; set; }

        Views.EditorViewController editorViewController;

        /// <summary>
        /// The editor that shows the scene; the circuit it shows knows it as its editor.
        /// </summary>
        public Views.EditorViewController EditorViewController {
            get => editorViewController;
            set {
                editorViewController = value;
                if (value?.Circuit != null)
                    value.Circuit.Editor = value;
            }
        }

        public bool Debug { get; set; }

        Elements.Circuit Circuit => EditorViewController?.Circuit;

        /// <summary>
        /// The hint that the selection's inspector opens with a tap on it.
        /// </summary>
        public bool IsInspectorHintVisible {
            get => SelectionHandView?.IsInspectorHintVisible ?? false;
            set {
                if (SelectionHandView != null)
                    SelectionHandView.IsInspectorHintVisible = value;
            }
        }

        readonly object editingLock = new object ();
        int editing;
        TaskCompletionSource<bool> notBusy;

        /// <summary>
        /// Held while an edit changes the circuit; the scene's updates wait for it.
        /// </summary>
        public IDisposable EditingLock ()
        {
            Monitor.Enter (editingLock);
            editing++;
            return new Unlocker (this);
        }

        class Unlocker : IDisposable
        {
            SceneController controller;

            public Unlocker (SceneController controller) { this.controller = controller; }

            public void Dispose ()
            {
                var c = controller;
                controller = null;
                if (c == null)
                    return;
                TaskCompletionSource<bool> done = null;
                if (--c.editing == 0) {
                    done = c.notBusy;
                    c.notBusy = null;
                }
                Monitor.Exit (c.editingLock);
                done?.TrySetResult (true);
                c.UpdateSelectionHandNode ();
            }
        }

        /// <summary>
        /// Done at once when no edit holds the lock, else when the last lets it go.
        /// </summary>
        public Task WaitUntilNotBusy ()
        {
            lock (editingLock) {
                if (editing == 0)
                    return Task.CompletedTask;
                notBusy ??= new TaskCompletionSource<bool> ();
                return notBusy.Task;
            }
        }

        /// <summary>
        /// Brings the scene up to date with the circuit: its nodes in the edit node, the selection
        /// hand over the selection.
        /// </summary>
        public void Update ()
        {
            var c = Circuit;
            if (c != null && c.Node.ParentNode == null)
                editNode?.AddChildNode (c.Node);
            UpdateSelectionHandNode ();
        }

        /// <summary>
        /// The box around the selected parts; null while none is selected.
        /// </summary>
        Geometry.Box3? SelectionBounds ()
        {
            var selected = Circuit?.SelectedElements;
            if (selected == null || selected.Length == 0)
                return null;
            return new Geometry.Box3 (selected.Select (x => x.Bounds));
        }

        /// <summary>
        /// The hand shows over the selection's middle, where the view sees it; it hides while
        /// nothing is selected.
        /// </summary>
        public void UpdateSelectionHandNode ()
        {
            var hand = SelectionHandView;
            if (hand == null)
                return;
            var box = SceneView == null ? null : SelectionBounds ();
            if (box == null) {
                hand.Hidden = true;
                return;
            }
            hand.Center = SceneView.ProjectPoint (box.Value.Center).ToCGPoint ();
            hand.Hidden = false;
        }

        /// <summary>
        /// Millimetres from the camera to the selection's middle, or to the circuit's when nothing is selected.
        /// </summary>
        public double CameraDistanceFromSelection ()
        {
            if (camNode == null)
                return 0;
            var center = (SelectionBounds () ?? Circuit?.Bounds)?.Center ?? SCNVector3.Zero;
            return (camNode.WorldPosition - center).Length;
        }

        /// <summary>
        /// The camera goes back to show the whole circuit, the way it first did.
        /// </summary>
        public void ResetCamera (bool animated)
        {
            if (camNode == null)
                return;
            var duration = SCNTransaction.AnimationDuration;
            SCNTransaction.AnimationDuration = animated ? Settings.SceneCameraUpdateInterval : 0;
            EditorViewController?.ViewAll (null);
            SCNTransaction.AnimationDuration = duration;
            UpdateSelectionHandNode ();
        }

        /// <summary>
        /// What lies under the view point: the nearest port whose node it hits, else the nearest
        /// part whose box it crosses, with where it was hit.
        /// </summary>
        public (Element element, Port port, SCNVector3 worldPosition)? HitTest (CGPoint viewLocation)
        {
            var view = SceneView;
            var circuit = Circuit;
            if (view == null || circuit == null)
                return null;
            foreach (var hit in view.HitTest (viewLocation, new SCNHitTestOptions { RootNode = circuit.Node })) {
                for (var n = hit.Node; n != null; n = n.ParentNode) {
                    if (n is Element.ElementNode en && en.Element is Element e && e != circuit) {
                        if (e is Port port)
                            return (port.Element, port, hit.WorldCoordinates);
                        break;
                    }
                }
            }
            var near = view.UnprojectPoint (new SCNVector3 ((float)viewLocation.X, (float)viewLocation.Y, 0));
            var far = view.UnprojectPoint (new SCNVector3 ((float)viewLocation.X, (float)viewLocation.Y, 1));
            var dir = SCNVector3.Normalize (far - near);
            (Element, Port, SCNVector3)? best = null;
            var bestT = float.MaxValue;
            foreach (var e in circuit.Children.Where (x => !(x is Connection))) {
                var b = e.Bounds;
                // A part too thin to touch is grown to a quarter inch.
                var pad = new SCNVector3 (3.175f, 3.175f, 3.175f) * (float) Global.mm;
                if (RayHitsBox (near, dir, b.Min - pad, b.Max + pad, out var t) && t < bestT) {
                    bestT = t;
                    best = (e, null, near + dir * t);
                }
            }
            return best;
        }

        static bool RayHitsBox (SCNVector3 o, SCNVector3 d, SCNVector3 min, SCNVector3 max, out float t)
        {
            float tmin = 0, tmax = float.MaxValue;
            float[] os = { o.X, o.Y, o.Z }, ds = { d.X, d.Y, d.Z }, mins = { min.X, min.Y, min.Z }, maxs = { max.X, max.Y, max.Z };
            t = 0;
            for (var i = 0; i < 3; i++) {
                if (Math.Abs (ds[i]) < 1e-9f) {
                    if (os[i] < mins[i] || os[i] > maxs[i])
                        return false;
                    continue;
                }
                var t1 = (mins[i] - os[i]) / ds[i];
                var t2 = (maxs[i] - os[i]) / ds[i];
                tmin = Math.Max (tmin, Math.Min (t1, t2));
                tmax = Math.Min (tmax, Math.Max (t1, t2));
            }
            t = tmin;
            return tmax >= tmin;
        }

        /// <summary>
        /// Where the view point falls on the level plane at the height, in the world.
        /// </summary>
        public SCNVector3? PointOnLevel (CGPoint viewLocation, float height) => PointOnLevel (SceneView, viewLocation, height);

        public static SCNVector3? PointOnLevel (SCNView view, CGPoint viewLocation, float height)
        {
            if (view == null)
                return null;
            var near = view.UnprojectPoint (new SCNVector3 ((float)viewLocation.X, (float)viewLocation.Y, 0));
            var far = view.UnprojectPoint (new SCNVector3 ((float)viewLocation.X, (float)viewLocation.Y, 1));
            var d = far - near;
            if (Math.Abs (d.Y) < 1e-9f)
                return null;
            var t = (height - near.Y) / d.Y;
            return t < 0 ? (SCNVector3?)null : near + d * t;
        }
    }
}
