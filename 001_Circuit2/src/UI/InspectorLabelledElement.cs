using Foundation;
using UIKit;
using CoreGraphics;
using SceneKit;

using Circuit2.Elements;
using System.Runtime.CompilerServices;

namespace Circuit2.UI
{
    public partial class InspectorLabelledElement : InspectorCellElement
    {
        public const string InspectorLabelFontName = "HelveticaNeue-CondensedBlack";

        protected static readonly float LabelHeight;
        protected static readonly float ValueHeight;
        protected static readonly float LabelValueMargin;
        protected static readonly UIFont LabelFont;

        readonly SCNNode textn;
        readonly UITextAlignment alignment;

        public override bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static InspectorLabelledElement ()
        {
            const float p = 1;
            LabelHeight = p;
            ValueHeight = p;
            LabelValueMargin = 0;

            // The label font is sized at 1 point because text geometry is laid out in scene units.
            LabelFont = UIFont.SystemFontOfSize (LabelHeight, weight: UIFontWeight.Bold);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void LayoutCell ()
        {
            // Left alignment anchors at Frame.X, right alignment at Frame.Right minus the width,
            // and anything else at the horizontal centre.
            textn.Position = new SCNVector3 (
                (float)(alignment == UITextAlignment.Left ? Frame.X : alignment == UITextAlignment.Right ? (Frame.Right - Width) : (Frame.X + Width / 2)),
                (float)Frame.Y,
                0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Measure ()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void SetTextMaterial (SCNText ng, SCNMaterial material)
        {
            ng.FirstMaterial = material;
            // A transparency of 1 keeps the text fully opaque. Reading and writing depth lets
            // other geometry hide the text correctly.
            material.Transparency = 1;
            material.ReadsFromDepthBuffer = true;
            material.WritesToDepthBuffer = true;
        }
    }
}
