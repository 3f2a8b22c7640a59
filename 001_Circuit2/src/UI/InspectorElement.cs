/*
 * Builds a floating 3D inspector panel for any object. It reflects the object's properties and
 * makes one editable row per string, number, bool or color property. The rows are stacked in a
 * chamfered box together with a name row and a close row. Panels for CircuitObject3D targets are
 * scaled down, made thicker and placed at the given world position, while others keep scale 1 with
 * a see-through border and a margin. Present and Dismiss toggle the target's IsInspected flag, and
 * Update forwards to each active cell.
 */
using Circuit2.Utilities;

using System.Collections.Generic;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Foundation;
using UIKit;
using SceneKit;

using System.Linq;
using System.Reflection;
using Circuit2.Elements;
using CoreGraphics;

using CircuitObject3D = Graph3D.Object3D;

namespace Circuit2.UI
{
    public partial class InspectorElement
    {
        readonly object target;
        public SCNNode Node { [MethodImpl(MethodImplOptions.NoInlining)] get; }
        readonly List<InspectorCellElement> cells;
        public double PresentationScale { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        const double PresentDuration = 0.5;
        const double DismissDuration = 0.25;

        readonly double margin;
        readonly SCNNode ui;
        readonly double presentationScale;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorElement (object target, EditContext econtext, SCNVector3 worldPosition)
        {
            this.target = target;
            var targetIsNode = target is CircuitObject3D;

            // Example: a CircuitObject3D target gets 4 × 0.02 = 0.08; any other target gets 1.
            presentationScale = targetIsNode ? (1 / 0.25) * 0.02 : 1;

            margin = targetIsNode ? 0 : 0.3;

            // Only properties passing IsEditable and IsInspectable are kept. Those without an
            // InspectorAttribute sort as Order 0, ahead of ordered ones, and ties keep reflection
            // order because orderby is stable.
            var members = (from m in target.GetType ().GetRuntimeProperties ()
                           where IsEditable (m) && IsInspectable (m)
                           let inf = (InspectorAttribute)Attribute.GetCustomAttribute (m, typeof (InspectorAttribute))
                           orderby (inf == null ? 0 : inf.Order)
                           select m)
                .ToList ();

            const float borderThickness = 1;

            var depth = targetIsNode ? 0.25f : 0.05f;

            ui = new SCNNode ();

            cells = new List<InspectorCellElement> ();
            // Counts every listed member, including those of skipped types, so depths can have
            // gaps.
            var memberDepth = 0;

            foreach (var m in members) {
                // Strings and ints also use the number row, which shows the value's text the same
                // way.
                if (m.PropertyType == typeof (string) ||
                    m.PropertyType == typeof (double) ||
                    m.PropertyType == typeof (int)) {
                    var ee = new InspectorEditNumberElement (this, new EditInfo (econtext, m, target));
                    ee.MemberDepth = memberDepth;
                    // A first downward shift of 0.08 scaled; the layout loop later multiplies its
                    // own translation onto this transform.
                    ee.Node.Transform = SCNMatrix4.Translate (0, (float)(-presentationScale * 0.08f), 0);
                    cells.Add (ee);
                } else if (m.PropertyType == typeof (bool)) {
                    var ee = new InspectorEditBoolElement (this, new EditInfo (econtext, m, target));
                    ee.MemberDepth = memberDepth;
                    ee.Node.Transform = SCNMatrix4.Translate (0, (float)(-presentationScale * 0.08f), 0);
                    cells.Add (ee);
                } else if (m.PropertyType == typeof (UIColor)) {
                    var ee = new InspectorEditColorElement (this, new EditInfo (econtext, m, target));
                    ee.MemberDepth = memberDepth;
                    ee.Node.Transform = SCNMatrix4.Translate (0, (float)(-presentationScale * 0.08f), 0);
                    cells.Add (ee);
                }
                memberDepth++;
            }

            //
            // Sort by member depth and bool values
            //
            var sortOrder = 0;
            // Types not derived from CircuitObject3D come first, since false sorts before true.
            // Within each type, read-only rows come before writable ones, then rows follow
            // MemberDepth. Example: a read-only property of a plain class is numbered before a
            // writable one of a CircuitObject3D subclass.
            foreach (var g in (from c in cells group c by c.EditInfo.Member.DeclaringType into typeGroup orderby typeGroup.Key.GetTypeInfo ().IsSubclassOf (typeof (CircuitObject3D)) select typeGroup).ToList ()) {
                foreach (var writeGroup in (from c in g group c by c.EditInfo.Member is PropertyInfo && ((PropertyInfo)c.EditInfo.Member).CanWrite into writeGroup orderby writeGroup.Key select writeGroup).ToList ()) {
                    foreach (var cell in (from c in writeGroup orderby c.MemberDepth select c).ToList ()) {
                        cell.SortOrder = sortOrder;
                        sortOrder++;
                    }
                }
            }

            //
            // Create the box
            //
            var box = new SCNBox {
                Width = (nfloat)(presentationScale * (DefaultWidth + 2 * margin)),
                Height = (nfloat)(presentationScale * (Theme.Current.DefaultListItemHeight * (cells.Count + 1) + 2 * margin)),
                Length = (nfloat)(presentationScale * depth),
                ChamferRadius = (nfloat)(presentationScale * 0.035)
            };
            // Node panels get a near-black opaque box; others get the theme's see-through material
            // with a gray border.
            if (targetIsNode) {
                box.FirstMaterial = Theme.Current.CreateOpaqueMaterial (UIColor.FromRGB (0.005f, 0.005f, 0.005f));
                box.FirstMaterial.Diffuse.ContentColor = UIColor.FromRGB (0.005f, 0.005f, 0.005f);
            } else {
                box.FirstMaterial = Theme.Current.Create3DUIAlwaysSeeThroughMaterial (UIColor.Gray, Theme.Current.PopupBackgroundColor, borderThickness);
            }
            box.LengthSegmentCount = 5;
            box.WidthSegmentCount = 5;
            box.HeightSegmentCount = 5;
            box.ChamferSegmentCount = 10;

            ui.Geometry = box;
            // Moved forward by half its depth so the box's back face sits at z = 0.
            ui.Transform = SCNMatrix4.Translate (0, 0, depth / 2);

            //
            // Name member label
            //
            var name = new InspectorValueElement (this, new EditInfo (econtext, target.GetType ().Name, ""));
            name.Node.Scale = new SCNVector3 (2f, 1f, 1);
            name.Present (0);
            name.Node.Transform = SCNMatrix4.Translate ((float)-margin, 0, depth * 0.5f + 0.01f);
            name.Node.CastsShadow = false;
            name.Node.Opacity = 0.9f;
            // A target whose BindingIsFrom is set gets its name label hidden.
            if (target is CircuitObject3D && (target as CircuitObject3D).BindingIsFrom) {
                name.TextNodeEnabled = false;
            }
            cells.Add (name);

            //
            // Dismiss
            //
            var dismiss = new InspectorCommandElement (this,
                                                       new EditInfo (econtext, "", "", () => { InspectedObjects.Clear (); })) {
                Deletes = true
            };
            dismiss.Present (0);
            dismiss.Node.Transform = SCNMatrix4.Translate ((float)-margin, 0, 0.026f + dismiss.Depth);
            cells.Add (dismiss);

            //
            // Layout
            //
            var celli = 0;
            foreach (var ee in cells) {
                // Rows whose member name contains Update3 keep their opacity; all others,
                // including the name and close rows with no member, drop to 0.9.
                if (ee.EditInfo.Member == null || !ee.EditInfo.Member.Name.Contains ("Update3"))
                    ee.Node.Opacity = 0.9f;
                // Steps down one list item height per row from -2 at index 1. Example: with height
                // 1, index 0 gives -1 and index 3 gives -4; y then becomes scale × p + 0.15 ×
                // height.
                var p = -2.0 - (celli - 1.0) * Theme.Current.DefaultListItemHeight;
                // The name and close rows, first presented with 0 above, are presented again here
                // with the panel scale.
                ee.Present (presentationScale);
                // *= keeps each row's earlier transform and adds the row offset on top.
                ee.Node.Transform *= SCNMatrix4.Translate (0, (float)(presentationScale * p + Theme.Current.DefaultListItemHeight * .15f), (float)presentationScale * depth * 0.5f);
                ee.Node.CastsShadow = false;
                ui.AddChildNode (ee.Node);
                celli++;
            }

            PresentationScale = presentationScale;
            Node = new SCNNode ();
            if (targetIsNode) {
                // Only node targets use worldPosition: the whole panel is scaled by
                // PresentationScale and moved there.
                ui.Transform = SCNMatrix4.Scale ((float)PresentationScale) * SCNMatrix4.CreateTranslation (worldPosition);
                Node.AddChildNodeToCenter (ui);
            } else {
                Node.AddChildNode (ui);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Present ()
        {
            if (target is CircuitObject3D) {
                (target as CircuitObject3D).IsInspected = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dismiss (bool animated)
        {
            // Each cell runs its own fade-out, then the target's IsInspected flag is cleared.
            foreach (var c in cells) {
                c.Dismiss ();
            }
            if (target is CircuitObject3D) {
                (target as CircuitObject3D).IsInspected = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update (ref Element.UpdateInfo info)
        {
            foreach (var c in cells) {
                // Inactive cells are skipped, so they neither refresh nor rebuild their hit boxes.
                if (c.Active) {
                    c.Update (ref info);
                }
            }
        }
    }
}
