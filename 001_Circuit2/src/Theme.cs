using SceneKit;
using CoreGraphics;

namespace Circuit2
{
    /// <summary>
    /// Visual settings for the schematic; subclasses fill in the materials.
    /// </summary>
    public abstract class Theme
    {
        public CircuitTouchLib.Material SchematicBackground;

        protected Theme()
        {
        }
    }

    public class DarkTheme : Theme
    {
        public DarkTheme()
        {
        }
    }
}
