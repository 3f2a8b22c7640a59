using CoreGraphics;
using Newtonsoft.Json;
using SceneKit;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.Elements
{
    /// <summary>
    /// What the parts' own models work with: the voltages at their ports, and the current, heat
    /// and colour of their branch from the last step.
    /// </summary>
    public abstract partial class CircuitElement
    {
        /// <summary>
        /// The conductance of the element's branches, in siemens, as AddBranch stamps them.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public virtual double Conductance => 0;

        /// <summary>
        /// The current through the element's branch in the last step, in amperes.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double BranchCurrent { get; protected set; }

        /// <summary>
        /// The power the element turned into heat in the last step, in watts.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double JouleHeating { get; protected set; }

        /// <summary>
        /// The colour the current through the element shows in.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public UIColor WaterColor { get; protected set; } = UIColor.Black;

        /// <summary>
        /// Materials shared by the flat parts: one that shows nothing, and the grey of their sides.
        /// </summary>
        public static readonly SCNMaterial SharedInvisibleMaterial = new SCNMaterial { Transparency = 0 };

        public static readonly SCNMaterial SharedSideMaterial = new SCNMaterial { Diffuse = { Contents = UIColor.Gray } };

        /// <summary>
        /// An image of the material's surface, the given scale in pixels a side, mirrored for a
        /// part's underside.
        /// </summary>
        public static UIImage RenderMaterialTextureImage(CircuitTouchLib.Material material, float scale, bool flip = false)
        {
            var side = System.Math.Max(1, (int)System.Math.Ceiling(scale));
            UIGraphics.BeginImageContextWithOptions(new CGSize(side, side), false, 1);
            try
            {
                var c = UIGraphics.GetCurrentContext();
                if (flip)
                {
                    c.TranslateCTM(side, 0);
                    c.ScaleCTM(-1, 1);
                }
                material.DiffuseColor.SetFill();
                c.FillRect(new CGRect(0, 0, side, side));
                return UIGraphics.GetImageFromCurrentImageContext();
            }
            finally
            {
                UIGraphics.EndImageContext();
            }
        }

        /// <summary>
        /// A wire lead from the element's middle, the length along X (negative for the other
        /// side).
        /// </summary>
        protected static Port Lead(string name, double length)
        {
            var p = new Port(name);
            p.Set(Port.Type.Wire, SCNVector3.Zero, new SCNVector3((float)length, 0, 0), 0.25,
                HitBox.Expansion.Both, HitBox.Expansion.Both, HitBox.Expansion.Both, 0.05, CircuitTouchLib.Material.Type.Lead);
            return p;
        }

        /// <summary>
        /// Writes a line about the element to the debug log, under the tag.
        /// </summary>
        protected static void Info(string tag, string format, params object[] args)
        {
            System.Diagnostics.Debug.WriteLine(tag + ": " + string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// The voltage of port i over port j, from the last step.
        /// </summary>
        protected double VoltageDifference(int i, int j)
        {
            return Ports[i].VoltageDiff - Ports[j].VoltageDiff;
        }
    }
}
