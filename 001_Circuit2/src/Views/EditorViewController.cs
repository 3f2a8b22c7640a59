/*
 * Runs the circuit editor. It builds a SceneKit scene with a camera, a headlamp, sky tubes and
 * lights, then shows it in either an ARKit view or a plain 3D view, chosen by the constructor's
 * isAR flag. The navigation bar, undo/redo, import, library, inspector popovers and the simulation
 * switch all act on one shared Model.Workspace and its Circuit. Touches on the scene view become
 * TouchController objects, kept in updateControllers and ActiveTouches, which the per-frame
 * RendererDelegate reads to simulate dragged parts and to refocus the camera on a timer. Order
 * matters: ViewDidLoad creates sceneController and the views, ViewWillAppear starts timers and
 * keyboard observers that ViewWillDisappear removes, and ViewDidAppear/ViewDidDisappear resume and
 * pause the AR session.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Xml.Linq;

using Foundation;
using UIKit;
using CoreGraphics;
using SceneKit;
using ARKit;
using MobileCoreServices;

using Circuit2.Utilities;

namespace Circuit2.Views
{
    public partial class EditorViewController : UIViewController
    {
        /// <summary>
        /// Toggled by ToggleDebug and copied into the scene controller; while set,
        /// SetCameraTransform traces the reason string it is given.
        /// </summary>
        bool debug = false;

        /// <summary>
        /// Created last in the constructor and read by almost every member; the Circuit, EditMode
        /// and AllowsEdit properties below just forward to it.
        /// </summary>
        protected readonly Model.Workspace workspace;
        /// <summary>
        /// Built in ViewDidLoad, so any member that uses it (touch handling, undo, hint timers)
        /// must not run before the view has loaded.
        /// </summary>
        UI.SceneController sceneController;

        /// <summary>
        /// One scene is shared by the AR view and the 3D view; InitializeScene adds the sky, stars
        /// and lights to it.
        /// </summary>
        SCNScene scene;
        SCNNode rootNode;
        /// <summary>
        /// Always reads the workspace's current circuit instead of caching one, so a circuit
        /// swapped inside the workspace is picked up at the next access.
        /// </summary>
        public Elements.Circuit Circuit {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get { return workspace.Circuit; }
        }
        
        /// <summary>
        /// Write-only; setting it raises the workspace's EditMode change, which UpdateWorkspace
        /// turns into a new set of bar buttons.
        /// </summary>
        public Elements.EditMode EditMode { [MethodImpl(MethodImplOptions.NoInlining)] set => workspace.EditMode = value; }

        /// <summary>
        /// Cleared while editing is locked.
        /// </summary>
        public bool AllowsEdit => workspace.AllowsEdit;

        /// <summary>
        /// Placed 0.01 units above the origin. Focus hit tests skip it and its direct children, and
        /// SaveAsTemplate hides it while taking a snapshot.
        /// </summary>
        readonly SCNNode groundNode;
        public SCNNode GroundNode {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => groundNode; }

        /// <summary>
        /// Defaults to false; subclasses may override it for a view whose coordinates are flipped.
        /// </summary>
        public virtual bool SceneViewIsFlipped {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => false; }

        readonly SCNCamera camera;
        readonly SCNNode camNode;
        /// <summary>
        /// Child of the camera node, turned half a turn about X in the constructor; the headlamp
        /// spot light is attached to it, and its axis sets the direction of the focus hit test.
        /// </summary>
        readonly SCNNode headlampNode;

        /// <summary>
        /// Starts false and is not changed anywhere in this file.
        /// </summary>
        bool camRestored = false;
        readonly SCNNode editNode;
        public SCNNode EditNode {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => editNode;
        }

        public SCNNode CameraNode {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => camNode;
        }

        /// <summary>
        /// Touch controllers that are still tracking a finger; RemoveInactiveTouches drops the ones
        /// whose UITouch is no longer part of the current event.
        /// </summary>
        public readonly Utilities.Collection<TouchController> ActiveTouches = new Utilities.Collection<TouchController>();

        /// <summary>
        /// Power readout that Circuit_PropertyChanged adds and starts when simulation begins, and
        /// stops and removes when it ends.
        /// </summary>
        readonly Circuit2.UI.CircuitPowerView infoView;

        /// <summary>
        /// Lazy keeps one shared task, so the library loads at most once; every later ShowLibrary
        /// or InsertLibraryItem awaits the same finished controller.
        /// </summary>
        readonly Lazy<Task<UI.LibraryViewController>> libraryUI;

        SCNView sceneView;
        EditorDropDelegate dropDel;
        /// <summary>
        /// May be null; ViewDidLoad only remembers the URL when a task was given.
        /// </summary>
        readonly Task<NSUrl> initialDocUrl;

        readonly UIBarButtonItem addButton;
        readonly UIBarButtonItem undoButton;
        readonly UIBarButtonItem redoButton;
        readonly UIBarButtonItem workspaceButton;
        readonly UIBarButtonItem assembleItem;
        readonly UIBarButtonItem lockItem;
        readonly UIBarButtonItem doneItem;

        /// <summary>
        /// Only set in AR mode; stays null otherwise, and SetupARCoachingOverlay and ResumeAR check
        /// for that.
        /// </summary>
        ARCoachingOverlayView coachingOverlay;

        /// <summary>
        /// Tokens from the keyboard notification observers added in ViewWillAppear;
        /// ViewWillDisappear disposes them and sets them to null, so observers never pile up across
        /// appearances.
        /// </summary>
        NSObject kbdShowSub;
        NSObject kbdHideSub;

        public virtual SCNView SceneView {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => sceneView; }

        // MARK: - Constructors

        readonly bool isAR;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EditorViewController(Task<NSUrl> initialDocUrl, bool isAR)
        {
            // The scene view is not built here; ViewDidLoad reads isAR later to pick the AR view
            // or the 3D view.
            this.initialDocUrl = initialDocUrl;
            this.isAR = isAR;
            // Static, so every SceneController sees whether the current editor is AR even before
            // ViewDidLoad runs.
            Circuit2.UI.SceneController.EditorIsAR = isAR;

            scene = new SCNScene();

            // A small upward offset keeps the ground just above the origin plane.
            groundNode = new SCNNode {
                Position = new SCNVector3(0, 0.01f, 0)
            };
            groundNode.Name = "Ground";

            rootNode = scene.RootNode;
            rootNode.Name = "RootNode";

            // ZNear 0.001 to ZFar 50 is the starting depth range; AutomaticallyAdjustsZRange lets
            // SceneKit change it as the scene changes.
            camera = new SCNCamera {
                AutomaticallyAdjustsZRange = true,
                ZFar = 50,
                ZNear = 0.001f,
                FocalLength = 40,

                BloomIntensity = 0.5f,
                BloomThreshold = 20,
                WantsHdr = false,
            };

            // The camera node is a child of the root, so its transform is in world space;
            // SetCameraTransform and SetCameraPosition write to it directly.
            camNode = new SCNNode {
                Camera = camera,
                Name = "Camera",
            };
            rootNode.AddChildNode(camNode);

            headlampNode = new SCNNode {
                Name = "Headlamp",
            };
            camNode.AddChildNode(headlampNode);
            headlampNode.Position = new SCNVector3 (0, 0, 0);
            // A half turn (π radians) about X reverses the headlamp's Y and Z axes relative to the
            // camera; UpdateFucusDistance aims its ray along the headlamp's negated Z axis.
            headlampNode.LocalRotate (SCNQuaternion.FromAxisAngle (SCNVector3.UnitX, (float)Math.PI));

            editNode = new SCNNode {
                Name = "editNode",
            };
            rootNode.AddChildNode(editNode);

            // Starts with an empty frame; ViewDidLayoutSubviews gives it its real position in the
            // bottom-left corner.
            infoView = new UI.CircuitPowerView (CGRect.Empty);

            // Do this last, just in case exceptions are thrown
            workspace = new Model.Workspace (new UI.SceneController (rootNode, groundNode, editNode), UI.ValueHistory.ValueHistoryKeys.Circuit);
            // Runs after the workspace exists and before the document events are attached; an
            // exception here leaves the rest of the constructor unrun.
            workspace.PrepareForSceneView ();
            // With no open document, no undo/redo events are attached, and the buttons only change
            // when UpdateUndoAndRedoButtons is called directly.
            if (Document.CircuitDocument != null) {
                Document.CircuitDocument.CircuitChanged += Document_CircuitChanged;
                Document.CircuitDocument.UndoStateChanged += Document_UndoStateChanged;
            }

            // The delegate runs only on the first Value access, so the library is read from
            // storage when it is first shown, not at launch.
            libraryUI = new Lazy<Task<UI.LibraryViewController>> (async delegate {
                return new UI.LibraryViewController (await Library.LoadAsync ());
            });

            Title = "Circuit";
            // Only a placeholder pair; UpdateEditModeUI replaces both sides once ViewDidLoad
            // applies the current edit mode.
            NavigationItem.RightBarButtonItems = new [] { new UIBarButtonItem (UIBarButtonSystemItem.Undo, (s, e) => HandleUndo (s as NSObject)),
                new UIBarButtonItem (UIBarButtonSystemItem.Redo, (s, e) => HandleRedo (s as NSObject)), };

            addButton = new UIBarButtonItem (UIImage.FromBundle ("PlaceholderIcon"), UIBarButtonItemStyle.Plain, (s, e) => ShowLibrary (s as NSObject)){
                AccessibilityLabel = "Add",
            };
            undoButton = new UIBarButtonItem (UIBarButtonSystemItem.Undo, (s, e) => HandleUndo (s as NSObject)){
                AccessibilityLabel = "Undo",
            };
            redoButton = new UIBarButtonItem (UIBarButtonSystemItem.Redo, (s, e) => HandleRedo (s as NSObject)){
                AccessibilityLabel = "Redo",
            };
            assembleItem = new UIBarButtonItem(UIImage.GetSystemImage("hammer.fill"), UIBarButtonItemStyle.Plain, (s, e) => SwitchToPhysical (s as NSObject));
            // One button toggles the lock: it locks while editing is allowed and unlocks while it
            // is locked.
            lockItem = new UIBarButtonItem(UIImage.GetSystemImage("lock.fill"), UIBarButtonItemStyle.Plain, delegate {
                if (workspace.AllowsEdit) LockEditing (); else UnlockEditing ();
            });
            doneItem = new UIBarButtonItem (UIBarButtonSystemItem.Done, HandleDone);
            // iOS 13 and later use a system symbol for the settings button; older systems use a
            // bundled gear image.
            if (UIDevice.CurrentDevice.CheckSystemVersion(13, 0)) {
                workspaceButton = new UIBarButtonItem (UIImage.GetSystemImage ("ellipsis.circle"), UIBarButtonItemStyle.Plain, (s, e) => ShowWorkspaceInspector (s as NSObject)) {
                    AccessibilityLabel = "Settings",
                };
            }
            else {
                workspaceButton = new UIBarButtonItem (UIImage.FromBundle ("Gear"), UIBarButtonItemStyle.Plain, (s, e) => ShowWorkspaceInspector (s as NSObject)) {
                    AccessibilityLabel = "Settings",
                };
            }
            // Sets the first enabled state and accessibility labels from the circuit's undo
            // history.
            UpdateUndoAndRedoButtons ();
        }

        /// <summary>
        /// Picks the bar buttons for the current edit mode. Schematic-only shows a lock and no add
        /// button, single-circuit drops the hammer button, and every other mode shows done, hammer
        /// (switch to physical) and settings on the left, with undo, redo and add on the right.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateEditModeUI ()
        {
            var mode = workspace.EditMode;
            if (mode.IsSchematicOnly) {
                NavigationItem.LeftBarButtonItems = new[] { doneItem, workspaceButton, lockItem };
                NavigationItem.RightBarButtonItems = new [] { undoButton, redoButton, };
            }
            else if (mode.IsSingleCircuitOnly) {
                NavigationItem.LeftBarButtonItems = new[] { doneItem, workspaceButton, };
                NavigationItem.RightBarButtonItems = new [] { undoButton, redoButton, addButton };
            }
            else {
                NavigationItem.LeftBarButtonItems = new[] { doneItem, assembleItem, workspaceButton, };
                NavigationItem.RightBarButtonItems = new [] { undoButton, redoButton, addButton };
            }
        }

        public override bool CanBecomeFirstResponder => true;

        /// <summary>
        /// Adds two textured tubes that enclose the world as sky and stars, a directional "sun"
        /// that always faces the camera, several lights attached to the camera, and gravity along
        /// X. RendererDelegate later finds the sun and sky by their names "LedSun" and "sky", so
        /// renaming them breaks the sky updates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InitializeScene ()
        {
            // Scene units are millimetres, so 400 meters is 400000 units.
            var height = (float)(400000 * Global.mm); // 400 meters

            // A hollow tube with inner radius height and a wall one percent thick, drawn from both
            // sides with constant lighting so it looks the same from any angle. The X scale of -1
            // mirrors it, and the texture is repeated ten times around the tube.
            var sky = new SCNNode {
                Geometry = new SCNTube {
                    InnerRadius = height,
                    OuterRadius = height * 1.01f,
                    Height = height,
                    RadialSegmentCount = 48,
                    HeightSegmentCount = 1,

                    FirstMaterial = new SCNMaterial {
                        Multiply = {
                            Contents = UIImage.FromBundle("clouds.jpg"),
                            ContentsTransform = SCNMatrix4.Scale(10, 1, 1),
                        },
                        DoubleSided = true,
                        LightingModelName = SCNLightingModel.Constant,
                    },
                },
                Name = "sky",
                CastsShadow = false,
                Scale = new SCNVector3(-1, 1, 1),
            };
            scene.RootNode.AddChildNode(sky);

            // Sits just inside the sky tube, with an inner radius 0.1 smaller, and is turned π/5
            // (36 degrees) about Y so its texture seam does not line up with the sky's. It shares
            // the name "sky", so a non-recursive FindChildNode("sky") returns whichever match
            // SceneKit finds first.
            var stars = new SCNNode {
                Geometry = new SCNTube {
                    InnerRadius = height - 0.1f,
                    OuterRadius = height,
                    Height = height,
                    RadialSegmentCount = 48,
                    HeightSegmentCount = 1,

                    FirstMaterial = new SCNMaterial {
                        Multiply = {
                            Contents = UIImage.FromBundle("stars.jpg"),
                        },
                        DoubleSided = true,
                        LightingModelName = SCNLightingModel.Constant,
                    },
                },
                Name = "sky",
                CastsShadow = false,
                EulerAngles = new SCNVector3 (0, (float)Math.PI / 5.0f, 0)
            };
            scene.RootNode.AddChildNode(stars);

            var light = SCNNode.Create ();
            // Intensity 0.45 × 2000 = 900; deferred shadows use a half-transparent black shadow
            // colour.
            light.Light = new SCNLight {
                LightType = SCNLightType.Directional,

                Intensity = 0.45f * 2000,

                ShadowMode = SCNShadowMode.Deferred,
                ShadowColor = UIColor.FromWhiteAlpha (0, 0.5f),
            };
            light.Name = "LedSun";
            scene.RootNode.AddChildNode (light);
            // The look-at constraint keeps the sun aimed at the camera node wherever the camera
            // moves.
            light.Constraints = new [] {
                SCNLookAtConstraint.Create (camNode),
            };

            // 0.25 × 2000 = 500. It is also subtracted from the reflected-light setting below, so
            // the two ambient lights together come to at least 500.
            var ledAmbientLight = 0.25f * 2000;
            var ambient = SCNNode.Create ();
            ambient.Light = new SCNLight {
                LightType = SCNLightType.Ambient,
                Intensity = ledAmbientLight,
            };
            ambient.Name = "LedAmbient";
            // Attached to the camera, so the ambient contribution moves with the viewpoint.
            camNode.AddChildNode (ambient);

            var spot = SCNNode.Create ();
            spot.Light = new SCNLight {
                LightType = SCNLightType.Spot,
                Intensity = 1.0f * 2000,
            };
            spot.Position = new SCNVector3 (0, 0, 0);
            spot.Name = "headlampSpot";
            // A spot light at intensity 2000 on the headlamp node, shining wherever the headlamp
            // points.
            headlampNode.AddChildNode (spot);

            var cyclistAmbient = SCNNode.Create();
            // Adds the rest of the reflected light above the 500 already given. For example, a
            // setting of 800 gives 300 here, and any setting of 500 or less gives 0, because
            // Math.Max never lets it go negative.
            cyclistAmbient.Light = new SCNLight {
                LightType = SCNLightType.Ambient,
                Intensity = (nfloat)Math.Max (0, Settings.CyclistReflectedLight - ledAmbientLight),
            };
            cyclistAmbient.Name = "CyclistAmbient";
            camNode.AddChildNode (cyclistAmbient);

            //
            // Create the scene physics
            //
            scene.PhysicsWorld.Gravity = new SCNVector3((float)(Settings.Gravity * 1000 * Global.mm), 0, 0); // Gotta convert to world space
        }

        /// <summary>
        /// Reacts to workspace property changes by name; only EditMode is handled, and animated is
        /// not used in any case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateWorkspace (string propertyName, bool animated)
        {
            switch (propertyName) {
                case nameof (Model.Workspace.EditMode):
                    UpdateEditModeUI ();
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async void ViewDidLoad()
        {
            // Applies the shared appearance before base.ViewDidLoad, so views made during loading
            // already get it.
            Circuit2.UI.Appearance.ApplyStatic ();

            base.ViewDidLoad();

            // Subscribed before the manual call below, so later edit mode changes and the first
            // set-up both go through UpdateWorkspace.
            workspace.PropertyChanged += (sender, e) => UpdateWorkspace(e.PropertyName, false);
            UpdateWorkspace(nameof (Model.Workspace.EditMode), false);

            //
            // Make the scene
            //
            InitializeScene();

            // In AR, the session uses gravity-aligned world tracking with light estimation and
            // plane detection. Devices that support user face tracking detect horizontal planes
            // only; others detect both horizontal and vertical planes.
            if (isAR)
            {
                ARConfiguration config;

                if (ARWorldTrackingConfiguration.SupportsUserFaceTracking)
                {
                    config = new ARWorldTrackingConfiguration
                    {
                        WorldAlignment = ARWorldAlignment.Gravity,
                        LightEstimationEnabled = true,
                        AutoFocusEnabled = true,
                        PlaneDetection = ARPlaneDetection.Horizontal,
                    };
                }
                else
                {
                    config = new ARWorldTrackingConfiguration
                    {
                        WorldAlignment = ARWorldAlignment.Gravity,
                        LightEstimationEnabled = true,
                        AutoFocusEnabled = true,
                        PlaneDetection = ARPlaneDetection.Horizontal | ARPlaneDetection.Vertical,
                    };
                }

                //
                // Put this last to see command line errors
                //
                var arView = new AREditorSceneView () {
                    Delegate = new ARDelegate (),
                    Scene = scene,
                    DebugOptions = ARSCNDebugOptions.ShowWorldOrigin,
                    GestureRecognizers = new UIGestureRecognizer[0],
                    Frame = View.Frame,
                    AutoresizingMask = UIViewAutoresizing.FlexibleDimensions,
                };
                // The view holds the controller weakly, so forwarding touches does not keep the
                // controller alive; ResetTracking here clears any tracking state from before.
                arView.ControllerRef = new WeakReference<EditorViewController> (this);
                arView.Session.Run (config, ARSessionRunOptions.ResetTracking);
                sceneView = arView;

                //
                // We use our own AR coaching
                //
                var arCoachingView = new ARCoachingOverlayView {
                    Session = arView.Session,
                    GoalType = ARCoachingGoal.AnyPlane,
                    ActivatesAutomatically = true,
                    Hidden = true,
                    Delegate = new ARCoachingOverlayDelegate (this),
                };
                // A temporary size for the AR case; ViewDidLayoutSubviews replaces it with a frame
                // based on the view's bounds on every layout pass.
                powerViewFrame = new CGRect (0, 0, 200, 200);
                arView.AddSubview (arCoachingView);
                coachingOverlay = arCoachingView;
            }
            else
            {
                // The non-AR view shows physics shapes for debugging, and its renderer delegate
                // drives the per-frame update and simulation through a weak reference back to this
                // controller.
                var scene3dView = new SceneView3D () {
                    Scene = scene,
                    DebugOptions = SCNDebugOptions.ShowPhysicsShapes,
                    SceneRendererDelegate = new RendererDelegate {
                        Controller = new WeakReference<EditorViewController> (this),
                    },
                    GestureRecognizers = new UIGestureRecognizer[0],
                    Frame = View.Frame,
                    AutoresizingMask = UIViewAutoresizing.FlexibleDimensions,
                };
                sceneView = scene3dView;
            }
            // Both scene views are asked for 60 frames per second; RendererDelegate's update times
            // follow the frames actually drawn.
            sceneView.PreferredFramesPerSecond = 60;

            // Sizes the coaching overlay to the AR view; it returns at once in the non-AR case,
            // where coachingOverlay is null.
            SetupARCoachingOverlay ();

            // Use our own drag and drop
            dropDel = new EditorDropDelegate (this);
            // A UIDropInteraction needs a delegate; here it holds only a weak reference to the
            // controller.
            sceneView.AddInteraction (new UIDropInteraction (dropDel));

            View.AddSubview(sceneView);

            // On iOS 13 and later, the switch is visible, starts on, and starts or stops the
            // circuit simulation directly; the segmented control is set up but left hidden. Older
            // systems hide both.
            if (UIDevice.CurrentDevice.CheckSystemVersion (13, 0)) {
                simModeSegments.BackgroundColor = UI.Appearance.FunctionalBackgroundColor.ColorWithAlpha (0.7f);
                simModeSegments.SelectedSegmentIndex = 0;
                simModeSegments.Hidden = true;

                simModeSwitch.BackgroundColor = UI.Appearance.FunctionalBackgroundColor.ColorWithAlpha (0.7f);
                simModeSwitch.On = true;
                simModeSwitch.Hidden = false;
                simModeSwitch.ValueChanged += (s, e) => Circuit.IsSimulating = simModeSwitch.On;
            }
            else {
                simModeSegments.Hidden = true;
                simModeSwitch.Hidden = true;
            }
            View.AddSubview (simModeSegments);
            View.AddSubview (simModeSwitch);

            var selHand = new UI.SelectionHandView ();

            // A second SceneController over the same nodes, this one bound to the live scene view,
            // selection hand and headlamp. Every other member of this file that uses
            // sceneController uses this instance.
            sceneController = new UI.SceneController (rootNode, groundNode, editNode) {
                SceneView = sceneView,
                SelectionHandView = selHand,
                HeadlampNode = headlampNode,
                EditorViewController = this,
                Debug = debug,
            };
            var selectionView = new UI.SelectionDogView {
                SelectionHandView = selHand,
            };
            View.AddSubview (selectionView);

            // The selection view and the hand view both point at the same scene controller so
            // their state stays in step.
            selectionView.SceneController = sceneController;
            selHand.SceneController = sceneController;

            // Each physics contact plays a heavy haptic tap and may end a drag; see
            // HandleDragContact.
            scene.PhysicsWorld.DidBeginContact += PhysicsWorld_DidBeginContact;

            // Start simple

            BindCircuit(Circuit);

            // Awaited after the UI is built, so the view appears without waiting for the document
            // URL; a null result is ignored by RememberUrl.
            if (initialDocUrl != null)
                RememberUrl(await initialDocUrl);

            // Sound effects load last, after the scene and document set-up.
            Circuit2.UI.SoundEffects.Load ();
        }

        /// <summary>
        /// Loads the "Main" storyboard on a thread-pool thread so later use of it finds it already
        /// read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Preload ()
        {
            Task.Run (delegate {
                UIStoryboard.FromName ("Main", null);
            });
        }

        /// <summary>
        /// Resets the per-frame state, starts the simulation to match the switch, and starts two
        /// one-shot hint timers. Each timer shows its hint only if the selection hand is visible
        /// and the user has already learned the circuit touches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ViewWillAppear (bool animated)
        {
            base.ViewWillAppear (animated);

            // Clearing updateControllers drops touch controllers left over from an earlier
            // appearance, so the renderer never simulates a stale drag.
            rendererTime = 0;
            updateControllers = new TouchController[0];
            workspace.Circuit.IsSimulating = simModeSwitch.On;

            kbdShowSub = UIKeyboard.Notifications.ObserveWillShow (HandleKeyboardWillShow);
            kbdHideSub = UIKeyboard.Notifications.ObserveWillHide (HandleKeyboardWillHide);

            Model.Workspace.InspectorHintTimer = NSTimer.CreateScheduledTimer (UI.Settings.InspectorHintDelay, delegate {
                if (!sceneController.SelectionHandView.Hidden && UI.Settings.LearnedCircuitTouches) {
                    sceneController.IsInspectorHintVisible = true;
                }
            });
            Model.Workspace.SimHintTimer = NSTimer.CreateScheduledTimer (UI.Settings.SimHintDelay, delegate {
                if (!sceneController.SelectionHandView.Hidden && UI.Settings.LearnedCircuitTouches) {
                    sceneController.SelectionHandView.IsSimHintVisible = true;
                }
            });

            // Refreshes the scene controller once all of the state above is in place.
            sceneController.Update ();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ViewDidAppear (bool animated)
        {
            base.ViewDidAppear (animated);
            ResumeAR ();
        }

        /// <summary>
        /// Stops the simulation and tears down what ViewWillAppear set up; the timers are
        /// invalidated without a null check, so this relies on ViewWillAppear having run first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ViewWillDisappear (bool animated)
        {
            base.ViewWillDisappear (animated);

            workspace.Circuit.IsSimulating = false;

            kbdShowSub?.Dispose ();
            kbdShowSub = null;
            kbdHideSub?.Dispose ();
            kbdHideSub = null;

            Model.Workspace.InspectorHintTimer.Invalidate ();
            Model.Workspace.InspectorHintTimer = null;

            Model.Workspace.SimHintTimer.Invalidate ();
            Model.Workspace.SimHintTimer = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ViewDidDisappear (bool animated)
        {
            base.ViewDidDisappear (animated);
            PauseAR ();
        }

        /// <summary>
        /// On a memory warning, the shared node cache is released; RendererDelegate.Update also
        /// does this every 30 seconds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DidReceiveMemoryWarning ()
        {
            base.DidReceiveMemoryWarning ();
            UI.SceneController.ReleaseCachedNodes ();
        }

        /// <summary>
        /// Cached at each layout pass; UpdatePresentedEditorConstraint reads the height when it
        /// places the partial-screen editor.
        /// </summary>
        public CGRect ViewBounds {
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
        }

        public CGRect SafeViewBounds {
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
        }

        readonly double minScreenBounds;

        CGRect simModeFrame;
        CGRect powerViewFrame;

        /// <summary>
        /// Places the power view at the bottom-left corner and the simulation switch at the
        /// top-right. For example, with a width of 1024 on iOS 13, simModeFrame spans x 754–974, so
        /// the 50-point-wide switch runs from 974 to 1024. On older systems the frame spans
        /// 904–1024 and the switch lands just off-screen, where it is hidden anyway.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ViewDidLayoutSubviews ()
        {
            base.ViewDidLayoutSubviews ();
            ViewBounds = View.Bounds;
            SafeViewBounds = View.SafeAreaLayoutGuide.LayoutFrame;
            powerViewFrame = new CGRect (0, (float)(ViewBounds.Height - UI.Settings.PowerViewHeight), (float)UI.Settings.PowerViewWidth, (float)UI.Settings.PowerViewHeight);
            infoView.Frame = powerViewFrame;
            if (UIDevice.CurrentDevice.CheckSystemVersion (13, 0)) {
                simModeFrame = new CGRect (ViewBounds.Width - 220 - 50, 5, 220, 32);
            }
            else {
                simModeFrame = new CGRect (ViewBounds.Width - 120, 5, 120, 32);
            }
            simModeSwitch.Frame = new CGRect (simModeFrame.Right, simModeFrame.Y, 50, simModeFrame.Height);
        }

        public override bool PrefersHomeIndicatorAutoHidden => true;

		/// <summary>
		/// Becomes true after the first Done press; HandleDone offers to save only on a later
		/// press.
		/// </summary>
		bool done = false;
		/// <summary>
		/// The NSUserDefaults key under which RememberUrl stores the open document's bookmark;
		/// HandleDone checks it, and ForgetUrl removes it.
		/// </summary>
		public const string OpenedUrlBookmarkDataKey = "OpenedUrlBookmarkData";

        /// <summary>
        /// Set only once BindCircuit's wait has finished, so an UnbindCircuit call before that does
        /// nothing.
        /// </summary>
        bool circuitWasBound;

		[MethodImpl(MethodImplOptions.NoInlining)]
		async void HandleDone (object sender, EventArgs e)
		{
            if (UIDevice.CurrentDevice.CheckSystemVersion(13, 0)) {
                if (workspace.EditMode.IsMultiLevel) {
                    var ac = UIAlertController.Create ("Pick Mode",
                        "Would you like to switch to physical and connect components with 3D wires?",
                        UIAlertControllerStyle.ActionSheet);
                    // Action sheets need an anchor on iPad, where PopoverPresentationController is
                    // non-null; there, the sheet is anchored on the Done button.
                    if (ac.PopoverPresentationController != null)
                        ac.PopoverPresentationController.BarButtonItem = sender as UIBarButtonItem;
                    // The TaskCompletionSource turns the action sheet into something to await;
                    // TrySetResult means a second result is ignored.
                    var picked = new TaskCompletionSource<bool> ();
                    ac.AddAction(UIAlertAction.Create("Physical", UIAlertActionStyle.Default, _ => {
                        workspace.EditMode = Elements.EditMode.Physical;
                        picked.TrySetResult (true);
                    }));
                    ac.AddAction(UIAlertAction.Create("No Wires", UIAlertActionStyle.Default, _ => {
                        sender = null;
                        picked.TrySetResult (false);
                    }));
                    ac.AddAction(UIAlertAction.Create("Cancel", UIAlertActionStyle.Cancel, _ => {
                        //
                        // Clears sender, effectively cancelling
                        //
                        sender = null;
                        picked.TrySetResult (false);
                    }));
                    PresentViewController(ac, true, null);
                    // ConfigureAwait(true) resumes on the UI context, so the UIKit calls that
                    // follow run on the main thread.
                    await picked.Task.ConfigureAwait (true);
                }
                else if (workspace.EditMode == Elements.EditMode.Physical) {
                    var ac = UIAlertController.Create ("Pick Mode",
                        "Would you like to switch to schematic and simplify wires?",
                        UIAlertControllerStyle.ActionSheet);
                    if (ac.PopoverPresentationController != null)
                        ac.PopoverPresentationController.BarButtonItem = sender as UIBarButtonItem;
                    var picked = new TaskCompletionSource<bool> ();
                    ac.AddAction(UIAlertAction.Create("Schematic", UIAlertActionStyle.Default, _ => {
                        workspace.EditMode = Elements.EditMode.Schematic;
                        picked.TrySetResult (true);
                    }));
                    ac.AddAction(UIAlertAction.Create("No Wires", UIAlertActionStyle.Default, _ => {
                        sender = null;
                        picked.TrySetResult (false);
                    }));
                    ac.AddAction(UIAlertAction.Create("Cancel", UIAlertActionStyle.Cancel, _ => {
                        //
                        // Clears sender, effectively cancelling
                        //
                        sender = null;
                        picked.TrySetResult (false);
                    }));
                    PresentViewController(ac, true, null);
                    await picked.Task.ConfigureAwait (true);
                }
            }
            if (sender is null) {
                //
                // This happens in the cancel case above
                //
                return;
            }

            //
            // First make a change
            // 
            var wasEmpty = Circuit.IsEmpty ();
            workspace.DoneEditing ();
			// Shows the save picker only when the circuit was empty before, Done has been pressed
			// before, and no bookmark is stored. On the very first press, done is still false, so
			// the editor is always dismissed.
			if (wasEmpty && done && NSUserDefaults.StandardUserDefaults.ValueForKey (new NSString (OpenedUrlBookmarkDataKey)) == null) {
                AlertResult ("Save", async delegate {
                    var r = await UI.DocumentAccessViewController.PickSaveLocation (this, workspace, "Circuit");
                    // The picked location is stored as a bookmark, so later Done presses skip the
                    // save prompt.
                    RememberUrl (r.Url);
                });
			}
			else {
                DismissViewController (true, null);
			}
			done = true;
		}

        /// <summary>
        /// Waits until the scene controller is not busy before subscribing to circuit actions and
        /// property changes. The method is async void, so its caller carries on at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        async void BindCircuit (Elements.Circuit circuit)
        {
            await sceneController.WaitUntilNotBusy ();
            Circuit.ActionPerformed += UpdateView;
            Circuit.PropertyChanged += Circuit_PropertyChanged;
            circuitWasBound = true;
        }

        /// <summary>
        /// Removes the handlers only if BindCircuit finished subscribing, so calling it twice or
        /// early is harmless.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		void UnbindCircuit (Elements.Circuit circuit)
		{
            if (circuitWasBound) {
                circuit.ActionPerformed -= UpdateView;
                circuit.PropertyChanged -= Circuit_PropertyChanged;
                circuitWasBound = false;
            }
		}

		/// <summary>
		/// Stores a minimal bookmark of the URL in user defaults, replacing any earlier one; a null
		/// URL leaves the stored value unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void RememberUrl (NSUrl url)
		{
            if (url == null)
                return;

            var d = url.CreateBookmarkData (NSUrlBookmarkCreationOptions.MinimalBookmark, null, null, out var error);
            // If the bookmark cannot be made, the error is only logged and the old stored value
            // stays.
            if (d != null) {
                NSUserDefaults.StandardUserDefaults.SetValueForKey (d, new NSString (OpenedUrlBookmarkDataKey));
            }
            else {
                Debug.WriteLine ("FAILED_TO_STORE_BOOKMARK_DATA");
            }
        }

		/// <summary>
		/// Clears the workspace URL and the stored bookmark, so HandleDone's save check sees no
		/// document again.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void ForgetUrl ()
		{
            workspace.Url = null;
			NSUserDefaults.StandardUserDefaults.RemoveObject (new NSString (OpenedUrlBookmarkDataKey));
        }

        /// <summary>
        /// The switch, the selection hand's button and the power readout show whether the circuit
        /// simulates.
        /// </summary>
        void Circuit_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names are ignored; only this one updates the switch, the hand's
            // button and the power view.
            if (e.PropertyName != "SimulationStopped")
                return;
            simModeSwitch.On = Circuit.IsSimulating;
            sceneController.SelectionHandView.UpdateSimButton ();
            if (Circuit.IsSimulating) {
                infoView.Circuit = Circuit;
                // AddSubview on a view that is already shown moves it to the front, so starting
                // twice does not add a second copy.
                View.AddSubview (infoView);
                infoView.Start ();
            }
            else if (infoView.Superview != null) {
                infoView.Stop ();
                infoView.RemoveFromSuperview ();
            }
        }

        /// <summary>
        /// Both document events just refresh the undo and redo buttons; the circuit arguments are
        /// not used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Document_CircuitChanged (Elements.Circuit arg1, Elements.Circuit arg2)
        {
            UpdateUndoAndRedoButtons();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Document_UndoStateChanged (object sender, EventArgs e)
        {
            UpdateUndoAndRedoButtons();
        }

		/// <summary>
		/// Handles the undo set tool action triggered by the UI.
		/// </summary>
		/// <param name="sender">Sender.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Export ("undo:")]
		void HandleUndo (NSObject sender)
		{
            // The undo runs while the scene controller's editing lock is held; the using block
            // releases the lock even if Undo throws. The debug overlay is redrawn so it shows the
            // undone state.
            if (Circuit.CanUndo) {
                using (sceneController.EditingLock ()) {
                    Circuit.Undo ();
                    debugView?.SetNeedsDisplay ();
                }
            }
		}

		/// <summary>
		/// Handles the redo set tool action triggered by the UI.
		/// </summary>
		/// <param name="sender">Sender.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Export ("redo:")]
		void HandleRedo (NSObject sender)
		{
            // Works like HandleUndo, for redo.
            if (Circuit.CanRedo) {
                using (sceneController.EditingLock ()) {
                    Circuit.Redo ();
                    debugView?.SetNeedsDisplay ();
                }
            }
		}

        /// <summary>
        /// Switches to perspective projection before setting the transform, so a camera left
        /// orthographic elsewhere is reset. The reason string is only traced while debug is on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCameraTransform(SCNMatrix4 worldTransform, string why)
        {
            if (debug) {
                Trace.WriteLine(why);
            }
            camNode.Camera.UsesOrthographicProjection = false;
            camNode.Transform = worldTransform;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCameraPosition(SCNVector3 worldPosition)
        {
            camNode.Camera.UsesOrthographicProjection = false;
            camNode.Position = worldPosition;
        }

        /// <summary>
        /// Sets the camera's focus to the nearest non-ground surface along the headlamp's
        /// direction. It casts a ray 10000 units long from the camera and keeps the smallest
        /// distance to any hit. All camera changes here animate over the scene camera update
        /// interval, and the previous animation duration is restored at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateFucusDistance(bool animated)
        {
            //
            // Compute the distance
            //
            var cameraWorldTransform = camNode.WorldTransform;
            var headlampWorldTransform = headlampNode.WorldTransform;
            var cameraPos = cameraWorldTransform.Column3.Xyz;
            // Column2 is the headlamp's Z axis in world space; negating and normalizing it gives
            // the unit direction of the ray.
            var headlampDir = SCNVector3.Normalize (headlampWorldTransform.Column2.Xyz * -1);

            var dr = SCNTransaction.AnimationDuration;
            SCNTransaction.AnimationDuration = UI.Settings.SceneCameraUpdateInterval;

            float? distance = null;
            var results = scene.RootNode.HitTestWithSegment(cameraPos, cameraPos + headlampDir * 10000,
                new SCNHitTestOptions { BackFaceCulling = false });

            for (var i = 0; i < results.Length; i++)
            {
                var r = results[i];
                // The ground and its direct children are skipped, so the camera focuses on parts,
                // not the floor; deeper descendants of the ground still count.
                if (r.Node == groundNode || r.Node.ParentNode == groundNode)
                    continue;
                var localPos = r.WorldCoordinates;
                var d = (localPos - cameraPos).Length;
                // A nullable minimum: the first hit sets distance, and later hits replace it only
                // if closer.
                if (distance == null || d < distance) {
                    distance = d;
                }
            }

            // A float is unequal to itself only when it is NaN, so this logs a focal length that
            // has become NaN.
            if (camera.FocalLength != camera.FocalLength) {
                Debug.WriteLine("FOCAL_LENGTH_PROBLEM: " + camera.FocalLength);
            }

            // With no hit: if the focus distance is not NaN, an animated update grows it by 5%
            // capped at 2400 (1000 becomes 1050, and 2400 stays 2400), while a non-animated update
            // sets 1000. A NaN distance is also set to 1000. The focal length then drops to 5 for
            // a wide view.
            if (distance == null)
            {
                camera.FocusDistance = (nfloat)(
                    camera.FocusDistance == camera.FocusDistance ?
                    (animated ? Math.Min(20 * 120, camera.FocusDistance * 1.05) : 1000) :
                    1000);
                camera.FocalLength = 5f;
                camera.FStop = workspace.ViewFStop;
            }
            else
            {
                camera.FocusDistance = distance.Value;
                camera.FocalLength = Settings.SceneCameraFocalLength;
                camera.FStop = workspace.ViewFStop;
            }

            
            debugView?.SetNeedsDisplay ();
            SCNTransaction.AnimationDuration = dr;
        }

        /// <summary>
        /// Runs the action. A synchronous exception is passed to AlertResult as a faulted task, so
        /// it shows the same error alert as an asynchronous failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Safely (string actionTitle, Action action)
        {
            try {
                action ();
            }
            catch (Exception ex) {
                AlertResult (actionTitle, () => Task.FromException (ex));
            }
        }

        /// <summary>
        /// Shows a message-only alert while the action runs, then dismisses it whether or not the
        /// action failed. A failure becomes an error alert reading "&lt;message&gt; while trying to
        /// &lt;title&gt;". Because async void is used, callers do not wait for the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async void AlertResult (string title, Func<Task> action)
        {
            var ac = new UIAlertController {
                Message = title,
            };
            await PresentViewControllerAsync (ac, animated: true);
            Exception finalException = null;
            try {
                await action ();
            }
            catch (Exception ex) {
                finalException = ex;
            }
            finally {
                // The progress alert must be gone before ShowError runs, because ShowError
                // presents nothing while another controller is shown.
                await ac.DismissViewControllerAsync (animated: false);
            }
            if (finalException != null) {
                ShowError ($"{finalException.Message} while trying to {title}");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ShowError (string message)
        {
            Debug.WriteLine("ERROR: " + message);
            var errorAlert = UIAlertController.Create ("Error", message, UIAlertControllerStyle.Alert);
            errorAlert.AddAction (UIAlertAction.Create ("OK", UIAlertActionStyle.Default, null));
            // The error is always written to the debug log, but the alert appears only if no other
            // view controller is currently presented.
            if (PresentedViewController == null) {
                PresentViewController (errorAlert, true, null);
            }
        }

        DebugView debugView;
        double lastViewBarrierTime;

        /// <summary>
        /// Adds a full-size overlay that does not take touches; a second call does nothing while
        /// one is already shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ShowDebug()
        {
            if (debugView != null) return;
            debugView = new DebugView {
                Frame = View.Frame,
                UserInteractionEnabled = false,
                AutoresizingMask = UIViewAutoresizing.FlexibleDimensions,
            };
            View.AddSubview (debugView);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void HideDebug()
        {
            if (debugView == null) return;
            debugView.RemoveFromSuperview ();
            debugView = null;
        }

        /// <summary>
        /// Makes sure the overlay exists before giving it the drawing, then asks it to redraw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ShowDebugDrawing(NGraphics.IDrawable drawing)
        {
            ShowDebug();
            debugView.Drawing = drawing;
            debugView.SetNeedsDisplay();
        }

        /// <summary>
        /// Not used anywhere in this file.
        /// </summary>
        readonly Collection<SCNNode> viewBarriers = new Collection<SCNNode> ();

        /// <summary>
        /// Seconds between sky updates in RendererDelegate.Update; at 300, the sky is updated every
        /// five minutes of render time.
        /// </summary>
        const double updateSkyInterval = 300.0;

        double lastClearCachesTime = 0;

        /// <summary>
        /// Seconds between releases of the shared node cache in the render loop.
        /// </summary>
        const double clearCacheInterval = 30.0;

        /// <summary>
        /// Set when the circuit changes shape; the render loop clears it at most once every
        /// checkFocusAnimationDuration seconds and then refocuses.
        /// </summary>
        bool needsCheckFocus = false;

        const double checkFocusAnimationDuration = 0.5;
        
        double lastCheckFocusTime = 0;

        double lastUpdateSkyTime = 0;

        Stopwatch updateStopwatch;

        /// <summary>
        /// Adds the elements in one batch, spaced along X and each turned by a random yaw. For
        /// example, with a spacing of 50 and a start of (0,0,0), the first three go at x = 0, 50
        /// and 100. Elements without a parent node are still added to the circuit but are not moved
        /// or turned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void AddPositionedElements (Elements.Element[] elements, SCNVector3 pos, Random rand)
        {
            var spacing = UI.Settings.ElementSeparationDistance;
            // The defer lock groups every Add into one change of the parts list, released when the
            // block ends.
            using (Circuit.Parts.DeferChangeLock ()) {
                for (var j = 0; j < elements.Length; ++j) {
                    var m = elements[j];
                    m.InitializeWithProperties (false);
                    if (m.ParentNode != null) {
                        m.ParentNode.Position = pos + SCNVector3.UnitX * spacing * j;
                        // NextDouble() - 0.5 lies in [-0.5, 0.5), so the added yaw lies in [-500,
                        // 500).
                        m.ParentNode.EulerAngles += new SCNVector3 (0, (float)(rand.NextDouble () - 0.5) * 1000,
                            0);
                        m.IsActive = true;
                        m.ConvertToPhysicalIfNeeded (Elements.EditMode.SchematicOnly);
                    }
                    Circuit.Add (m);
                }
            }
        }

        /// <summary>
        /// Runs after each circuit action. Each scene manifest container has its scene view cleared
        /// and then set again. Then any action other than Move redraws the debug overlay, and any
        /// action that is neither Move nor InfoChange also asks for a focus check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateView (object sender, EventArgs e)
        {
            foreach (var sm in Circuit.Containers) {
                if (sm is Elements.SceneManifest sm2) {
                    sm2.SceneView = null;
                    sm2.SceneView = SceneView;
                }
            }
            var uainfo = e as Elements.CircuitChangedEventArgs;
            if (uainfo != null && uainfo.Action != Elements.CircuitChangeAction.Move) {
                debugView?.SetNeedsDisplay ();
                if (uainfo.Action != Elements.CircuitChangeAction.InfoChange) {
                    needsCheckFocus = true;
                }               
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelectionChanged ()
        {
            sceneController.UpdateSelectionHandNode ();
        }

        /// <summary>
        /// Sets the focus flag, waits for the delay plus the 0.5-second animation time, and
        /// refocuses only if the render loop has not already handled the flag by then. For example,
        /// a delay of 1 s refocuses after 1.5 s.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async void SetNeedsFocus (TimeSpan delay)
        {
            needsCheckFocus = true;
            await Task.Delay (delay + TimeSpan.FromSeconds (checkFocusAnimationDuration));
            if (needsCheckFocus) {
                UpdateFucusDistance (animated: true);
            }
        }

        /// <summary>
        /// The time of the last renderer update; ViewWillAppear sets it back to zero.
        /// </summary>
        protected double rendererTime;

        /// <summary>
        /// Touch controllers currently taking part in the gesture, rebuilt by each touch handler
        /// from those whose handler returned true; the renderer reads this array on every frame.
        /// </summary>
        TouchController[] updateControllers;

        /// <summary>
        /// Cut, Delete, Duplicate and Paste change the circuit while the scene controller's editing
        /// lock is held; Copy and SelectAll only read or select, so they take no lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Cut (NSObject sender)
        {
            using (sceneController.EditingLock ()) {
                Circuit.CutSelection (UIPasteboard.General, Library.Load ());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Copy (NSObject sender)
        {
            Circuit.CopySelection(UIPasteboard.General, Library.Load());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Delete (NSObject sender)
        {
            using (sceneController.EditingLock ()) {
                Circuit.DeleteSelection ();
            }
        }

        /// <summary>
        /// Exported as the "duplicate:" action for menus and key commands; duplicates the current
        /// selection under the editing lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("duplicate:")]
        protected void Duplicate(NSObject sender)
        {
            using (sceneController.EditingLock ()) {
                Circuit.DuplicateSelection(Library.Load(), true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Paste (NSObject sender)
        {
            using (sceneController.EditingLock ()) {
                Circuit.PasteWithSelection (UIPasteboard.General, Library.Load ());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SelectAll (NSObject sender)
        {
            Circuit.SelectAll ();
        }

        /// <summary>
        /// LockEditing and UnlockEditing only set the workspace flag. ShowInspectorPopup and
        /// ShowWorkspaceInspector check that flag and do nothing while editing is locked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LockEditing ()
        {
            workspace.AllowsEdit = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnlockEditing ()
        {
            workspace.AllowsEdit = true;
        }

        /// <summary>
        /// Zooms to fit the whole circuit with animation, under the editing lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("viewAll:")]
        public void ViewAll (NSObject sender)
        {
            using (sceneController.EditingLock ()) {
                workspace.ZoomToFit (animated: true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("switchToSchematic:")]
        public void SwitchToSchematic (NSObject sender)
        {
            workspace.EditMode = Circuit2.Elements.EditMode.Schematic;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("switchToPhysical:")]
        public void SwitchToPhysical (NSObject sender)
        {
            workspace.EditMode = Circuit2.Elements.EditMode.Physical;
        }

        /// <summary>
        /// Shows an "Insert" alert while the shared library loads, then presents the library
        /// anchored on the sender if it is a bar button. The handler is removed before it is added,
        /// so repeated calls keep exactly one subscription.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("insertLibraryItem:")]
        public async void InsertLibraryItem (NSObject sender)
        {
            var ac = new UIAlertController() {
                Title = "Insert",
            };
            await PresentViewControllerAsync (ac, true);
            var library = await libraryUI.Value;
            await ac.DismissViewControllerAsync (true);
            library.PopoverPresentationController.BarButtonItem = sender as UIBarButtonItem;
            library.ItemSelected -= HandleLibraryItemSelected;
            library.ItemSelected += HandleLibraryItemSelected;
            PresentViewController (library, true, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("importCircuit:")]
        public void ImportCircuit (NSObject sender)
        {
            Import (FileFormats.Importer.CircuitImporters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("importImage:")]
        public void ImportImage (NSObject sender)
        {
            Import (FileFormats.Importer.ImageImporters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export("importGeometry:")]
        public void ImportGeometry(NSObject sender)
        {
            Import(FileFormats.Importer.GeometryImporters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export("importRobot:")]
        public void ImportRobot(NSObject sender)
        {
            Import(FileFormats.Importer.RobotImporters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export("importAnything:")]
        public void ImportAnything(NSObject sender)
        {
            Import(Circuit2.FileFormats.Importer.AllImporters);
        }

        /// <summary>
        /// Opens a document picker limited to the given importers' extensions. Each picked file is
        /// read whole, turned into elements by the importer that matches it, and added at the
        /// origin. A failure is shown as an error, and the remaining URLs are still processed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Import (FileFormats.Importer[] importers)
        {
            // Importer extensions carry a leading dot; it is trimmed for the picker's type list,
            // and Distinct removes repeats shared by several importers.
            var dps = new UIDocumentPickerViewController (importers.SelectMany (x => x.Extensions).Select (x => x.TrimStart ('.')).Distinct ().ToArray (), UIDocumentPickerMode.Import);
            if (importers.Length == 1) {
                // With a single importer, the title names its first type.
                dps.Title = "Open " + importers[0].Types[0];
            }

            dps.DidPickDocumentAtUrls += async (s, e) => {
                foreach (var url in e.Urls) {
                    //
                    // Support opening directories that contain the file and its media
                    //
                    Debug.WriteLine ($"IMPORTED: {url.Path}");
                    // Limits directory imports without known files to importers that are also
                    // circuit importers.
                    var type = FileFormats.Importer.CircuitImporters;
                    // A picked directory that lacks document.xml and holds no known extension is
                    // read whole by the first circuit importer offered; otherwise each file goes
                    // to the one importer matching its extension.
                    if (Directory.Exists(url.Path)) {
                        var dirFiles = Directory.EnumerateFiles (url.Path).ToArray();
                        var first = Path.Combine(url.Path, "document.xml");
                        if (dirFiles.Contains(first)) {
                        }
                        else {
                            bool found = false;
                            foreach (var dirFile in dirFiles) {
                                var ext = Path.GetExtension (dirFile).ToUpperInvariant ();
                                // The extension is upper-cased with its dot kept, and checked
                                // against every importer's extensions, not only the ones offered
                                // to the picker.
                                found = found || FileFormats.Importer.AllImporters.SelectMany(x => x.Extensions).Contains(ext);
                            }
                            if (!found) {
                                var importer = importers.FirstOrDefault(x => type.Contains (x));
                                try {
                                    var items = await importer.CreateElementsAsync (Circuit, Path.GetFileName (url.Path), File.ReadAllBytes (url.Path));
                                    AddPositionedElements (items.ToArray (), SCNVector3.Zero, new Random ());
                                }
                                catch (Exception ex) {
                                    ShowError ("Failed to open " + url.Path + ": " + ex.Message);
                                }
                            }
                            else {
                                foreach (var dirFile in dirFiles) {
                                    // Matches by whether the upper-cased file path ends with an
                                    // extension, so a file matches only if its importer lists the
                                    // extension in the same upper-case form.
                                    Func<IEnumerable<string>, bool> anyPath = paths => paths.Any(path => dirFile.ToUpperInvariant ().EndsWith(path, StringComparison.Ordinal));
                                    // The first importer whose extension ends the file's name reads it.
                                    var importer = importers.FirstOrDefault (x => anyPath(x.Extensions));
                                    if (importer != null) {
                                        try {
                                            var items = await importer.CreateElementsAsync (Circuit, Path.GetFileName (dirFile), File.ReadAllBytes (dirFile));
                                            AddPositionedElements (items.ToArray (), SCNVector3.Zero, new Random ());
                                        }
                                        catch (Exception ex) {
                                            ShowError ("Failed to open " + url.Path + ": " + ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else {
                        // A single file goes to the first offered importer whose extensions
                        // include its upper-cased extension, dot included; if none matches, the
                        // call below fails and is reported like any other import error.
                        var ext = Path.GetExtension (url.Path).ToUpperInvariant ();
                        var source = importers.FirstOrDefault (x => x.Extensions.Contains(ext));
                        try {
                            var items = await source.CreateElementsAsync (Circuit, Path.GetFileName (url.Path), File.ReadAllBytes (url.Path));
                            AddPositionedElements (items.ToArray (), SCNVector3.Zero, new Random ());
                        }
                        catch (Exception ex) {
                            ShowError ("Failed to open " + url.Path + ": " + ex.Message);
                        }
                    }
                }
                // Forces a collection after the batch of imports.
                GC.Collect ();
            };

            PresentViewController (dps, true, null);
        }

        /// <summary>
        /// Lists the import categories in an action sheet. Each choice calls the matching import
        /// method with the same sender. The sheet is anchored on the bar button only on iPad, where
        /// a sheet needs a popover anchor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("showImportTypeMenu:")]
        public void ShowImportTypeMenu (NSObject sender)
        {
            var ac = UIAlertController.Create ("Import Type", null, UIAlertControllerStyle.ActionSheet);
            if (UIDevice.CurrentDevice.UserInterfaceIdiom == UIUserInterfaceIdiom.Pad) {
                ac.PopoverPresentationController.BarButtonItem = sender as UIBarButtonItem;
            }
            var importAnything = UIAlertAction.Create ("All", UIAlertActionStyle.Default, _ => {
                ImportAnything(sender);
            });
            var importImage = UIAlertAction.Create ("Image", UIAlertActionStyle.Default, _ => {
                ImportImage (sender);
            });
            var importCircuit = UIAlertAction.Create ("Circuit", UIAlertActionStyle.Default, _ => {
                ImportCircuit (sender);
            });
            var importGeometry = UIAlertAction.Create ("Geometry", UIAlertActionStyle.Default, _ => {
                ImportGeometry (sender);
            });
            var importRobot = UIAlertAction.Create ("Robot", UIAlertActionStyle.Default, _ => {
                ImportRobot (sender);
            });
            var cancel = UIAlertAction.Create ("Cancel", UIAlertActionStyle.Cancel, _ => {
            });
            ac.AddAction (importAnything);
            ac.AddAction (importImage);
            ac.AddAction (importCircuit);
            ac.AddAction (importGeometry);
            ac.AddAction (importRobot);
            ac.AddAction (cancel);
            PresentViewController (ac, true, null);
        }

        /// <summary>
        /// The library's selection handler leads here; the workspace places the item relative to
        /// the ground node.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void AddLibraryItem (LibraryItem item, Elements.Element templateElement)
        {
            workspace.AddLibraryItem(item, templateElement, groundNode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleLibraryItemSelected (LibraryItem item, Elements.Element templateElement)
        {
            AddLibraryItem (item, templateElement);
        }

        /// <summary>
        /// Snapshots the scene with the ground hidden, saves the image as Untitled.jpg in the
        /// library folder, and puts the selected elements on the general pasteboard as a
        /// &lt;library name="Untitled"&gt; XML document, in circuit order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("saveAsTemplate:")]
        public void SaveAsTemplate (NSObject sender)
        {
            //
            // Create a snapshot
            //
            UIImage snapshot = null;
            var wasHidden = groundNode.Hidden;
            groundNode.Hidden = true;
            // The finally block brings back the ground's earlier visibility even if the snapshot
            // throws.
            try {
                snapshot = sceneView.Snapshot ();
            }
            finally {
                groundNode.Hidden = wasHidden;
            }

            //
            // Save as new template
            //
            // Save just enough data to be libraryable
            //
            var name = "Untitled";
            if (snapshot != null) {
                try {
                    var texData = snapshot.AsJPEG ();
                    var texName = name + ".jpg";
                    // Overwrites any Untitled.jpg already there; a failure to save is reported and
                    // does not stop the XML step below.
                    texData.Save (Path.Combine (Library.Directory.Path, texName), true, out var _);
                }
                catch (Exception ex) {
                    ex.Report ();
                }
            }
            var libFile = new XElement("library", new XAttribute("name", name),
                Circuit.SelectedElements.OrderBy (x => Circuit.IndexOf (x)).Select (x => x.Xml).ToArray());
            using (var ms = new MemoryStream ()) {
                libFile.Save (ms);
                var d = NSData.FromArray (ms.ToArray ());
                UIPasteboard.General.SetData (d, UTType.XML);
            }

            UpdateUndoAndRedoButtons ();
        }

        /// <summary>
        /// Updates the circuit once and records how long it took in seconds on the console, if one
        /// is attached to the update info. The stopwatch is created on first use and reused after
        /// that.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Update (ref Elements.Element.UpdateInfo info)
        {
            //
            // Update the scene
            //
            updateStopwatch = updateStopwatch ?? new Stopwatch ();
            updateStopwatch.Restart ();
            Circuit.Update (ref info);
            double t = updateStopwatch.Elapsed.TotalSeconds;
            if (info.Console != null) info.Console.HighFrequencyUpdateTime = t;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void PhysicsWorld_DidBeginContact (object sender, SCNPhysicsContactEventArgs e)
        {
            UI.Appearance.HeavyImpact.ImpactOccurred ();
            HandleDragContact (sender, e);
        }

        /// <summary>
        /// Ends the drag of every controller whose dragged element's node is one of the two bodies
        /// in the contact; the existing comment gives the effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleDragContact (object sender, SCNPhysicsContactEventArgs e)
        {
            // A dragged part that runs into another is put down where it touched it.
            foreach (var t in updateControllers.Where (x => x.IsDragging).ToArray ()) {
                var node = t.DraggedElement.Node;
                if (e.Contact.NodeA == node || e.Contact.NodeB == node) {
                    t.TouchesEnded (null);
                }
            }
        }

        /// <summary>
        /// Filled in by IntegrateWireHitTest: PortIndex is the touched part's index in the wire's
        /// Parts array, and IsNearPort says whether that part is something other than a connector
        /// or middle segment.
        /// </summary>
        public class WireHitResult
        {
            public Elements.Connection Wire;
            public int PortIndex;
            public bool IsNearPort;
            public float ViewDistance;
        }

        /// <summary>
        /// Refines a raw hit on a wire. It searches the wire between two points: the hit position
        /// scaled by 1/1.2 and by 1.2, each converted into the wire's own space. For a hit at
        /// (12,0,0), the search runs from (10,0,0) to (14.4,0,0) before conversion. Without a wire
        /// hit, the raw hit position and normal are returned unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IntegrateWireHitTest(WireHitResult wireHit, ref SCNHitTestResult nonGroundHit,
                                         ref Elements.Element hitElement, out SCNVector3 worldPos,
                                         out SCNVector3 worldNorm)
        {
            if (wireHit != null) {
                const float pad = 1.2f;
                var fh = wireHit.Wire.FindTouchedModel (wireHit.Wire.WorldToElement (nonGroundHit.WorldCoordinates * (1.0f / pad)), 
                    wireHit.Wire.WorldToElement (nonGroundHit.WorldCoordinates * pad));
                if (fh != null) {
                    // Touching a connector or the middle of a wire keeps the wire as the hit
                    // element and uses the found hit result; touching any other part makes that
                    // part the element and marks the hit as near a port.
                    if (fh.Item1 is Elements.Wire.Connector || fh.Item1 is Elements.Wire.Middle) {
                        nonGroundHit = fh.Item3;
                        hitElement = wireHit.Wire;
                        wireHit.IsNearPort = false;
                    }
                    else {
                        hitElement = fh.Item1;
                        wireHit.IsNearPort = true;
                    }
                    // Array.IndexOf gives -1 if the touched part is not in the wire's Parts array.
                    wireHit.PortIndex = Array.IndexOf(wireHit.Wire.Parts, fh.Item1);
                }
            }
            worldPos = nonGroundHit.WorldCoordinates;
            worldNorm = nonGroundHit.WorldNormal;
        }

        /// <summary>
        /// Registered under its own Objective-C name so the runtime can tell it apart from other
        /// renderer delegates. It holds the controller weakly, and each callback returns at once
        /// once the controller is gone.
        /// </summary>
        [Register("EditorRendererDelegate")]
        class RendererDelegate : SCNSceneRendererDelegate
        {
            public WeakReference<EditorViewController> Controller;
            /// <summary>
            /// frameCount and startTime set the zero point of the simulation clock; physErrors
            /// counts failures and forces the clock to restart after one.
            /// </summary>
            int frameCount = 0;
            double startTime = 0;
            int physErrors = 0;
            double lastCameraMoveTime;
            readonly Random renderRandom = new Random ();
            Elements.Element[] simPhysElms;

            /// <summary>
            /// Runs once per frame before physics. It sets the exposure offset, runs the focus, sky
            /// and cache chores when their intervals have passed, reports and resets after an
            /// error, and then prepares the scene for physics.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Update (ISCNSceneRenderer renderer, double timeInSeconds)
            {
                if (!Controller.TryGetTarget(out var controller))
                    return;

                renderer.PointOfView.Camera.ExposureOffset = -1f;

                // Refocuses at most once per 0.5 seconds even if changes keep setting
                // needsCheckFocus.
                if (controller.needsCheckFocus && controller.lastCheckFocusTime + checkFocusAnimationDuration < timeInSeconds) {
                    controller.needsCheckFocus = false;
                    controller.lastCheckFocusTime = timeInSeconds;
                    controller.UpdateFucusDistance(animated: true);
                }

                if (controller.lastUpdateSkyTime + updateSkyInterval < timeInSeconds) {
                    controller.lastUpdateSkyTime = timeInSeconds;
                    var sun = controller.rootNode.FindChildNode("LedSun", recursively: false);
                    if (sun != null) {
                        // The sun's Y angle is turned from radians into degrees: Y / 2π × 360, so
                        // Y = π/2 gives 90.
                        controller.Circuit.UpdateSky (controller.rootNode.FindChildNode("sky", recursively: false), (float)((sun.EulerAngles.Y / (Math.PI * 2.0)) * 360));
                    }
                }

                if (controller.lastClearCachesTime + clearCacheInterval < timeInSeconds) {
                    controller.lastClearCachesTime = timeInSeconds;
                    UI.SceneController.ReleaseCachedNodes ();
                }

                // After an error, the counters are logged and cleared, so the next
                // DidSimulatePhysics starts the simulation clock from zero again.
                if (physErrors > 0) {
                    Debug.WriteLine ($"PHYSICS_ERRORS {physErrors} / {frameCount}");
                    physErrors = 0;
                    frameCount = 0;
                    startTime = 0;
                }
                try {
                    controller.Circuit.InitializeSceneForPhysics(controller.rootNode);
                }
                catch (Exception ex) {
                    Debug.WriteLine ($"PHYSICS_ERROR: {ex.Message}");
                    // int.MaxValue only marks that an error occurred, so the report block runs on
                    // the next frame.
                    physErrors = int.MaxValue;
                }
                controller.rendererTime = timeInSeconds;
            }

            /// <summary>
            /// Advances the simulation after SceneKit's physics step. Time is counted from the
            /// first frame after the last reset: a start at 10 s and a frame at 12.5 s give a
            /// circuit time of 2.5. Each dragged element is simulated first, then the whole
            /// circuit.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void DidSimulatePhysics (ISCNSceneRenderer renderer, double timeInSeconds)
            {
                if (!Controller.TryGetTarget(out var controller))
                    return;

                // The first frame, or the first after a reset, records the start time; setting
                // frameCount to 0 again here has no effect.
                if (frameCount == 0) {
                    startTime = timeInSeconds;
                    frameCount = 0;
                }
                ++frameCount;
                var circuitTime = timeInSeconds - startTime;
                try {
                    for (var i = 0; i < controller.updateControllers.Length; ++i) {
                        if (controller.updateControllers[i].IsDragging) {
                            controller.Circuit.UpdateSimulation(circuitTime, controller.updateControllers[i].DraggedElement);
                        }
                    }
                    controller.Circuit.UpdateSimulation (circuitTime);
                }
                catch (Exception ex) {
                    Debug.WriteLine ($"CIRCUIT_UPDATE_ERROR: {ex.Message}");
                    physErrors = int.MaxValue;
                }
            }
        }

        /// <summary>
        /// Ends and removes each active controller whose touch is not among the event's current
        /// touches, matching by native handle. The loop runs backwards so removing an item does not
        /// skip the next one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void RemoveInactiveTouches (NSSet allTouches)
        {
            var s = new HashSet<nint> (from UITouch x in allTouches select (nint)x.Handle);
            for (var i = ActiveTouches.Count - 1; i >= 0; --i) {
                var c = ActiveTouches[i];
                if (!s.Contains((nint)c.Touch.Handle)) {
                    c.TouchesEnded(null);
                    ActiveTouches.Remove(c);
                }
            }
        }

        /// <summary>
        /// Drops stale controllers, makes a controller for each new touch that is not already
        /// active, then keeps only the controllers whose TouchesBegan returns true and adds them to
        /// ActiveTouches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SceneViewTouchesBegan (NSSet touches, UIEvent evt)
        {
            RemoveInactiveTouches(evt.AllTouches);

            updateControllers = updateControllers.Concat(from UITouch x in touches
                                                         where !ActiveTouches.Any(y => y.Touch.Handle == x.Handle)
                                                         let t = new TouchController(x, sceneController)
                                                         select t).ToArray();

            updateControllers = (from TouchController t in updateControllers
                                          where t.TouchesBegan(touches, evt)
                                          select t).ToArray();
            ActiveTouches.AddRange (updateControllers);

            // If no trace-editing controller is set yet, the first controller touching an element
            // that is both a connector and resizable becomes it; Ended and Cancelled then check
            // it.
            if (UI.SceneController.EditTraceTouchController == null && updateControllers.FirstOrDefault(x => x.CurrentCircuitTouch != null) is TouchController c && c.CurrentCircuitTouch.Element is Elements.ConnectorElement && c.CurrentCircuitTouch.Element is Elements.IResizableElement) {
                UI.SceneController.EditTraceTouchController = c;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SceneViewTouchesMoved (NSSet touches, UIEvent evt)
        {
            RemoveInactiveTouches(evt.AllTouches);
            updateControllers = (from TouchController t in updateControllers
                                            where t.TouchesMoved(touches, evt)
                                            select t).ToArray();
        }

        /// <summary>
        /// While the trace-editing controller's dragged element is within the router strike, touch
        /// ends are ignored and its controllers stay active. Otherwise each controller whose
        /// TouchesEnded returns true is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SceneViewTouchesEnded (NSSet touches, UIEvent evt)
        {
            if (UI.SceneController.EditTraceTouchController == null || UI.SceneController.EditTraceTouchController.DraggedElement == null || !UI.SceneController.EditTraceTouchController.DraggedElement.IsWithinRouterStrike) {
                RemoveInactiveTouches(evt.AllTouches);
                updateControllers = (from TouchController t in updateControllers
                                            where t.TouchesEnded(touches)
                                            select t).ToArray();
            }
        }

        /// <summary>
        /// Uses the same router-strike check as SceneViewTouchesEnded, for cancelled touches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SceneViewTouchesCancelled (NSSet touches, UIEvent evt)
        {
            if (UI.SceneController.EditTraceTouchController == null || UI.SceneController.EditTraceTouchController.DraggedElement == null || !UI.SceneController.EditTraceTouchController.DraggedElement.IsWithinRouterStrike) {

                RemoveInactiveTouches(evt.AllTouches);
                updateControllers = (from TouchController t in updateControllers
                                            where t.TouchesCancelled(touches)
                                            select t).ToArray();
            }
        }

        /// <summary>
        /// The six ZoomCamera overloads differ only in whether they take a pan offset or a
        /// magnification, an optional starting transform, and a view point or a world point; each
        /// one forwards to the workspace overload with the same parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ZoomCamera(CGPoint diff, SCNMatrix4 oldT, CGPoint viewLoc, bool animated)
        {
            workspace.ZoomCamera(diff, oldT, viewLoc, animated);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ZoomCamera(CGPoint diff, SCNMatrix4 oldT, SCNVector3 worldPos, bool animated)
        {
            workspace.ZoomCamera(diff, oldT, worldPos, animated);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ZoomCamera (double magnification, CGPoint viewLoc, bool animated)
        {
            workspace.ZoomCamera(magnification, viewLoc, animated);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ZoomCamera(double magnification, SCNVector3 worldPos, bool animated)
        {
            workspace.ZoomCamera(magnification, worldPos, animated);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ZoomCamera(double magnification, SCNMatrix4 oldT, CGPoint viewLoc, bool animated)
        {
            workspace.ZoomCamera(magnification, oldT, viewLoc, animated);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ZoomCamera(double magnification, SCNMatrix4 oldT, SCNVector3 worldPos, bool animated)
        {
            workspace.ZoomCamera(magnification, oldT, worldPos, animated);
        }

        /// <summary>
        /// Flips the debug flag and passes it to the scene controller, so both use the same
        /// setting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export("toggleDebug:")]
        public void ToggleDebug(NSObject sender)
        {
            debug = !debug;
            sceneController.Debug = debug;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("showLibrary:")]
        public void ShowLibrary (NSObject sender)
        {
            ShowLibrary (sender, animated: true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("showWorkspaceInspector:")]
        public void ShowWorkspaceInspector (NSObject sender)
        {
            ShowWorkspaceInspector (sender, animated: true);
        }

        /// <summary>
        /// Compiled only into DEBUG builds; the existing comment says what it checks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        void TestDrawing()
        {
            // Shows the debug overlay and has it draw again, to check that it draws.
            ShowDebug ();
            debugView.SetNeedsDisplay ();
        }

        /// <summary>
        /// Sets the restore flag and resets the camera, animating only when the camera is farther
        /// from the selection than the selection camera distance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export("resetAll:")]
        public void ResetAll(NSObject sender)
        {
            Settings.ForceRestored = true;

            //
            // Animate if we're not zoomed in that much (far away)
            //
            var distance = sceneController.CameraDistanceFromSelection ();
            sceneController.ResetCamera (animated: distance > Settings.SelectionCameraDistance);
        }

        /// <summary>
        /// Projects the world position into view coordinates, so the editor can be placed beside
        /// the element on screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PresentInspectorEditor(EditInfo editInfo, SCNVector3 worldPosition)
        {
            var p = sceneController.SceneView.ProjectPoint(worldPosition);
            var location = new CGPoint(p.X, p.Y);

            workspace.PresentInspectorEditor (editInfo, location);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PresentInspectorEditor (EditInfo editInfo, CGPoint viewLocation)
        {
            workspace.PresentInspectorEditor (editInfo, viewLocation);
        }

        bool IsCompact {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => TraitCollection.HorizontalSizeClass == UIUserInterfaceSizeClass.Compact;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void DismissEditorController (EditInfo info, bool animated)
        {
            workspace.DismissEditor (info, animated);
        }

        /// <summary>
        /// Closes the editor for the last EditInfo shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DismissEditorController(bool animated)
        {
            DismissEditorController (presentedEditInfo, animated);
        }

        /// <summary>
        /// Enables undo and redo from the circuit's history and uses the next action descriptions
        /// as their accessibility labels. The add button's label names the section of the current
        /// coordinate space, or a generic text when the circuit is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateUndoAndRedoButtons()
        {
            undoButton.Enabled = Circuit.CanUndo;
            redoButton.Enabled = Circuit.CanRedo;

            undoButton.AccessibilityLabel = Circuit.NextUndoDescription;
            redoButton.AccessibilityLabel = Circuit.NextRedoDescription;

            var circuitEmpty = Circuit.IsEmpty();
            addButton.AccessibilityLabel = circuitEmpty ?
                "Add object to workspace" :
                ("Add new object to section " + Circuit.IndexOf(Circuit.CoordinateSpace).ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleKeyboardWillShow(object sender, UIKeyboardEventArgs e)
        {
            UpdatePresentedEditorConstraint (e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleKeyboardWillHide(object sender, UIKeyboardEventArgs e)
        {
            UpdatePresentedEditorConstraint (e);
        }

        NSLayoutConstraint presentedEditorPartialBottom;

        /// <summary>
        /// Moves a partial-screen editor above the keyboard. t measures how far the keyboard's
        /// bottom edge lies past the view, relative to a quarter of the view height. With a height
        /// of 800, a constant of 0 and a bottom edge at 900, t = 100/200 = 0.5, so it animates the
        /// constant to min(0, 900-800+200) = 0. A t outside (0,1) changes nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdatePresentedEditorConstraint (UIKeyboardEventArgs e)
        {
            if (UIDevice.CurrentDevice.CheckSystemVersion (9, 0)) {
                if (presentedEditorControllerVC?.PresentedViewController != null) {
                    var endTime = e.FrameEnd.Bottom;
                    if (presentedEditorIsPartialScreen) {
                        var dt = endTime;

                        var t = (dt - ViewBounds.Height + (double)presentedEditorPartialBottom.Constant) / (ViewBounds.Height * 0.25);
                        if (t < 1 && t > 0) {

                            UIViewPropertyAnimator.CreateRunningPropertyAnimator (e.AnimationDuration, 0, UIViewAnimationOptions.BeginFromCurrentState, delegate {
                                presentedEditorPartialBottom.Constant = (float)Math.Min (0, endTime - ViewBounds.Height + ViewBounds.Height * 0.25);
                                View.LayoutIfNeeded ();
                                // After layout, the first MinSizeView in the presented editor is
                                // told that its size changed, so it can lay itself out again.
                                presentedEditorControllerVC.PresentedViewController.View.GetSubviews<MinSizeView> ().FirstOrDefault ()?.SizeChanged ();
                            }, delegate {
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows an editor on compact screens. It turns off the first three given constraints, so
        /// vcs must hold at least three. It wraps the editor in a rounded, bordered container and
        /// presents it, animating up from zero height. It throws if another controller is already
        /// presented.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void PresentCompactInspectorEditor (EditInfo info, UI.InspectorEditor editor, UIViewController viewController, NSLayoutConstraint[] vcs)
        {
            vcs[0].Active = false;
            vcs[1].Active = false;
            vcs[2].Active = false;

            var pc = new UIViewController ();
            var isPartial = editor.CompactPreferredSizeClass == UI.CompactPartialScreenSize.Partial;
            var animationDuration = UI.Settings.PresentAnimationDuration;
            pc.View.BackgroundColor = UI.Appearance.FunctionalBackgroundColor;
            if (editor is Circuit2.UI.InspectorEditor e) {
                pc.Title = e.ShortTitle;
            }
            else if (info != null) {
                pc.Title = info.ShortTitle ?? info.Title;
            }
            else {
                pc.Title = "";
            }
            // Partial-screen editors get the same background as the container controller;
            // full-size ones get a transparent background.
            UIView vv = new UIView {
                BackgroundColor = isPartial ?
                    pc.View.BackgroundColor : UI.Appearance.TransparentColor,
                ClipsToBounds = true,
            };
            if (isPartial) {
                vv.BackgroundColor = pc.View.BackgroundColor;
            }
            vv.Layer.BorderColor = workspace.Preferences.CircuitGridColor.CGColor;
            vv.Layer.BorderWidth = (nfloat)Circuit2.UI.Settings.LineWidth;
            vv.Layer.CornerRadius = 10;
            var view = viewController.View;
            vv.AddSubview (view);
            viewController.DidMoveToParentViewController (pc);
            viewController.View.ClipsToBounds = false;

            View.Add (vv);
            AddChildViewController (pc);
            presentedEditorControllerVC = pc;

            if (PresentedViewController == null) {
                // A preferred height of zero lets the animation below grow the editor to its
                // rounded full height.
                pc.PreferredContentSize = new CGSize (pc.View.Frame.Width, 0);
                PresentViewController (pc, animated: true, delegate {
                    pc.DidMoveToParentViewController (this);

                    vv.AddSubview (pc.View);
                    pc.View.Frame = pc.View.Superview.Bounds;
                    view.Frame = vv.Bounds;
                    UIView.Animate (animationDuration, delegate {
                        pc.PreferredContentSize = new CGSize (pc.View.Frame.Width, (float)Math.Round (pc.View.Frame.Height));
                        pc.View.Frame = pc.PresentationController.FrameOfPresentedViewInContainerView;
                        view.Frame = vv.Bounds;
                        View.LayoutIfNeeded ();
                        pc.View.GetSubviews<MinSizeView> ().FirstOrDefault ()?.SizeChanged ();
                    });

                    // For an object element with a hit-testing node, the container is kept at
                    // least the inspector minimum distance from where the node appears on screen,
                    // and its layer is marked for drag updates.
                    if (info is Elements.IObjectElement objectElement && objectElement.HitTestingNode != null) {
                        var o = objectElement.HitTestingNode.WorldPosition;
                        var infoViewDragConstraint = new MinDistanceConstraint(vv, SceneView.ProjectPoint(o).ToCGPoint(), UI.Settings.InspectorMinimumDistance);
                        vv.AddConstraint(infoViewDragConstraint);
                        vv.Layer.SetValueForKey(new NSNumber(true), new NSString(Circuit2.UI.Settings.DragUpdateKey));
                    }
                });
            }
            else {
                throw new NotSupportedException ("Cannot have two presented view controllers");
            }
        }

        /// <summary>
        /// Does nothing while editing is locked; otherwise it shows the inspector for the target
        /// element in a popover pointing at the touch location.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowInspectorPopup(object showTarget, CGPoint location, SCNVector3 worldPosition, SCNVector3 localPosition)
        {
            if (!workspace.AllowsEdit) {
                return;
            }
            Debug.WriteLine("SHOW_CONTEXT_MENU: " + showTarget + " AT " + location);

            var nav = new UINavigationController (
                            new UI.InspectorEditViewController {
                                Element = showTarget as Elements.Element,
                                EditorViewController = this,
                                SceneView = SceneView,
                            }
                    );
            SetupPopover (
                    nav,
                    location);
            PresentPopover (nav, null, true);
        }

        /// <summary>
        /// Sets up a popover with no navigation bar that may point in any direction. With a
        /// location, it points at a 5×5 square there in the main view; a bar button item, if given,
        /// is set as well.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void SetupPopover(UINavigationController nav, CGPoint? location = null, UIBarButtonItem item = null)
        {
            nav.ModalPresentationStyle = UIModalPresentationStyle.Popover;
            nav.NavigationBarHidden = true;
            var popoverControl = nav.PopoverPresentationController;
            popoverControl.PermittedArrowDirections = UIPopoverArrowDirection.Any;
            if (location != null) {
                popoverControl.SourceView = View;
                popoverControl.SourceRect = new CGRect(location.Value, new CGSize(5, 5));
            }
            popoverControl.BarButtonItem = item;
        }

        /// <summary>
        /// Virtual so subclasses can present popovers another way; the button argument is not used
        /// here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void PresentPopover(UIViewController vc, UIBarButtonItem button, bool animated)
        {
            PresentViewController(vc, animated, null);
        }

        /// <summary>
        /// Shows the document settings popover while editing is allowed. A UIButton sender anchors
        /// it on its frame, a bar button item anchors it on that item, and any other sender anchors
        /// it at a 1×1 point 66 left of the view's right edge and 46 below its top. A null sender
        /// sets no anchor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void ShowWorkspaceInspector (NSObject sender, bool animated)
        {
            if (workspace.AllowsEdit) {
                var nav = new UINavigationController (new UI.DocumentAccessViewController (workspace));
                nav.ModalPresentationStyle = UIModalPresentationStyle.Popover;
                nav.NavigationBarHidden = true;
                var pc = nav.PopoverPresentationController;
                pc.PermittedArrowDirections = UIPopoverArrowDirection.Any;
                if (sender != null) {
                    if (sender is UIButton b) {
                        Debug.WriteLine("ShowWorkspaceInspector: " + b.GetHashCode());
                        pc.SourceView = b;
                        pc.SourceRect = b.Frame;
                    }
                    else if (sender is UIBarButtonItem it) {
                        Debug.WriteLine("ShowWorkspaceInspector: " + it.GetHashCode());
                        pc.SourceView = it.CustomView;
                        pc.BarButtonItem = it;
                    }
                    else {
                        Debug.WriteLine (sender.GetType ());
                        Debug.WriteLine ("ShowWorkspaceInspector: -1");
                        pc.SourceView = View;
                        pc.SourceRect = new CGRect (View.Bounds.Right - 66, View.Bounds.Top + 46, 1, 1);
                    }
                }

                PresentPopover(nav, sender as UIBarButtonItem, animated);
            }
        }

        /// <summary>
        /// Shows a "Loading" alert while the shared library loads, re-attaches the selection
        /// handler exactly once, and presents the library in a popover. With a null sender, the
        /// popover points at the centre of the view.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual async void ShowLibrary (NSObject sender, bool animated)
        {
            var ac = new UIAlertController {
                Title = "Loading",
                Message = "Library",
            };
            await PresentViewControllerAsync (ac, true);
            var library = await libraryUI.Value;
            await ac.DismissViewControllerAsync (animated);
            library.ItemSelected -= HandleLibraryItemSelected;
            library.ItemSelected += HandleLibraryItemSelected;
            var nav = new UINavigationController (library);
            SetupPopover (nav,
                          sender == null ? (CGPoint?)new CGPoint (View.Center.X, View.Center.Y) :
                          null, sender as UIBarButtonItem);
            PresentPopover (nav, sender as UIBarButtonItem, animated);
        }

        /// <summary>
        /// The container controller of the compact inspector editor;
        /// UpdatePresentedEditorConstraint checks whether it is presenting something before moving
        /// it.
        /// </summary>
        UIViewController presentedEditorControllerVC;
        double presentedEditorRendererTime;
        EditInfo presentedEditInfo;

        /// <summary>
        /// Tells UpdatePresentedEditorConstraint whether the shown editor covers only part of the
        /// screen.
        /// </summary>
        bool presentedEditorIsPartialScreen;

        readonly bool ios13 = UIDevice.CurrentDevice.CheckSystemVersion (13, 0);

        /// <summary>
        /// Three simulation modes; ViewDidLoad selects the first but keeps the control hidden on
        /// every system version.
        /// </summary>
        readonly UISegmentedControl simModeSegments = new UISegmentedControl("Analog", "Standard", "Digital") {
            TranslatesAutoresizingMaskIntoConstraints = false,
            Selected = true,
        };

        /// <summary>
        /// Shown only on iOS 13 and later; its value is read as the simulation state each time the
        /// view appears.
        /// </summary>
        readonly UISwitch simModeSwitch = new UISwitch {
            TranslatesAutoresizingMaskIntoConstraints = false,
        };

        #region AREditorSceneView

        /// <summary>
        /// AR scene view that passes its four touch callbacks to the controller's scene-view touch
        /// methods. Touches are dropped once the weakly held controller is gone.
        /// </summary>
        class AREditorSceneView : ARSCNView
        {
            public WeakReference<EditorViewController> ControllerRef;

            public EditorViewController Controller => ControllerRef.TryGetTarget(out var c) ? c : null;

            public override bool CanBecomeFirstResponder => true;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void TouchesBegan(NSSet touches, UIEvent evt)
            {
                Controller?.SceneViewTouchesBegan(touches, evt);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void TouchesMoved(NSSet touches, UIEvent evt)
            {
                Controller?.SceneViewTouchesMoved(touches, evt);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void TouchesEnded(NSSet touches, UIEvent evt)
            {
                Controller?.SceneViewTouchesEnded(touches, evt);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void TouchesCancelled(NSSet touches, UIEvent evt)
            {
                Controller?.SceneViewTouchesCancelled(touches, evt);
            }
        }

        #endregion

        #region ARDelegate

        /// <summary>
        /// Gives each detected plane anchor a half-transparent blue plane the size of the anchor's
        /// X and Z extent, turned -90° about X so it lies flat in the anchor's space. Other kinds
        /// of anchors are only logged.
        /// </summary>
        class ARDelegate : ARSCNViewDelegate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void DidAddNode(ISCNSceneRenderer renderer, SCNNode node, ARAnchor anchor)
            {
                //
                // Add objects where planes are detected
                //
                if (anchor is ARPlaneAnchor planeAnchor) {
                    var arPlane = SCNNode.FromGeometry(SCNPlane.Create(planeAnchor.Extent.X, planeAnchor.Extent.Z));
                    arPlane.Transform = SCNMatrix4.CreateRotationX((float)(-Math.PI / 2.0));
                    arPlane.Geometry.FirstMaterial.Diffuse.Contents = UIColor.Blue.ColorWithAlpha(0.5f);
                    // The plane fades in over the scene update interval; the earlier duration is
                    // restored right after, so other changes are not affected.
                    var oldc = SCNTransaction.AnimationDuration;
                    SCNTransaction.AnimationDuration = UI.Settings.SceneCameraUpdateInterval;
                    node.AddChildNode(arPlane);
                    SCNTransaction.AnimationDuration = oldc;
                }
                else {
                    //
                    // We don't really care about other types of anchors
                    //
                    Debug.WriteLine("ARANCHOR: " + anchor.GetType());
                }
            }
        }

        #endregion

        #region DebugView

        /// <summary>
        /// Overlay that draws the assigned NGraphics drawing into the current graphics context; it
        /// draws nothing while Drawing is null.
        /// </summary>
        class DebugView : UIView
        {
            public NGraphics.IDrawable Drawing;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Draw (CGRect rect)
            {
                base.Draw (rect);
                var c = UIGraphics.GetCurrentContext ();
                if (c != null && Drawing != null) {
                    Drawing.Draw (new NGraphics.CGContextCanvas (c));
                }
            }
        }

        #endregion

        class InspectorEditorViewController : UIViewController
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void ViewDidAppear (bool animated)
            {
                base.ViewDidAppear (animated);
            }
        }

        class EditInfoViewController : UIViewController
        {
        }

        /// <summary>
        /// Drop interaction delegate that holds only a weak reference to the editor, so the
        /// interaction does not keep the controller alive.
        /// </summary>
        class EditorDropDelegate : UIDropInteractionDelegate
        {
            readonly WeakReference<EditorViewController> editorViewController;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public EditorDropDelegate (EditorViewController editorViewController)
            {
                this.editorViewController = new WeakReference<EditorViewController> (editorViewController);
            }
        }

        /// <summary>
        /// Called when coaching starts. If the overlay is visible and the circuit is empty and not
        /// zoomed, the parent controller dismisses what it is presenting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("coachingOverlayViewWillActivate:")]
        public void CoachingOverlayViewWillActivate (ARCoachingOverlayView view)
        {
            if (!view.Hidden) {
                if (workspace.Circuit.Count == 0 && !workspace.ViewZoomed) {
                    ParentViewController.DismissViewController (animated: true, completionHandler: null);
                }
            }
        }

        /// <summary>
        /// Called when coaching ends; an empty circuit that has not been zoomed is put into
        /// Physical edit mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("coachingOverlayViewDidDeactivate:")]
        public void CoachingOverlayViewDidDeactivate (ARCoachingOverlayView view)
        {
            var c = workspace.Circuit;
            if (c.Count == 0 && !workspace.ViewZoomed) {
                SwitchToPhysical (this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetupARCoachingOverlay ()
        {
            // The coaching overlay covers the AR view and follows its size.
            if (coachingOverlay == null)
                return;
            coachingOverlay.Frame = sceneView.Bounds;
            coachingOverlay.AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
        }

        /// <summary>
        /// Runs the existing AR session again with light estimation, autofocus and horizontal plane
        /// detection only, and attaches a fresh plane delegate. The cast assumes the session's
        /// configuration is world tracking, as set up in ViewDidLoad. The coaching overlay is then
        /// shown on iOS 13 and later.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResumeAR ()
        {
            if (sceneView is ARSCNView arv) {
                var cfg = (ARWorldTrackingConfiguration)arv.Session.Configuration;
                cfg.LightEstimationEnabled = true;
                cfg.AutoFocusEnabled = true;
                cfg.PlaneDetection = ARPlaneDetection.Horizontal;
                arv.Session.Run (cfg);
                arv.Delegate = new ARDelegate ();
            }

            if (UIDevice.CurrentDevice.CheckSystemVersion (13, 0) && coachingOverlay != null) {
                var coach = coachingOverlay;
                coach.Hidden = false;
            }
        }

        /// <summary>
        /// Pauses the AR session and removes the delegate; ResumeAR attaches a new one. This does
        /// nothing in the non-AR view.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void PauseAR()
        {
            if (sceneView is ARSCNView arv) {
                arv.Session.Pause ();
                arv.Delegate = null;
            }
        }

        /// <summary>
        /// Restarts tracking on a copy of the current configuration and drops all anchors, so their
        /// planes are rebuilt. A failure is logged, and the delegate is replaced either way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ResetTracking ()
        {
            if (sceneView is ARSCNView arv && arv.Session.Configuration?.Copy() is ARConfiguration cfg) {
                var opts = ARSessionRunOptions.ResetTracking | ARSessionRunOptions.RemoveExistingAnchors;
                try {
                    arv.Session.Run (cfg, opts);
                }
                catch (Exception ex) {
                    Debug.WriteLine (ex);
                }
                arv.Delegate = new ARDelegate ();
            }
        }

        /// <summary>
        /// Context menu actions 0 to 11 each pass their fixed index to the workspace; an exception
        /// from the action becomes an error alert with an empty title.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction0:")]
        protected void ContextMenuAction0 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (0));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction1:")]
        protected void ContextMenuAction1 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (1));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction2:")]
        protected void ContextMenuAction2 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (2));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction3:")]
        protected void ContextMenuAction3 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (3));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction4:")]
        protected void ContextMenuAction4 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (4));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction5:")]
        protected void ContextMenuAction5 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (5));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction6:")]
        protected void ContextMenuAction6 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (6));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction7:")]
        protected void ContextMenuAction7 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (7));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction8:")]
        protected void ContextMenuAction8 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (8));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction9:")]
        protected void ContextMenuAction9 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (9));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction10:")]
        protected void ContextMenuAction10 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (10));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Export ("contextMenuAction11:")]
        protected void ContextMenuAction11 (NSObject a)
        {
            Safely (() => workspace.PerformContextMenuAction (11));
        }

        /// <summary>
        /// Works like the titled overload, using an empty title, so the error reads
        /// "&lt;message&gt; while trying to ".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Safely (Action action)
        {
            try {
                action ();
            }
            catch (Exception ex) {
                AlertResult ("", () => Task.FromException (ex));
            }
        }
    }
}
