using System;
using System.Drawing;

namespace Circuit
{
    /// <summary>
    /// The host's view that shows a circuit and hands the editor and the modes their touches.
    /// </summary>
    public interface ICircuitView
    {
        CirSim GetCircuit();

        /// <summary>
        /// The circuit changed so that it must be analysed again before it runs on.
        /// </summary>
        void NeedAnalyze();

        /// <summary>
        /// A circuit coordinate where the view shows it.
        /// </summary>
        int TransformX(int x);
        int TransformY(int y);

        RectangleF Bounds { get; }

        /// <summary>
        /// A touch location as the view's own size has it.
        /// </summary>
        PointF AdjustLocationForSize(PointF location);
    }

    /// <summary>
    /// A view that two fingers pan.
    /// </summary>
    public interface IScrollableCircuitView
    {
        void Scroll(float dx, float dy);
        void EndScrolling();
    }

    /// <summary>
    /// A view that a pinch zooms about a point.
    /// </summary>
    public interface IZoomableCircuitView
    {
        void ZoomBy(float scale, PointF center);
        void EndZooming();
    }

    /// <summary>
    /// The app that runs the editor: its UI thread, and whether it is showing.
    /// </summary>
    public interface IApp
    {
        void DispatchOnUIThread(Action action);
        bool Visible { get; }
    }
}
