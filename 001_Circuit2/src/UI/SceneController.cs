/*
 * Builds and keeps the SceneKit scene for a workspace: a root node holding the camera and the
 * ground, with a headlamp and an ambient light riding on the camera, and a sky image or plain
 * colour behind. The constructor sets these up in order and binds the workspace's circuit. The
 * ground gets no geometry until StyleGround runs, and UpdateWorkspace calls it and
 * UpdateSkyBackground again whenever ViewMode or Theme changes. Sky images are read from file
 * once, on first use, and are shared by every controller. ChooseTemplateItem only carries one
 * TemplateItem.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Circuit2.Elements;
using Circuit2.Model;
using UIKit;
using SceneKit;

namespace Circuit2.UI
{
	public class ChooseTemplateItem
	{
		readonly TemplateItem item;

		public TemplateItem Item
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get
			{
				return item;
			}
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public ChooseTemplateItem (TemplateItem item)
		{
			this.item = item;
		}
	}

    public partial class SceneController : IDisposable
    {
        /// <summary>
        /// In AR the physical view's background is set to a clear colour instead of a sky image;
        /// the flag is fixed at construction.
        /// </summary>
        readonly bool isAR;

        readonly Workspace workspace;

        /// <summary>
        /// Public and settable; UpdateSkyBackground and UpdateWorkspace check it for null before
        /// use.
        /// </summary>
        public SCNScene scene;
        public SCNNode rootNode;

        public readonly SCNCamera camera;

        public readonly SCNNode camNode;

        public const float DefaultHeadlampOffset = 100;
        public readonly SCNNode headlampNode;

        /// <summary>
        /// A Lazy built from a function alone is thread-safe, so the background task and the UI
        /// thread can both ask for an image and the file is still read once.
        /// </summary>
        static readonly Lazy<UIImage> skyImage = new Lazy<UIImage> (() => UIImage.FromFile ("sky-day.jpg"));
        static readonly Lazy<UIImage> sky2Image = new Lazy<UIImage> (() => UIImage.FromFile ("sky2-day.jpg"));
        static readonly Lazy<UIImage> libSkyImage = new Lazy<UIImage> (() => UIImage.FromFile ("sky.jpg"));

        readonly SCNNode groundNode;
        /// <summary>
        /// Per instance and lazy: the ground box and its wood material are built the first time
        /// StyleGround needs them.
        /// </summary>
        readonly Lazy<SCNGeometry> groundGeom;
        static readonly Lazy<UIImage> groundWoodImage = new Lazy<UIImage> (() => UIImage.FromFile ("wood-ground.jpg"));

        public Workspace Workspace
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                return workspace;
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public SceneController (Workspace workspace, bool isAR)
        {
            this.workspace = workspace;
            this.isAR = isAR;

            //
            // Create the scene
            //
            rootNode = new SCNNode () {
                CastsShadow = false
            };
            scene = new SCNScene ();
            scene.RootNode.AddChildNode (rootNode);

            //
            // Setup the background
            //
            UpdateSkyBackground ();

            //
            // Camera
            //
            camera = new SCNCamera () {
                ZNear = 5,
                ZFar = 10000,
            };
            // The camera starts 100 units along +Z, looking back towards the origin, since
            // SceneKit cameras look along their own -Z.
            camNode = new SCNNode {
                Camera = camera,
                Position = new SCNVector3 (0, 0, 100),
                CastsShadow = false,
            };
            rootNode.AddChildNode (camNode);

            //
            // Add a light to the scene.
            headlampNode = new SCNNode {
                Light = new SCNLight {
                    LightType = SCNLightType.Omni,
                    ZNear = 10,
                    ZFar = 4000,
                    FalloffStart = 1000,
                    FalloffEnd = 5000,
                    AttenuationEndDistance = 4000,
                    ShadowMode = SCNShadowMode.Forward,
                    ShadowRadius = 10,
                    ShadowSampleCount = 32,
                    ShadowColor = UIColor.Black,
                },
                Name = "Headlamp",
                CastsShadow = true,
                Position = new SCNVector3 (100, 100, DefaultHeadlampOffset),
            };
            // As a child of the camera node the headlamp moves and turns with it, staying at 100,
            // 100, 100 in the camera's frame.
            camNode.AddChildNode (headlampNode);
            // An ambient light lights everything evenly wherever it is placed, so this position
            // does not change the lighting.
            camNode.AddChildNode (new SCNNode {
                Position = new SCNVector3(0, 0, -800),
                Light = new SCNLight {
                     LightType = SCNLightType.Ambient,
                    Color = UIColor.FromRGB(0, 98, 98),
                },
                Name = "Ambient",
                CastsShadow = false,
            });

            //
            // Setup the ground
            //
            groundNode = new SCNNode {
                RenderingOrder = 0,
                CastsShadow = true,
                Name = "Ground"
            };
            // Added without geometry; StyleGround gives it a box, a drawing surface or nothing.
            rootNode.AddChildNode (groundNode);

            groundGeom = new Lazy<SCNGeometry> (() => {
                // A 30,000 by 30,000 slab only 1e-6 thick, with square edges, so it reads as a
                // flat plane.
                var box = SCNBox.Create (3.0e4f, 3.0e4f, 1e-6f, 0);
                box.Materials = new[] {
                    new SCNMaterial {
                        Diffuse = {
                            Contents = groundWoodImage.Value,
                            MipFilter = SCNFilterMode.None,
                        },
                        DoubleSided = false,
                        LightingModelName = SCNLightingModel.Lambert,
                        Shininess = 0,
                    }
                };
                // The material starts opaque, and StyleGround sets it the same way again before
                // each use.
                box.FirstMaterial.Transparency = 1.0f;
                return box;
            });

            //
            // Bind circuit
            //
            BindCircuit (workspace.Circuit);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void Dispose ()
        {
            // Only the workspace's circuit is cleared; the scene and its nodes stay as they are.
            Workspace.Circuit = null;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void Preload ()
        {
            // Reading the property forces the Lazy, so the day sky file is loaded before a scene
            // first needs it.
            var ph = SkyImage;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void BindCircuit (Elements.Circuit circuit)
        {
            // The scene is not touched here; only the workspace's Circuit is set.
            workspace.Circuit = circuit;            
        }

        public static UIImage SkyImage
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                return skyImage.Value;
            }
        }

        public static UIImage Sky2Image
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                return sky2Image.Value;
            }
        }

        public static UIImage LowSkyImage
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                return libSkyImage.Value;
            }
        }

        public SCNNode GroundNode
        {
            [MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return groundNode;
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void StyleGround (ViewMode physical, Theme theme)
        {
            var node = GroundNode;

            // Returns before the Lazy is read, so no ground box is built when there is no node.
            if (node == null) return;

            var k = groundGeom.Value;
            node.Opacity = 1.0;
            switch (physical) {
                case ViewMode.Physical:
                    // Opacity and the wood image are set again each time, so the shared box looks
                    // the same however its material was changed before.
                    k.FirstMaterial.Transparency = 1.0f;
                    k.FirstMaterial.Diffuse.Contents = groundWoodImage.Value;
                    node.Geometry = k;
                    break;
                case ViewMode.Schematic:
                    // A new drawing surface is built on every call, in a colour chosen by theme;
                    // the wood box stays cached for the next physical view.
                    node.Geometry = DrawingSurfaceGeometry.Create (theme == Theme.Light ? UIColor.FromRGB(153, 172, 137) : UIColor.FromRGB (165, 181, 218));
                    break;
                default:
                    // Any other mode shows no ground.
                    node.Geometry = null;
                    break;
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void UpdateWorkspace (ISCNSceneRenderer SceneView, string propertyName, bool animated)
        {
            if (scene?.RootNode != null && propertyName != null) {
                // Only these two properties change the ground and background; any other name does
                // nothing here.
                if (propertyName == "ViewMode" || propertyName == "Theme") {
                    StyleGround (workspace.ViewMode, workspace.Theme);
                    UpdateSkyBackground ();
                }
            }
        }
        
        [MethodImpl (MethodImplOptions.NoInlining)]
        public void UpdateSkyBackground ()
        {
            if (scene == null) return;

            if (workspace.ViewMode == ViewMode.Physical) {

                // Runs on a pool thread: in AR it only sets a clear background; otherwise it
                // removes any child of rootNode named background-globe and sets a sky image.
                Task loadCaseBackground (bool lowRes)
                {
                    return Task.Run (() => {
                        var node = rootNode;
                        
                        if (node == null) return;
                        
                        if (isAR) {
                            scene.Background.Contents = UIColor.Clear;
                            return;
                        }

                        // ToArray copies the children first, so removing nodes does not disturb
                        // the loop.
                        foreach (var c in node.ChildNodes.ToArray ()) {
                            if (c.Name == "background-globe") {
                                c.RemoveFromParentNode ();
                            }
                        }

                        scene.Background.Contents = lowRes ? LowSkyImage : SkyImage;
                    });
                }

                // Start background loads
                if (!(scene.Background.Contents is UIImage)) {
                    // Always wait for low res because of screenshots
                    loadCaseBackground (true).Wait ();
                    // Only the low-resolution load is waited for; this one runs on and replaces it
                    // when it ends. Once either image is set, later calls load nothing, because
                    // Contents is already a UIImage; in AR the contents stay a colour, so each
                    // call runs both tasks again.
                    loadCaseBackground (false);
                }
                
            } else {
                // Non-physical modes get a flat colour chosen by theme, with a third colour for
                // any theme other than Light and Dark.
                UIColor r = null;
                switch (workspace.Theme) {
                    case var t when t == Theme.Light:
                        r = UIColor.FromRGB (194, 178, 128);
                        break;
                    case var t when t == Theme.Dark:
                        r = UIColor.FromRGB (5, 22, 46);
                        break;
                    default:
                        r = UIColor.FromRGB (31, 31, 38);
                        break;
                }
                scene.Background.Contents = r;
            }
        }
    }
}
