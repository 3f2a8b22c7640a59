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
        /// The theme the app shows now.
        /// </summary>
        public static Theme Current { get; set; } = Light;

        /// <summary>
        /// The height of a row of a list in the 3D inspector, in its text's heights.
        /// </summary>
        public double DefaultListItemHeight => 1.5;

        /// <summary>
        /// Seconds a thing takes to come or go.
        /// </summary>
        public double DefaultAnimationDuration => 0.25;

        public UIColor PopupBackgroundColor => UIColor.FromWhiteAlpha(1, 0.85f);

        public SCNMaterial CreateOpaqueMaterial(UIColor color) => new SCNMaterial { Diffuse = { Contents = color } };

        /// <summary>
        /// A panel's surface that shows over whatever stands in front of it: the background in a
        /// border of the thickness (in pixels of its 64-pixel texture).
        /// </summary>
        public SCNMaterial Create3DUIAlwaysSeeThroughMaterial(UIColor borderColor, UIColor backgroundColor, float borderThickness)
        {
            const float side = 64;
            UIGraphics.BeginImageContextWithOptions(new CGSize(side, side), false, 1);
            try
            {
                var c = UIGraphics.GetCurrentContext();
                borderColor.SetFill();
                c.FillRect(new CGRect(0, 0, side, side));
                backgroundColor.SetFill();
                c.FillRect(new CGRect(borderThickness, borderThickness, side - 2 * borderThickness, side - 2 * borderThickness));
                return new SCNMaterial
                {
                    Diffuse = { Contents = UIGraphics.GetImageFromCurrentImageContext() },
                    ReadsFromDepthBuffer = false,
                    WritesToDepthBuffer = false,
                };
            }
            finally
            {
                UIGraphics.EndImageContext();
            }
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
