/*
 * Holds a weak reference to the editor view controller, so this context does not keep the editor
 * alive. Editor and UndoManager throw once the editor has been collected, while SetCameraTransform
 * then does nothing.
 */
using System;
using CoreGraphics;
using Foundation;

using SceneKit;
using System.Runtime.CompilerServices;
using Circuit2.Views;

using static Circuit2.MathEx;

namespace Circuit2.Utilities
{
    public class EditContext
    {
        private readonly WeakReference<EditorViewController> editor;

        [MethodImpl (MethodImplOptions.NoInlining)]
        public EditContext(
            EditorViewController editor,
            CGPoint viewLocation,
            SCNVector3 groundPosition,
            ProjectionInfo projectionInfo)
        {
            // Only the editor is stored; the other constructor arguments are not kept.
            this.editor = new WeakReference<EditorViewController>(editor);
        }

        public EditorViewController Editor {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                if (editor.TryGetTarget(out var e))
                    return e;
                // Reading Editor after the controller is gone throws NotSupportedException.
                throw new NotSupportedException("Editor is required");
            }
        }

        public NSUndoManager UndoManager {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return Editor.UndoManager;
            }
        }
        [MethodImpl (MethodImplOptions.NoInlining)]
        public void SetCameraTransform (SCNMatrix4 transform, string why) {
            // If the target is gone, ed is null and the pattern test below fails, so the call is
            // skipped without an error.
            editor.TryGetTarget(out var ed);
            if (ed is EditorViewController controller)
                controller.SetCameraTransform (transform, why);
        }
    }
}
