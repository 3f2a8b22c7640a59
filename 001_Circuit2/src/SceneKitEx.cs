/*
 * Extension helpers for SceneKit, CoreGraphics and UIKit. Material contents are set, and material
 * properties created, by sending Objective-C messages directly through objc_msgSend with cached
 * selector handles. A compound physics shape factory is found once by reflection. Matrix helpers
 * multiply on the right, so each new step applies after the existing transform. Path and context
 * overloads turn double or float coordinates into nfloat. SweepBuilder draws debug markers for a
 * node's texture coordinates and normals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SceneKit;
using CoreGraphics;
using UIKit;
using Circuit2;
using Foundation;
using System.Runtime.InteropServices;
using ObjCRuntime;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Circuit2
{
    public static partial class SceneKitEx
    {
        public static int NumGeometries = 0;
        public static int NumImages = 0;

        /// <summary>
        /// Read once when the type is first used; it is true on major OS version 12 and later.
        /// </summary>
        private static readonly bool ios12 = new NSProcessInfo ().OperatingSystemVersion.Major >= 12;

        //
        // SCNNode API
        //
        [DllImport ("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern IntPtr IntPtr_objc_msgSend (IntPtr receiver, IntPtr selector);
        /// <summary>
        /// This uses the same entry point as the overload above, declared with one pointer argument
        /// so that argument is passed as the message's first parameter.
        /// </summary>
        [DllImport ("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern IntPtr IntPtr_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1);

        /// <summary>
        /// Selector handles are looked up once and reused for every message send.
        /// </summary>
        private static readonly IntPtr selPresentationNodeHandle = Selector.GetHandle ("presentationNode");
        private static readonly IntPtr selWorldPositionHandle = Selector.GetHandle ("worldPosition");
        private static readonly IntPtr selWorldTransformHandle = Selector.GetHandle ("worldTransform");
        private static readonly IntPtr selTransformHandle = Selector.GetHandle ("transform");
        private static readonly IntPtr selParentNodeHandle = Selector.GetHandle ("parentNode");

        /// <summary>
        /// Lazy defers the reflection to the first access of Value, and the delegate it builds is
        /// then reused.
        /// </summary>
        private static readonly Lazy<Func<SCNPhysicsShape[], NSValue[], SCNPhysicsShape>> createCompoundShape =
                new Lazy<Func<SCNPhysicsShape[], NSValue[], SCNPhysicsShape>>(
            () => {
                var t = typeof (SCNPhysicsShape);
                var m = t.GetMethods (BindingFlags.Public | BindingFlags.Static);
                // The public static Create methods taking (SCNPhysicsShape[], NSValue[]) are
                // ordered by the length of their first parameter's name. A name of 6 letters wins
                // over one of 10.
                var variations =
                    from x in m
                    where x.Name == "Create"
                    let ps = x.GetParameters ()
                    where ps.Length == 2 && ps[0].ParameterType == typeof (SCNPhysicsShape[]) &&
                          ps[1].ParameterType == typeof (NSValue[])
                    orderby x.GetParameters ()[0].Name.Length
                    select x;
                // If no overload matches, FirstOrDefault yields null and this line throws when
                // Value is read.
                return variations.FirstOrDefault ().CreateDelegate (typeof (Func<SCNPhysicsShape[], NSValue[], SCNPhysicsShape>)) as Func<SCNPhysicsShape[], NSValue[], SCNPhysicsShape>;
            });

        private static readonly IntPtr selMaterialPropertyWithContents_Handle = Selector.GetHandle ("materialPropertyWithContents:");
        static readonly IntPtr classSCNMaterialProperty_Handle = Class.GetHandle (typeof (SCNMaterialProperty));
        static readonly IntPtr selSetContents_Handle = Selector.GetHandle ("setContents:");

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void DumpDiagnostices ()
        {
            // The diagnostic lists each Objective-C method of SCNNode's class, sorted by selector
            // name, with its type encoding.
            var mgrClass = Class.GetHandle (typeof (SCNNode));

            Debug.Print ("SCNNode (mgr={0}):", mgrClass);
            var mgrMethods = Runtime.GetMethods (mgrClass).OrderBy (x => Selector.GetName (x[0])).ToList ();
            foreach (var m in mgrMethods) {
                Debug.Print ("{0} {1}", Selector.GetName (m[0]), Runtime.GetMethodTypeEncoding (m[1]));
            }
        }
        //
        // SCNPhysicsBody API
        //

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void SafeSetResting (this SCNPhysicsBody body, bool resting)
        {
            // The change is written to the debug output before the flag is set.
            Debug.Print ("SafeSetResting({0})", resting);
            body.AllowsResting = resting;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void TransformPoints (this SCNMatrix4 t, SCNVector3[] points)
        {
            // Each point is replaced in the array itself, so the caller's values are overwritten.
            for (var i = 0; i < points.Length; i++) {
                points[i] = t.MultiplyReversed (points[i]);
            }
        }

        /// <summary>
        /// The point moved by the matrix, the vector written as a row on its left.
        /// </summary>
        public static SCNVector3 MultiplyReversed (this SCNMatrix4 t, SCNVector3 v) => SCNVector3.TransformPosition (v, t);

        /// <summary>
        /// The source's i-th vector with a fourth component of 0.
        /// </summary>
        public static SCNVector4 GetFloatVector4 (this SCNGeometrySource source, int i) => new SCNVector4 (source.Vectors[i], 0);

        /// <summary>
        /// Scales the matrix in place, after what it does already.
        /// </summary>
        public static void Scale (ref this SCNMatrix4 m, float x, float y, float z) => m = m * SCNMatrix4.Scale (x, y, z);

        /// <summary>
        /// The translation applies after m. Example: with m scaling by 2, Translate(1,0,0) takes
        /// point (1,0,0) to (2,0,0) and then to (3,0,0).
        /// </summary>
        public static void Translate (ref this SCNMatrix4 m, float x, float y, float z) => m = m * SCNMatrix4.CreateTranslation (x, y, z);

        /// <summary>
        /// The rotation likewise follows m, and the angle is narrowed to float.
        /// </summary>
        public static void RotateAboutAxis (ref this SCNMatrix4 m, SCNVector3 axis, double angle) => m = m * SCNMatrix4.CreateFromAxisAngle (axis, (float)angle);

        /// <summary>
        /// A physics shape of the cylinder, or the cone, placed at the offset.
        /// </summary>
        public static SCNPhysicsShape ToCylinderShape (this SCNCylinder geometry, SCNVector3 offset) =>
            SCNPhysicsShape.Create (new[] { SCNPhysicsShape.Create (geometry) }, new[] { SCNMatrix4.CreateTranslation (offset) });

        public static SCNPhysicsShape ToConeShape (this SCNCone geometry, SCNVector3 offset) =>
            SCNPhysicsShape.Create (new[] { SCNPhysicsShape.Create (geometry) }, new[] { SCNMatrix4.CreateTranslation (offset) });

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void MoveTo (this UIBezierPath path, double x, double y)
        {
            // Doubles are converted to nfloat to call UIKit's own CGPoint overload.
            path.MoveTo (new CGPoint ((nfloat)x, (nfloat)y));
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void MoveTo (this CGContext context, double x, double y)
        {
            context.MoveTo (new CGPoint ((nfloat)x, (nfloat)y));
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void MoveTo (this CGContext context, CGPoint point)
        {
            // Instance methods win over extension methods, so this calls CGContext's own (nfloat,
            // nfloat) MoveTo and does not call itself again.
            context.MoveTo (point.X, point.Y);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void AddLineToPoint (this CGContext context, CGPoint point)
        {
            // This resolves to the context's own method in the same way, not back to this
            // extension.
            context.AddLineToPoint (point.X, point.Y);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void LineTo (this UIBezierPath path, double x, double y)
        {
            path.AddLineTo (new CGPoint ((nfloat)x, (nfloat)y));
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void LineTo (this CGContext context, CGPoint point)
        {
            // The point is narrowed to float and passed to the float overload below.
            LineTo (context, (float)point.X, (float)point.Y);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void LineTo (this CGContext context, float x, float y)
        {
            context.AddLineToPoint (x, y);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void LineTo (this CGContext context, double x, double y)
        {
            context.AddLineToPoint ((float)x, (float)y);
        }

        /// <summary>
        /// Stores a sweep's start point scaled by MMScale and a list of segments; AddDebugNormals
        /// uses the start point to place normal markers.
        /// </summary>
        public class SweepBuilder
        {
            public class Segment
            {
                public bool IsCurve;
                public int SegmentCount;
            }

            readonly float x0;
            readonly float y0;

            readonly List<Segment> segments = new List<Segment> ();

            [MethodImpl (MethodImplOptions.NoInlining)]
            public SweepBuilder (double x0, double y0)
            {
                this.x0 = (float)(x0 * MathEx.MMScale);
                this.y0 = (float)(y0 * MathEx.MMScale);
            }

            /// <summary>
            /// There are two passes, each using only the first source with the wanted semantic,
            /// because of the break. Texture coordinates get small disc markers, and normals get
            /// green lines offset from the sweep start.
            /// </summary>
            [MethodImpl (MethodImplOptions.NoInlining)]
            public void AddDebugNormals (SCNNode parentNode)
            {
                //
                // Add these one by one...
                //
                foreach (var geometry in parentNode.Geometry.GeometrySources) {
                    if (geometry.Semantic != SCNGeometrySource.SemanticTexcoord) continue;
                    for (var i = 0; i < geometry.VectorCount; i++) {
                        var v = geometry.GetFloatVector4 (i);

                        var node = SCNNode.FromGeometry (SCNShape.Create (
                            UIBezierPath.FromOval (new CoreGraphics.CGRect (-0.5, -0.5, 1, 1)),
                            1));
                        parentNode.AddChildNode (node);

                        // The x and y of the texture coordinate, with z set to 0, go through the
                        // parent's ConvertPositionFromNode with no source node, and the result
                        // becomes the marker's world position.
                        node.WorldPosition = parentNode.ConvertPositionFromNode (new SCNVector3 ((float)v.X, (float)v.Y, 0), null);
                    }
                    break;
                }

                foreach (var geometry in parentNode.Geometry.GeometrySources) {
                    if (geometry.Semantic != SCNGeometrySource.SemanticNormal) continue;
                    for (var i = 0; i < geometry.VectorCount; i++) {
                        var v = geometry.GetFloatVector4 (i);

                        var path = new UIBezierPath ();
                        path.MoveTo (0, 0);
                        path.AddLineTo (new CoreGraphics.CGPoint ((float)v.X, (float)v.Y));

                        var node = SCNNode.FromGeometry (SCNShape.Create (
                            path,
                            0.05));

                        var mat = SCNMaterial.Create ();
                        mat.Diffuse.Contents = UIColor.Green;
                        node.Geometry.FirstMaterial = mat;

                        parentNode.AddChildNode (node);

                        // The line is placed at the sweep start plus the normal scaled by MMScale.
                        node.WorldPosition = parentNode.ConvertPositionFromNode (new SCNVector3 (x0 + v.X * (float)MathEx.MMScale, y0 + v.Y * (float)MathEx.MMScale, 0), null);

                    }
                    break;
                }
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void SetContents (this SCNMaterialProperty property, INativeObject contents)
        {
            // The message is sent straight to the native object, so any INativeObject handle can
            // become the contents, even one that is not an NSObject.
            IntPtr_objc_msgSend_IntPtr (property.Handle, selSetContents_Handle, contents.Handle);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static SCNMaterialProperty CreateSCNMaterialProperty(INativeObject contents)
        {
            // A class message to SCNMaterialProperty; the native pointer it returns is wrapped as
            // a managed object.
            return Runtime.GetNSObject<SCNMaterialProperty> (IntPtr_objc_msgSend_IntPtr (classSCNMaterialProperty_Handle, selMaterialPropertyWithContents_Handle, contents.Handle));
        }
    }
}
