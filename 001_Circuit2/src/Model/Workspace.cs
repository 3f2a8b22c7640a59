/*
 * Holds the scene's environment and render settings as change-notifying properties, with one
 * shared instance built by the static constructor. The instance constructor applies defaults
 * first. It then loads over them any string saved in the standard user defaults under a key built
 * from Uid. From then on it writes the whole serialized object back to that key whenever
 * PropertyChanged fires. The Inspector orders put environment members at 101 to 105 and render
 * switches from 1010 up, and the preset methods set several switches in one call.
 */
using System.Security;
using System.Runtime.CompilerServices;
using Foundation;
using CoreGraphics;
using UIKit;
using SceneKit;

using CircuitTouchLib;

namespace Circuit2.Model
{
    public partial class Workspace : Entity
    {
        /// <summary>
        /// Assigned by the static constructor; the private setter keeps code outside the class from
        /// swapping the instance.
        /// </summary>
        public static Workspace Shared { get { return shared; } [MethodImpl(MethodImplOptions.NoInlining)] private set { shared = value; } }

        /// <summary>
        /// Resets only the two type selectors; SkyColor and SurfaceColor keep whatever they held.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Utilities.Inspector(Order=100)]
        public void DefaultEnvironment() {
            SkyType = SkyType.Studio;
            SurfaceType = SurfaceType.Sand;
        }

        [Utilities.Inspector(Order=101)]
        public SkyType SkyType {
            get { return skyType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref skyType, value); }
        }

        [Utilities.Inspector(Order=102)]
        public UIColor SkyColor {
            get { return skyColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref skyColor, value); }
        }

        [Utilities.Inspector(Order=103)]
        public SurfaceType SurfaceType {
            get { return surfaceType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref surfaceType, value); }
        }

        [Utilities.Inspector(Order=104)]
        public UIColor SurfaceColor {
            get { return surfaceColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref surfaceColor, value); }
        }

        /// <summary>
        /// GridSize is offered from 1 to 1000; the constructor starts it at 10.
        /// </summary>
        [Utilities.Inspector(Order = 105, Min = 1.0, Max = 1e3)]
        public double GridSize {
            get { return gridSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref gridSize, value); }
        }

        /// <summary>
        /// Turns on all four quality switches and sets FStop to 32. The other presets never touch
        /// FStop, so HighQuality followed by DefaultQuality still leaves it at 32.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Utilities.Inspector(Order=1000)]
        public void HighQuality() {
            HDR = true;
            DepthOfField = true;
            Jitter = true;
            AntiAlias = true;
            FStop = 32;
        }

        /// <summary>
        /// Keeps HDR and Jitter on but drops depth of field and anti-aliasing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Utilities.Inspector(Order=1001)]
        public void DefaultQuality() {
            HDR = true;
            DepthOfField = false;
            Jitter = true;
            AntiAlias = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Utilities.Inspector(Order = 1002)]
        public void FastRendering() {
            HDR = false;
            DepthOfField = false;
            Jitter = false;
            AntiAlias = false;
        }

        [Utilities.Inspector(Order = 1010)]
        public bool ReflectiveSurface {
            get { return reflectiveSurface; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref reflectiveSurface, value); }
        }

        [Utilities.Inspector(Order = 1011)]
        public bool Headlamp {
            get { return headlamp; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref headlamp, value); }
        }

        [Utilities.Inspector(Order = 1012)]
        public bool HDR {
            get { return hdr; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref hdr, value); }
        }

        [Utilities.Inspector(Order = 1013)]
        public bool DepthOfField {
            get { return depthOfField; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref depthOfField, value); }
        }

        /// <summary>
        /// FStop is offered from 1 to 256.
        /// </summary>
        [Utilities.Inspector(Order = 1014, Min=1, Max=256)]
        public double FStop {
            get { return fStop; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref fStop, value); }
        }

        [Utilities.InspectorIgnore]
        public bool Jitter {
            get { return jitter; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref jitter, value); }
        }

        [Utilities.Inspector(Order = 1016)]
        public bool AntiAlias {
            get { return antiAlias; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetProperty (ref antiAlias, value); }
        }

        [Utilities.InspectorIgnore]
        public bool DetailShadows {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
            }
        }

        /// <summary>
        /// Backing fields passed by ref to SetProperty. Unless stored settings supply them, the two
        /// colors stay null and ReflectiveSurface and Headlamp stay false, since no default sets
        /// them.
        /// </summary>
        SkyType skyType;
        UIColor skyColor;
        SurfaceType surfaceType;
        UIColor surfaceColor;
        bool reflectiveSurface;
        double gridSize;
        bool hdr;
        bool depthOfField;
        double fStop;
        bool jitter;
        bool antiAlias;
        bool headlamp;

        static Workspace shared;
        /// <summary>
        /// Set only at the end of construction, so the save handler writes nothing before setup
        /// completes.
        /// </summary>
        bool initialized;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Workspace ()
        {
			// Order matters: defaults first, then stored values over them, then the save handler,
			// so loading the stored string does not write it straight back.
			var defs = NSUserDefaults.StandardUserDefaults;
			// Example: a Uid that prints as 7 gives the key Workspace_7; a different Uid finds
			// none of the earlier settings.
			var defsKey = "Workspace_" + Uid.ToString ();

            // HighQuality below sets HDR and Jitter again; GridSize gets no other default.
            HDR = true;
            GridSize = 10;
            Jitter = true;

            DefaultEnvironment();
            HighQuality();

			// The indexer is checked first, so a missing key skips loading and the defaults stand.
			if (defs [defsKey] != null) {
				var s = defs.StringForKey (defsKey);
				// The scanner is disposed as soon as DeserializeMembers returns or throws.
				using (var scn = new Scanner (s)) {
					DeserializeMembers (scn);
				}
			}

            // Each change stores the full Serialize output, not only the member that changed.
            PropertyChanged += (s, e) => {
                if (initialized)
                    defs.SetString(Serialize(), defsKey);
            };

            initialized = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Workspace ()
        {
            // Runs once, before any static member is first used, so the first read of Shared
            // already finds this instance.
            Shared = new Workspace ();
        }
    }
}
