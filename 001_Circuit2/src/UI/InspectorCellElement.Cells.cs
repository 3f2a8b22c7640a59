using System.Runtime.CompilerServices;

using Circuit2.Utilities;
using SceneKit;
using UIKit;

namespace Circuit2.UI
{
    public abstract partial class InspectorCellElement
    {
        /// <summary>
        /// The cell that takes the keys: the last that asked for them.
        /// </summary>
        public static InspectorCellElement FirstResponder { get; private set; }

        public int Id { get; private set; }

        /// <summary>
        /// Set while the cell is shown: only then does it take updates.
        /// </summary>
        public bool Active => isPresented;

        /// <summary>
        /// A cell that shows is laid out, and its hit targets made, at its next update.
        /// </summary>
        protected virtual void OnPresented ()
        {
            needsLayout = true;
            needsHitTargets = true;
        }

        protected virtual void OnDismissed ()
        {
            if (FirstResponder == this)
                FirstResponder = null;
        }

        /// <summary>
        /// Whether the touch is over the cell.
        /// </summary>
        protected bool HitTouch (TouchEvent touch) => touch.IsTouching;

        protected void DemandFirstResponder ()
        {
            FirstResponder = this;
        }
    }

    public partial class InspectorCommandElement
    {
        bool deletes;

        /// <summary>
        /// A button that closes or deletes: red.
        /// </summary>
        public bool Deletes {
            get => deletes;
            set {
                deletes = value;
                Node.Geometry.FirstMaterial.Diffuse.Contents = value ? UIColor.Red : UIColor.Blue;
            }
        }

        /// <summary>
        /// How thick the button stands out.
        /// </summary>
        public float Depth => 0.2f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorCommandElement (InspectorElement inspector, EditInfo editInfo) : base (inspector, editInfo, UITextAlignment.Center)
        {
            this.editInfo = editInfo;
            Node.Geometry = SCNBox.Create ((nfloat)Height, (nfloat)Height, Depth, Depth / 2);
            Node.Geometry.FirstMaterial = new SCNMaterial { Diffuse = { Contents = UIColor.Blue } };
        }
    }
}
