using Circuit.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using CrossGraphics;
using Rectangle = System.Drawing.Rectangle;

namespace Circuit
{
    /// <summary>
    /// Drawing the circuit: its elements in two layers, the posts where they meet, the selection,
    /// and the errors, in the colours of the theme.
    /// </summary>
    public partial class CirSim
    {
        /// <summary>
        /// The theme drawn with; a light one until one is chosen.
        /// </summary>
        internal Theme DrawingTheme => _theme ?? (_theme = new WhiteTheme());

        /// <summary>
        /// Elements draw in the colours of the circuit drawn last, in its theme, and write their
        /// error boxes on its graphics.
        /// </summary>
        internal void PrepareDrawing(IGraphics g)
        {
            theSim = this;
            _drawingGraphics = g;
            var theme = DrawingTheme;
            whiteColor = theme.ElementColor;
            gray = theme.GridDarkLineColor;
            selectColor = theme.SelectColor;
        }

        /// <summary>
        /// Wires, drawn first so that the other elements lie over them.
        /// </summary>
        public IEnumerable<CircuitElm> PostDrawList => elmList.Where(e => e is WireElm);

        /// <summary>
        /// Every element but the wires.
        /// </summary>
        public IEnumerable<CircuitElm> DrawList => elmList.Where(e => !(e is WireElm));

        /// <summary>
        /// Works out the box that holds every element.
        /// </summary>
        public void CalcBounds()
        {
            var box = Rectangle.Empty;
            foreach (var ce in elmList)
                box = box.IsEmpty ? ce.boundingBox : Rectangle.Union(box, ce.boundingBox);
            CircuitBoundingBox = box;
        }

        /// <summary>
        /// The editor that draws this circuit, and the graphics it draws on this frame.
        /// </summary>
        public CanvasContent Panel { get; set; }
        public IGraphics Graphics { get; set; }

        /// <summary>
        /// The editor's frame: the background and grid, then the circuit.
        /// </summary>
        public void drawCircuit()
        {
            DrawBackground(Graphics, true, _showGrid);
            Draw(Graphics);
        }

        /// <summary>
        /// While wiring, the element being placed, over the circuit.
        /// </summary>
        public void drawInteractionElement(object mode, object entity)
        {
            dragElm?.Draw(Graphics, NumSelectedElements);
        }

        /// <summary>
        /// While moving, the handles on the ends of the selected elements.
        /// </summary>
        public void drawSelectionElements(object entity)
        {
            foreach (var ce in elmList.Where(e => e.Selected))
                ce.DrawHandle(Graphics, -2);
        }

        /// <summary>
        /// Elements run past their ratings are marked.
        /// </summary>
        public void drawRatings()
        {
            foreach (var ce in elmList)
                if (ce.GetImplementing<IHarmfulElement>()?.ImmediateError == true)
                    ce.DrawError(Graphics);
        }

        /// <summary>
        /// The element types the drawing of posts leaves out: their posts are part of their
        /// symbol.
        /// </summary>
        static bool DrawsOwnPosts(CircuitElm ce) => ce is GroundElm || ce is RailElm;

        /// <summary>
        /// A dot where three or more posts meet, and where a post meets none.
        /// </summary>
        void DrawPosts(IGraphics g)
        {
            var counts = new Dictionary<(int, int), int>();
            foreach (var ce in elmList)
                for (int i = 0; i != ce.NPostCount; i++)
                {
                    var p = ce.Post(i);
                    counts.TryGetValue((p.X, p.Y), out var n);
                    counts[(p.X, p.Y)] = n + (DrawsOwnPosts(ce) ? 2 : 1);
                }
            foreach (var c in counts)
            {
                if (c.Value == 2)
                    continue;
                g.FillColor = c.Value == 1 ? redColor : whiteColor;
                g.FillCircle(new CircuitPoint(c.Key.Item1, c.Key.Item2), c.Value == 1 ? CircuitElm.ErrorNodeRadius : CircuitElm.NodeRadius);
            }
        }
    }
}
