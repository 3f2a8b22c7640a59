using SceneKit;
using CoreGraphics;
using UIKit;

namespace Circuit2
{
    /// <summary>
    /// Visual settings for the schematic; subclasses fill in the materials.
    /// </summary>
    public abstract class Theme
    {
        public CircuitTouchLib.Material SchematicBackground;

        /// <summary>
        /// The themes a workspace is shown in.
        /// </summary>
        public static readonly Theme Light = new LightTheme();
        public static readonly Theme Dark = new DarkTheme();

        protected Theme()
        {
        }

        /// <summary>
        /// The colour the ground fades into in the distance.
        /// </summary>
        public static UIColor GroundColor => UIColor.FromRGB(194, 178, 128);

        /// <summary>
        /// Colours the app's screens share, whatever the theme.
        /// </summary>
        public static class Colors
        {
            public static UIColor DocumentBackground => UIColor.FromRGB(242, 242, 247);
            public static UIColor Workspace => UIColor.FromRGB(232, 232, 237);
        }
    }

    public class LightTheme : Theme
    {
        public LightTheme()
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
