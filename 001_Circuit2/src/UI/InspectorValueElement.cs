/*
 * Read-only inspector row that shows a value as text beside its label, formatted by type. Numbers
 * show up to four decimals when the member has a range, colors show as hex when coercion is on,
 * and time spans show a fixed word. Sequences show blank, and anything else goes through ToString.
 * The panel uses this row for the target's type name.
 */
using Circuit2.Utilities;

using System.Collections.Generic;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Foundation;
using UIKit;
using SceneKit;

using System.Reflection;
using Circuit2.Elements;
using CoreGraphics;

namespace Circuit2.UI
{
    public partial class InspectorValueElement : InspectorLabelledElement
    {
        public const string ValueFontName = "HelveticaNeue-CondensedBlack";

        protected static readonly UIFont ValueFont;

        string presentedValue;
        readonly SCNText text;
        /// <summary>
        /// The value node, separate from the base class's private label node that has the same
        /// name.
        /// </summary>
        readonly SCNNode textn;
        public override bool Hittable { [MethodImpl(MethodImplOptions.NoInlining)] get { return false; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorValueElement (InspectorElement inspector, EditInfo editInfo) : base (inspector, editInfo, UITextAlignment.Left)
        {
            text = SCNText.Create (new NSString (""), 0);
            textn = AddValueNode (text, ValueFont, UIColor.DarkGray);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static InspectorValueElement ()
        {
            ValueFont = UIFont.FromName (ValueFontName, ValueHeight);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void LayoutCell ()
        {
            base.LayoutCell ();

            // Same vertical centring as the edit text row: with Height 2 and LabelHeight 1, the
            // value sits at Frame.Y + 0.5.
            textn.Position = new SCNVector3 (textn.Position.X, (float)(Frame.Y + (Height - LabelHeight) / 2 - LabelValueMargin / 2), textn.Position.Z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateCell ()
        {
            base.UpdateCell ();
            // A binding EditInfo throws on the first update of this row.
            if (EditInfo.IsBinding) {
                throw new ArgumentException ("IsBinding is not supported in this cell.");
            }
            // Compares the raw ToString so formatting runs only on a change. presentedValue starts
            // null, so a value that is null from the start never updates and the text stays empty.
            if (presentedValue != EditInfo.Value?.ToString ()) {
                presentedValue = EditInfo.Value?.ToString ();
                if (EditInfo.Value is Double) {
                    // Example: 3.14159 shows as 3.1416 with a range and as ": 3.14159" without
                    // one.
                    text.String = new NSString (EditInfo.HasMinMax ? ((double)EditInfo.Value).ToString ("0.####") : ": " + ((double)EditInfo.Value).ToString ());
                }
                else if (EditInfo.Value is UIColor) {
                    var color = (UIColor)EditInfo.Value;
                    if (EditInfo.CoerceUIColor32) {
                        text.String = new NSString (((UIColor32)color).ToHexString ());
                        LayoutIfNeeded ();
                    } else {
                        text.String = new NSString ("");
                    }
                }
                else if (EditInfo.Value is TimeSpan) {
                    text.String = new NSString ("Time");
                    LayoutIfNeeded ();
                }
                else if (EditInfo.Value != null && (EditInfo.Value as IEnumerable<object>) is IEnumerable<object>) {
                    text.String = new NSString ("");
                }
                else {
                    // Null reaches this branch only after a non-null value was shown, and then
                    // prints as null.
                    var valueText = EditInfo.Value?.ToString () ?? "null";
                    // With InspectorMinWidth, the text is passed through StringInterpretter with
                    // the attribute's Example before display.
                    var minWidthStr = EditInfo.Member?.GetCustomAttribute<InspectorMinWidthAttribute> (inherit: true);
                    if (minWidthStr != null) {
                        var exampleInterpretter = new StringInterpretter(valueText, minWidthStr.Example);
                        valueText = exampleInterpretter.ToPlainString ();
                    }
                    text.String = new NSString (valueText);
                }
            }
        }
    }
}
