using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using SceneKit;
using UIKit;

namespace Circuit2.Model
{
    /// <summary>
    /// What the editor shows in the workspace: the circuit in the scene, how it is viewed and edited,
    /// and the camera over it. None of it is stored with the workspace settings.
    /// </summary>
    public partial class Workspace
    {
        Elements.Circuit circuit;
        ViewMode viewMode;
        Theme theme = Theme.Light;
        Elements.EditMode editMode = Elements.EditMode.Default;
        bool allowsEdit = true;
        NSUrl url;
        bool viewZoomed;

        readonly UI.SceneController sceneController;
        readonly UI.ValueHistory.ValueHistoryKeys historyKey;

        /// <summary>
        /// The workspace of an editor, whose scene the scene controller holds.
        /// </summary>
        public Workspace (UI.SceneController sceneController, UI.ValueHistory.ValueHistoryKeys historyKey) : this ()
        {
            this.sceneController = sceneController;
            this.historyKey = historyKey;
        }

        /// <summary>
        /// The hints a selection shows after a while, timed while an editor shows.
        /// </summary>
        public static NSTimer InspectorHintTimer { get; set; }
        public static NSTimer SimHintTimer { get; set; }

        /// <summary>
        /// Setting it moves the circuit's nodes into the editor's scene, in place of the old ones.
        /// </summary>
        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public Elements.Circuit Circuit {
            get { return circuit; }
            set {
                var old = circuit;
                if (!SetProperty (ref circuit, value))
                    return;
                old?.Node.RemoveFromParentNode ();
                if (value != null)
                    sceneController?.EditNode.AddChildNode (value.Node);
            }
        }

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public ViewMode ViewMode {
            get { return viewMode; }
            set { SetProperty (ref viewMode, value); }
        }

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public Theme Theme {
            get { return theme; }
            set { SetProperty (ref theme, value); }
        }

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public Elements.EditMode EditMode {
            get { return editMode; }
            set { SetProperty (ref editMode, value); }
        }

        /// <summary>
        /// Cleared while editing is locked: the circuit can be looked at and simulated only.
        /// </summary>
        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public bool AllowsEdit {
            get { return allowsEdit; }
            set { SetProperty (ref allowsEdit, value); }
        }

        /// <summary>
        /// Where the workspace's circuit is saved; null until it has a place.
        /// </summary>
        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public NSUrl Url {
            get { return url; }
            set { SetProperty (ref url, value); }
        }

        /// <summary>
        /// Set once the user zoomed or moved the camera; cleared when the camera shows the whole circuit.
        /// </summary>
        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public bool ViewZoomed {
            get { return viewZoomed; }
            private set { SetProperty (ref viewZoomed, value); }
        }

        /// <summary>
        /// The camera's f-stop: the one set, when depth of field is on; a pinhole's otherwise.
        /// </summary>
        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public double ViewFStop => DepthOfField ? FStop : 256;

        [JsonIgnore]
        [Utilities.InspectorIgnore]
        public WorkspacePreferences Preferences { get; } = new WorkspacePreferences ();

        public class WorkspacePreferences
        {
            public UIColor CircuitGridColor { get; set; } = UIColor.FromRGB (180, 180, 190);
        }

        /// <summary>
        /// Readies the workspace for an editor's scene: it shows the document that is open, or a new
        /// circuit, with the camera over all of it.
        /// </summary>
        public void PrepareForSceneView ()
        {
            Circuit = Circuit ?? Document.CircuitDocument?.Circuit ?? new Elements.Circuit ();
            ZoomToFit (animated: false);
        }

        SCNNode CameraNode => sceneController?.CameraNode;

        /// <summary>
        /// The camera looks down at the circuit's middle from in front, far enough back for the
        /// whole circuit, and at least a 200 mm bench, to be in view.
        /// </summary>
        public void ZoomToFit (bool animated)
        {
            var cam = CameraNode;
            if (cam == null || circuit == null)
                return;
            var bounds = circuit.Bounds;
            var size = Math.Max (bounds.Size.Length, (float)(200 * Global.mm));
            var center = bounds.Center;
            var dir = SCNVector3.Normalize (new SCNVector3 (0, 1, 1));
            LookAt (cam, center + dir * size * 1.5f, center);
            ViewZoomed = false;
        }

        static void LookAt (SCNNode node, SCNVector3 position, SCNVector3 target)
        {
            // The camera looks along its -Z, with +Y up.
            var back = SCNVector3.Normalize (position - target);
            var right = SCNVector3.Normalize (SCNVector3.Cross (SCNVector3.UnitY, back));
            var up = SCNVector3.Cross (back, right);
            node.Transform = new SCNMatrix4 (
                right.X, right.Y, right.Z, 0,
                up.X, up.Y, up.Z, 0,
                back.X, back.Y, back.Z, 0,
                position.X, position.Y, position.Z, 1);
        }

        /// <summary>
        /// The editor that shows the workspace's circuit, and its scene view.
        /// </summary>
        Views.EditorViewController Editor => circuit?.Editor;

        /// <summary>
        /// Where a view point falls on the ground plane.
        /// </summary>
        SCNVector3? GroundPoint (CGPoint viewLoc) => UI.SceneController.PointOnLevel (Editor?.SceneView, viewLoc, 0);

        /// <summary>
        /// Pans the camera from where it was (oldT) by the finger's move across the ground under it.
        /// </summary>
        public void ZoomCamera (CGPoint diff, SCNMatrix4 oldT, CGPoint viewLoc, bool animated)
        {
            var a = GroundPoint (viewLoc);
            var b = GroundPoint (new CGPoint (viewLoc.X + diff.X, viewLoc.Y + diff.Y));
            if (a == null || b == null) {
                ZoomCamera (diff, oldT, SCNVector3.Zero, animated);
                return;
            }
            Pan (oldT, a.Value - b.Value);
        }

        public void ZoomCamera (CGPoint diff, SCNMatrix4 oldT, SCNVector3 worldPos, bool animated)
        {
            var cam = CameraNode;
            if (cam == null)
                return;
            // Without a ground point, a point of the move is a hundredth of the distance to the point.
            var scale = (float)Math.Max ((oldT.Row3.Xyz - worldPos).Length, 1) / 100;
            var right = SCNVector3.Normalize (oldT.Row0.Xyz);
            var up = SCNVector3.Normalize (oldT.Row1.Xyz);
            Pan (oldT, (right * -(float)diff.X + up * (float)diff.Y) * scale);
        }

        void Pan (SCNMatrix4 oldT, SCNVector3 by)
        {
            var cam = CameraNode;
            if (cam == null)
                return;
            cam.Transform = oldT * SCNMatrix4.CreateTranslation (by);
            ViewZoomed = true;
        }

        public void ZoomCamera (double magnification, CGPoint viewLoc, bool animated)
        {
            var cam = CameraNode;
            if (cam != null)
                ZoomCamera (magnification, cam.Transform, viewLoc, animated);
        }

        public void ZoomCamera (double magnification, SCNVector3 worldPos, bool animated)
        {
            var cam = CameraNode;
            if (cam != null)
                ZoomCamera (magnification, cam.Transform, worldPos, animated);
        }

        public void ZoomCamera (double magnification, SCNMatrix4 oldT, CGPoint viewLoc, bool animated)
        {
            var p = GroundPoint (viewLoc);
            ZoomCamera (magnification, oldT, p ?? oldT.Row3.Xyz - oldT.Row2.Xyz * 10, animated);
        }

        /// <summary>
        /// Brings the camera nearer to the point by the magnification (from where it was, oldT),
        /// keeping the way it looks.
        /// </summary>
        public void ZoomCamera (double magnification, SCNMatrix4 oldT, SCNVector3 worldPos, bool animated)
        {
            var cam = CameraNode;
            if (cam == null || magnification <= 0)
                return;
            var pos = oldT.Row3.Xyz;
            var newPos = worldPos + (pos - worldPos) * (float)(1 / magnification);
            cam.Transform = oldT * SCNMatrix4.CreateTranslation (newPos - pos);
            ViewZoomed = true;
        }

        /// <summary>
        /// Editing ends: nothing stays selected or half edited.
        /// </summary>
        public void DoneEditing ()
        {
            Editor?.DismissEditorController (false);
            circuit?.DeselectAllExcept (null);
        }

        /// <summary>
        /// Adds a part of the library to the circuit: on the ground, in front of the camera, where
        /// the view's middle looks, or at the ground's origin.
        /// </summary>
        public void AddLibraryItem (LibraryItem item, Elements.Element templateElement, SCNNode groundNode)
        {
            if (circuit == null || !allowsEdit)
                return;
            var element = templateElement ?? item.Create ();
            if (element == null)
                return;
            var view = Editor?.SceneView;
            var pos = (view != null ? GroundPoint (new CGPoint (view.Bounds.Width / 2, view.Bounds.Height / 2)) : null)
                ?? groundNode?.WorldPosition ?? SCNVector3.Zero;
            element.Transform = SCNMatrix4.CreateTranslation (pos);
            circuit.DeselectAllExcept (null);
            circuit.Add (element);
            element.SetViewMode (ViewMode.Selected);
            Editor?.OnSelectionChanged ();
        }

        /// <summary>
        /// Shows the edit's editor in a popover at the point of the editor's view.
        /// </summary>
        public void PresentInspectorEditor (Utilities.EditInfo editInfo, CGPoint viewLocation)
        {
            var editor = Editor;
            if (editor == null || editInfo == null || !allowsEdit)
                return;
            var inspectorEditor = editInfo.CreateEditor (editInfo.Context, UI.InspectorEditor.DefaultWidth);
            var vc = new UIViewController {
                ModalPresentationStyle = UIModalPresentationStyle.Popover,
                PreferredContentSize = new CGSize (UI.InspectorEditor.DefaultWidth, 44 * 4),
            };
            vc.View.AddSubview (inspectorEditor);
            var pc = vc.PopoverPresentationController;
            pc.SourceView = editor.View;
            pc.SourceRect = new CGRect (viewLocation, new CGSize (1, 1));
            editor.PresentViewController (vc, true, null);
        }

        /// <summary>
        /// Closes the editor shown for the edit (any shown editor, for none).
        /// </summary>
        public void DismissEditor (Utilities.EditInfo info, bool animated)
        {
            var editor = Editor;
            var shown = editor?.PresentedViewController?.View.Subviews.OfType<UI.InspectorEditor> ().FirstOrDefault ();
            if (shown != null && (info == null || shown.EditInfo == info)) {
                shown.Unbind ();
                editor.DismissViewController (animated, null);
            }
        }

        /// <summary>
        /// The context menu offers the commands of the selected part (of the workspace, when none
        /// is selected), in the inspector's order; the action runs the one at the index.
        /// </summary>
        public void PerformContextMenuAction (int index)
        {
            var target = (object)circuit?.SelectedElements.FirstOrDefault () ?? this;
            var commands = Utilities.EditInfo.Find (target).Where (x => x.IsCommand).ToArray ();
            commands[index].Commit ();
        }
    }
}
