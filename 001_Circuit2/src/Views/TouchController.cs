using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using SceneKit;
using UIKit;
using Circuit2.Elements;

namespace Circuit2.Views
{
    /// <summary>
    /// Follows one finger on the editor's scene. A finger put down on a part's port (a free hard
    /// port, a lug or a lead) draws a wire to the port it is lifted over. One put down on a part
    /// selects the part, and drags it along the level it stands on as the finger moves; the move is
    /// one undoable edit. A tap on a part that was selected already opens its inspector; a tap on
    /// nothing clears the selection. While editing is locked, no part is dragged or wired. A finger
    /// put down on nothing pans the camera; two of them pinch it nearer or farther.
    /// </summary>
    public class TouchController
    {
        /// <summary>
        /// What the finger landed on.
        /// </summary>
        public class CircuitTouch
        {
            public Element Element;
            public Port Port;
            public SCNVector3 WorldPosition;
        }

        /// <summary>
        /// Points the finger may move before a tap becomes a drag.
        /// </summary>
        const double DragDistance = 8;

        readonly UI.SceneController sceneController;

        public UITouch Touch { get; }

        public CircuitTouch CurrentCircuitTouch { get; private set; }

        public bool IsDragging { get; private set; }

        public Element DraggedElement => IsDragging ? CurrentCircuitTouch?.Element : null;

        CGPoint startLocation;
        bool wasSelected;
        bool isWiring;
        bool isPanning;
        SCNMatrix4 startTransform;
        SCNVector3 grabOffset;

        public TouchController (UITouch touch, UI.SceneController sceneController)
        {
            Touch = touch;
            this.sceneController = sceneController;
        }

        Elements.Circuit Circuit => sceneController.EditorViewController?.Circuit;

        CGPoint Location => Touch.LocationInView (sceneController.SceneView);

        /// <summary>
        /// False when the finger needs no following: the editor shows no circuit.
        /// </summary>
        public bool TouchesBegan (NSSet touches, UIEvent evt)
        {
            if (!touches.Contains (Touch))
                return true;
            var circuit = Circuit;
            var editor = sceneController.EditorViewController;
            startLocation = Location;
            var hit = sceneController.HitTest (startLocation);
            if (hit == null || circuit == null) {
                circuit?.DeselectAllExcept (null);
                editor?.OnSelectionChanged ();
                return isPanning = circuit != null;
            }
            var (element, port, world) = hit.Value;
            CurrentCircuitTouch = new CircuitTouch { Element = element, Port = port, WorldPosition = world };
            // A free hard port starts a wire, and so does a lug or a lead, which take any number.
            if (port != null && editor.AllowsEdit && (port.CanStartWiring || port.IsLug || port.IsWire)) {
                isWiring = true;
                return true;
            }
            wasSelected = element.IsSelected;
            if (!wasSelected) {
                circuit.DeselectAllExcept (element);
                element.SetViewMode (ViewMode.Selected);
                editor?.OnSelectionChanged ();
            }
            startTransform = element.Transform;
            grabOffset = world - element.Node.Position;
            return true;
        }

        public bool TouchesMoved (NSSet touches, UIEvent evt)
        {
            if (!touches.Contains (Touch))
                return true;
            var loc = Location;
            if (isPanning) {
                MoveCamera (touches, evt, loc);
                return true;
            }
            var element = CurrentCircuitTouch?.Element;
            if (element == null || isWiring)
                return true;
            if (!IsDragging) {
                if (Distance (loc, startLocation) < DragDistance || !element.IsDraggable || !sceneController.EditorViewController.AllowsEdit)
                    return true;
                IsDragging = true;
            }
            var p = sceneController.PointOnLevel (loc, CurrentCircuitTouch.WorldPosition.Y);
            if (p != null) {
                // The node moves while the finger does; the element takes the move when it is lifted.
                element.Node.Position = p.Value - grabOffset;
                sceneController.UpdateSelectionHandNode ();
            }
            return true;
        }

        static double Distance (CGPoint a, CGPoint b) => Math.Sqrt ((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>
        /// One finger pans the camera by its move since the last one; of two fingers, the first that
        /// moved zooms it about their middle by how much farther apart they came.
        /// </summary>
        void MoveCamera (NSSet touches, UIEvent evt, CGPoint loc)
        {
            var editor = sceneController.EditorViewController;
            var view = sceneController.SceneView;
            var last = Touch.PreviousLocationInView (view);
            var fingers = evt.AllTouches.ToArray<UITouch> ();
            if (fingers.Length == 1) {
                editor.ZoomCamera (new CGPoint (loc.X - last.X, loc.Y - last.Y), sceneController.CameraNode.Transform, last, false);
            }
            else if (fingers.Length == 2 && touches.AnyObject == Touch) {
                var other = fingers[fingers[0] == Touch ? 1 : 0];
                var at = other.LocationInView (view);
                var was = touches.Contains (other) ? other.PreviousLocationInView (view) : at;
                editor.ZoomCamera (Distance (loc, at) / Distance (last, was), new CGPoint ((loc.X + at.X) / 2, (loc.Y + at.Y) / 2), false);
            }
        }

        /// <summary>
        /// Ends the wire, the drag or the tap; touches is null when the finger went away unseen.
        /// </summary>
        public bool TouchesEnded (NSSet touches)
        {
            if (touches != null && !touches.Contains (Touch))
                return true;
            var circuit = Circuit;
            var editor = sceneController.EditorViewController;
            var element = CurrentCircuitTouch?.Element;
            if (element == null || circuit == null)
                return false;
            if (isWiring) {
                var end = sceneController.HitTest (Location);
                var endPort = end?.port;
                var startPort = CurrentCircuitTouch.Port;
                if (endPort != null && endPort != startPort && endPort.CanAddConnection &&
                    (endPort.Element != startPort.Element || startPort.Element.AllowSelfConnections)) {
                    using (sceneController.EditingLock ()) {
                        circuit.Add (new Wire (startPort, endPort));
                    }
                }
            }
            else if (IsDragging) {
                var moved = element.Node.Transform;
                element.Node.Transform = startTransform;
                using (sceneController.EditingLock ()) {
                    element.Transform = moved;
                }
                IsDragging = false;
            }
            else if (wasSelected && editor != null) {
                editor.ShowInspectorPopup (element, startLocation, CurrentCircuitTouch.WorldPosition, element.Node.ConvertPositionFromNode (CurrentCircuitTouch.WorldPosition, null));
            }
            CurrentCircuitTouch = null;
            return false;
        }

        /// <summary>
        /// A dragged part goes back where it was.
        /// </summary>
        public bool TouchesCancelled (NSSet touches)
        {
            if (touches != null && !touches.Contains (Touch))
                return true;
            if (IsDragging)
                CurrentCircuitTouch.Element.Node.Transform = startTransform;
            IsDragging = false;
            CurrentCircuitTouch = null;
            return false;
        }
    }
}
