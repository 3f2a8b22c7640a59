/*
 * Adds a name label to an inspector row. The label is 3D text of the member's pretty name, shrunk
 * to fit the row width and placed at the left, right or centre of the frame on layout, according
 * to alignment. Subclasses put value text in the right half through AddValueNode, and all text
 * shares one material setup that reads and writes depth. Label and value heights are both 1 unit,
 * with no margin between them.
 */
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

        /// <summary>
        /// Plain labelled rows take no touches; the edit rows override this.
        /// </summary>
        public override bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get { return false; } }

        /// <summary>
        /// Whether the label shows.
        /// </summary>
        public bool TextNodeEnabled {
            get => !textn.Hidden;
            set => textn.Hidden = !value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorLabelledElement (InspectorElement inspector, Circuit2.Utilities.EditInfo editInfo, UITextAlignment alignment) : base (inspector, editInfo, alignment)
        {
            this.alignment = alignment;
            // A null pretty name gives an empty label.
            var label = SCNText.Create (new NSString (editInfo.PrettyName ?? ""), 0);
            label.Font = LabelFont;
            SetTextMaterial (label, new SCNMaterial { Diffuse = { Contents = UIColor.Black } });
            textn = SCNNode.FromGeometry (label);
            Node.AddChildNode (textn);
            // Runs after the node is attached and the font set, so the bounding box measures the
            // final label.
            Measure ();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static InspectorLabelledElement ()
        {
            const float p = 1;
            LabelHeight = p;
            ValueHeight = p;
            LabelValueMargin = 0;

            LabelFont = UIFont.SystemFontOfSize (LabelHeight, weight: UIFontWeight.Bold);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void LayoutCell ()
        {
            // Example: for a frame of (0, 0, 4, 1) with Width 4, left and right both place the
            // label at 0 and centre places it at 2.
            textn.Position = new SCNVector3 (
                (float)(alignment == UITextAlignment.Left ? Frame.X : alignment == UITextAlignment.Right ? (Frame.Right - Width) : (Frame.X + Width / 2)),
                (float)Frame.Y,
                0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Measure ()
        {
            // A label longer than the cell is shrunk to fit its width.
            SCNVector3 min = SCNVector3.Zero, max = SCNVector3.Zero;
            textn.GetBoundingBox (ref min, ref max);
            var w = max.X - min.X;
            // Example: a label 8 wide in a row 4 wide gets scale 0.5; a label 3 wide keeps scale
            // 1.
            var s = w > Width ? (float)(Width / w) : 1;
            textn.Scale = new SCNVector3 (s, s, 1);
        }

        /// <summary>
        /// The node of a value's text, in the right half of the row.
        /// </summary>
        protected SCNNode AddValueNode (SCNText text, UIFont font, UIColor color)
        {
            text.Font = font;
            SetTextMaterial (text, new SCNMaterial { Diffuse = { Contents = color } });
            var node = SCNNode.FromGeometry (text);
            node.Position = new SCNVector3 ((float)(Width / 2), 0, 0);
            Node.AddChildNode (node);
            return node;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void SetTextMaterial (SCNText text, SCNMaterial material)
        {
            text.FirstMaterial = material;
            // Transparency 1 keeps the text fully opaque, and reading and writing depth sort it
            // against the panel box.
            material.Transparency = 1;
            material.ReadsFromDepthBuffer = true;
            material.WritesToDepthBuffer = true;
        }
    }
}
