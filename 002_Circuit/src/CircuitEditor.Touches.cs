using System;
using System.Collections.Generic;
using System.Drawing;
using CrossGraphics;

namespace Circuit
{
    /// <summary>
    /// The selection after it changed, for the editor's listeners.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public readonly List<CircuitElm> SelectedElements;

        public SelectionChangedEventArgs(List<CircuitElm> selectedElements)
        {
            SelectedElements = selectedElements;
        }
    }

    public partial class CircuitEditor
    {
        /// <summary>
        /// The editor's two tools; within the editor the name stands for them. Move selects and
        /// drags, as <see cref="MoveMode"/> does; Edit draws wires, as <see cref="WiringMode"/> does.
        /// </summary>
        enum InteractionMode
        {
            Move,
            Edit
        }

        /// <summary>
        /// A finger moving on: the dragged selection follows it grid step by grid step, the rubber
        /// band stretches to it and selects what it holds, or the wire being drawn reaches to it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void TouchesMoved(CanvasTouch[] touches)
        {
            CirSim ct = Circuit;
            var point = ct.snapGrid(new CircuitPoint(touches[0].Position));

            switch (_inter)
            {
                case InteractionMode.Move:
                    if (ct.dragging)
                    {
                        var last = ct.LastCircuitPoint;
                        if (point.X != last.X || point.Y != last.Y)
                        {
                            ct.MoveSelected(point.X - last.X, point.Y - last.Y);
                            ct.LastCircuitPoint = point;
                            _view.NeedAnalyze();
                            IsDirty = true;
                        }
                    }
                    else if (ct.rubberBandSelect)
                    {
                        // The band runs from where it began to the raw touch, in view units for
                        // drawing and in circuit units for selecting.
                        CircuitPoint from = ct.LastCircuitPoint, to = new CircuitPoint(touches[0].Position);
                        int x1 = _view.TransformX(from.X), y1 = _view.TransformY(from.Y), x2 = _view.TransformX(to.X), y2 = _view.TransformY(to.Y);
                        ct.SelArea = System.Drawing.Rectangle.FromLTRB(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2));
                        ct.SelectArea(new List<PointF> { new PointF(from.X, from.Y), new PointF(to.X, from.Y), new PointF(to.X, to.Y), new PointF(from.X, to.Y) });
                        IsDirty = true;
                    }
                    break;

                case InteractionMode.Edit:
                    if (ct.dragging && ct.dragElm != null)
                    {
                        ct.dragElm.MovePointTo(1 - ct.mousePost, point.X, point.Y);
                        IsDirty = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// The wire just drawn is one undo step.
        /// </summary>
        void SaveEdits()
        {
            Circuit.EndEdit();
        }
    }
}
