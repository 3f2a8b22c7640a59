using CrossGraphics;

namespace Circuit
{
    /// <summary>
    /// The commands offered over the canvas, whose popup stands beside the selection.
    /// </summary>
    public class CommandManager
    {
        public static readonly CommandManager Default = new CommandManager();

        /// <summary>
        /// Whether the popup is kept out of the drawing, as it is for an exported picture.
        /// </summary>
        public bool PopupHidden { get; private set; }

        /// <summary>
        /// Places the popup for a drawing on g; hidden, it takes no place in it.
        /// </summary>
        public void PositionPopup(IGraphics g, bool hidden)
        {
            PopupHidden = hidden;
        }
    }
}
