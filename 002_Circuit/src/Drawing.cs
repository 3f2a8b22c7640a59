using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Drawing
{
    /// <summary>
    /// The canvas behind the circuit: its theme's background and the grid.
    /// </summary>
    public static class BackgroundDrawing
    {
        public static void Background(IGraphics g, bool fillBackground, bool drawGrid, CirSim circuit)
        {
            var box = circuit.CanvasSizeInPixels;
            var theme = circuit.DrawingTheme;
            if (fillBackground)
            {
                g.FillColor = theme.BackgroundColor;
                g.FillRect(0, 0, box.Width, box.Height);
            }
            if (drawGrid && circuit.GridSize > 0)
            {
                g.Color = theme.GridLightLineColor;
                for (int x = 0; x <= box.Width; x += circuit.GridSize)
                    g.DrawLine(x, 0, x, box.Height);
                for (int y = 0; y <= box.Height; y += circuit.GridSize)
                    g.DrawLine(0, y, box.Width, y);
            }
        }
    }

    /// <summary>
    /// Overlays for a circuit in trouble: elements that did not converge and nodes the solver
    /// could not place.
    /// </summary>
    public static class Drawing
    {
        public static void DrawUnconverged(IGraphics g, List<CircuitElm> elms)
        {
            foreach (var ce in elms)
                if (!ce.IsConverged)
                    ce.DrawError(g);
        }

        public static void DrawBadNodes(IGraphics g, CircuitElm[] elms)
        {
            foreach (var ce in elms)
                if (ce.CausingError)
                    ce.DrawError(g);
        }
    }
}
