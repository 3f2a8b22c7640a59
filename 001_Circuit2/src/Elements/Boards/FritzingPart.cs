/*
 * A board element built from a FileData. Setting File looks up the part's LoadedBoard in a cache
 * shared by all parts, which runs LoadPart only for a file it does not yet hold, and passes the
 * loaded port and LED definitions to InitializeController. UpdateColor clones the cached
 * template's colour rows into the part's GeometryNode on first use, then shows only the row for
 * the part's colour. On devices without Metal roughness shaders it also retints two of the cloned
 * materials. SvgColorCanvas wraps another ICanvas and redraws each shape with fixed brushes and
 * pens chosen by colour index and side.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using CoreGraphics;
using SceneKit;
using UIKit;
using NGraphics;

namespace Circuit2.Elements.Boards
{
    public partial class FritzingPart : BoardBase
    {
        /// <summary>
        /// Also the cache key, so UpdateColor finds the same LoadedBoard that the File setter used.
        /// </summary>
        private FileData file;
        private static readonly Utilities.Cache<FileData, LoadedBoard> geometries;

        public FileData File
        {
            get => file;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // The field is assigned before the lookup because geometries.Get reads file, not
                // value. Every set calls InitializeController again, which replaces the controller
                // and appends the new definitions after any already recorded in BoardBase.
                this.file = value;
                // The part's pins come with its file, before any wire of a document or a paste is
                // bound to them.
                var lb = geometries.Get(file);
                InitializeController(file.FileName, Name, lb.PortDefs, lb.LedDefs);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FritzingPart()
        {
            // Style None binds no pins, so this can run before any file or definition exists.
            PinsStyle = PinsStyle.None;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void UpdateGeometry()
        {
            ShowInColor();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static FritzingPart()
        {
            // Holds up to 200 loaded boards; LoadPart runs only when a file is not already cached.
            geometries = new Utilities.Cache<FileData, LoadedBoard>(LoadPart, 200);
        }

        /// <summary>
        /// Finds the palette position of color by linear search; when nothing matches, colorIndex
        /// ends at Colors.Length. For a colour equal to Colors[2].color, the index is 2 and "Row2"
        /// is the row shown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateColor()
        {
            var colorIndex = 0;
            while (colorIndex < PartsLibrary.Colors.Length)
            {
                if (PartsLibrary.Colors[colorIndex].color.Equals(color))
                {
                    break;
                }
                colorIndex++;
            }

            var lb = geometries.Get(file);
            bool deviceSupportsMetal = !SemiTransparentMaterial.DisableMetalRoughnessShaders;
            // Stays empty unless this call clones the template on a device without Metal shaders,
            // so the tint at the end runs only on that first fill.
            SCNMaterial[] materials = Array.Empty<SCNMaterial>();
            // Everything up to Commit forms one SceneKit transaction. DisableActions is switched
            // on around direct property changes so they take effect without implicit animation.
            SCNTransaction.Begin();
            // Only the first call clones the template; later calls reuse the rows already under
            // GeometryNode.
            if (GeometryNode.ChildNodes.Length == 0)
            {
                var clone = lb.TemplateNode.Clone();
                if (!deviceSupportsMetal)
                {
                    SCNTransaction.DisableActions = true;
                    // Materials 0 and 4 are read here and again below, so the template needs at
                    // least five materials.
                    materials = clone.GetAllMaterials();
                    materials[0].Diffuse.Contents = UIColor.White;
                    ApplyWoodMaterial(ref materials);
                    materials[4].Diffuse.Contents = UIColor.White;
                    SCNTransaction.DisableActions = false;
                }
                // The colour rows go under the part's node, so hiding its children leaves the one row shown.
                foreach (var row in clone.ChildNodes)
                {
                    GeometryNode.AddChildNode(row);
                }
            }

            // Every row is hidden first. If a row has a running animation, the animation is
            // removed and its rotation is zeroed without animating, so the row returns to rest.
            foreach (var child in GeometryNode.ChildNodes)
            {
                child.Hidden = true;
                if (!deviceSupportsMetal)
                {
                    foreach (var x in child.GetAllMaterials())
                    {
                        x.Transparent.Contents = UIColor.White;
                    }
                }

                if (child.GetAnimationKeys()?.Length > 0)
                {
                    child.RemoveAllAnimations();
                    SCNTransaction.DisableActions = true;
                    child.Rotation = new SCNVector4();
                    SCNTransaction.DisableActions = false;
                }
            }

            var colorVisibilityNameToToggle = "Row" + colorIndex.ToString();
            var colorNode = GeometryNode.FindChildNode(colorVisibilityNameToToggle, true);
            colorNode.Hidden = false;

            // A part with no Circuit counts as powered off. Only in that case is emission switched
            // off on the shown row's children; a simulating circuit leaves emission unchanged.
            bool powerIsOn = Circuit?.IsSimulating == true;
            if (!powerIsOn)
            {
                foreach (var child in colorNode.ChildNodes)
                {
                    SemiTransparentMaterial.EmissionChanged(child, powerIsOn);
                }
            }
            // Tints materials 0 and 4 with the palette colour at 75% alpha; for example,
            // colorIndex 2 takes Colors[2].ui with alpha 0.75. It also clears specular and shifts
            // the normal map.
            if (materials.Length > 0)
            {
                SCNTransaction.DisableActions = true;
                var mat = materials[0];
                mat.Diffuse.Contents = PartsLibrary.Colors[colorIndex].ui.ColorWithAlpha((nfloat)0.75);
                mat.Normal.ContentsTransform = SCNMatrix4.CreateTranslation(0, 0, -1);
                mat.Specular.Contents = UIColor.Clear;
                materials[4].Diffuse.Contents = PartsLibrary.Colors[colorIndex].ui.ColorWithAlpha((nfloat)0.75);
                SCNTransaction.DisableActions = false;
            }
            SCNTransaction.Commit();
            return;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ApplyWoodMaterial(ref SCNMaterial[] materials)
        {
            var diffuse = materials[0].Diffuse;
            diffuse.Intensity = 1f;
            diffuse.Contents = UIImage.FromFile("wood/wood_diff.png");
            var roughness = materials[0].Roughness;
            roughness.Intensity = 1f;
            roughness.Contents = UIImage.FromFile("wood/wood_rough.png");
            var metalness = materials[0].Metalness;
            metalness.Intensity = 1f;
            metalness.Contents = UIImage.FromFile("wood/wood_metal.png");
            var transparent = materials[0].Transparent;
            transparent.Contents = UIImage.FromFile("iot/vertex_semi.png");
            materials[0].Normal.ContentsTransform = SCNMatrix4.CreateTranslation(0, 0, -1);
            materials[0].Normal.WrapS = SCNWrapMode.Repeat;
            materials[0].Normal.WrapT = SCNWrapMode.Repeat;
        }

        /// <summary>
        /// One cache entry per FileData, shared by every part loaded from that file. BoardBase
        /// records these same BoardPortDef instances, so their IsHidden flag is shared by all such
        /// parts.
        /// </summary>
        private class LoadedBoard
        {
            public readonly SCNNode TemplateNode;
            public readonly BoardPortDef[] PortDefs;
            public readonly BoardLedDef[] LedDefs;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public LoadedBoard(SCNNode templateNode, BoardPortDef[] portDefs, BoardLedDef[] ledDefs)
            {
                TemplateNode = templateNode; PortDefs = portDefs; LedDefs = ledDefs;
            }
        }

        /// <summary>
        /// Wraps another canvas and replaces the caller's styling. Colour indexes 0 and 1 draw with
        /// metal brushes; higher indexes draw with plastic brushes and then the caller's brush. The
        /// top side with Metal shaders off draws label passes only.
        /// </summary>
        private class SvgColorCanvas : ICanvas
        {
            private readonly ICanvas back;
            private readonly int colorIndex;
            private readonly bool top;
            private static readonly Brush metalRoughnessBrush;
            private static readonly Brush metalMetalnessBrush;
            private static readonly Brush plasticRoughnessBrush;
            private static readonly Brush plasticMetalnessBrush;
            private static readonly Pen labelRoughnessPen;
            private static readonly Pen labelMetalnessPen;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public SvgColorCanvas(ICanvas back, int colorIndex, bool top)
            {
                this.back = back; this.colorIndex = colorIndex; this.top = top;
            }

            /// <summary>
            /// Always fills once with the plastic roughness brush and the caller's pen. When
            /// colorIndex is above 1, it fills a second time with the caller's brush and no pen, so
            /// index 0 or 1 draws once and index 3 draws twice.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null)
            {
                back.DrawEllipse(frame, pen, plasticRoughnessBrush);
                if (colorIndex > 1)
                {
                    back.DrawEllipse(frame, null, brush);
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void DrawImage(IImage image, Rect frame, double alpha = 1)
            {
                back.DrawImage(image, frame, alpha);
            }

            /// <summary>
            /// With Metal shaders on and colorIndex 3, this makes four draws: plastic roughness,
            /// caller brush, plastic metalness, caller brush. With colorIndex 0 it makes four as
            /// well, using metal brushes under the label passes. A top side with shaders off
            /// returns after the two label draws.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null)
            {
                if (top && SemiTransparentMaterial.DisableMetalRoughnessShaders)
                {
                    back.DrawPath(ops, labelRoughnessPen, plasticRoughnessBrush);
                    back.DrawPath(ops, labelMetalnessPen, plasticMetalnessBrush);
                    return;
                }
                if (colorIndex <= 1)
                {
                    back.DrawPath(ops, pen, metalRoughnessBrush);
                    back.DrawPath(ops, labelRoughnessPen, plasticRoughnessBrush);
                }
                else
                {
                    back.DrawPath(ops, pen, plasticRoughnessBrush);
                    back.DrawPath(ops, null, brush);
                }
                if (!SemiTransparentMaterial.DisableMetalRoughnessShaders)
                {
                    if (colorIndex <= 1)
                    {
                        back.DrawPath(ops, pen, metalMetalnessBrush);
                        back.DrawPath(ops, labelMetalnessPen, plasticMetalnessBrush);
                    }
                    else
                    {
                        back.DrawPath(ops, pen, plasticMetalnessBrush);
                        back.DrawPath(ops, null, brush);
                    }
                }
            }

            /// <summary>
            /// Draws only an outline with the label metalness pen and no fill, whatever pen and
            /// brush are passed.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void DrawRectangle(Rect frame, Size corner, Pen pen = null, Brush brush = null)
            {
                back.DrawRectangle(frame, corner, labelMetalnessPen, null);
            }

            /// <summary>
            /// Text is drawn with the label metalness pen and no brush, whatever pen and brush are
            /// passed.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null)
            {
                back.DrawText(text, frame, font, alignment, labelMetalnessPen, null);
            }

            /// <summary>
            /// Saved state, restored state and transforms go straight to the wrapped canvas, so
            /// nesting and placement match the unwrapped drawing.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void RestoreState()
            {
                back.RestoreState();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void SaveState()
            {
                back.SaveState();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void Transform(Transform transform)
            {
                back.Transform(transform);
            }
        }
    }
}
