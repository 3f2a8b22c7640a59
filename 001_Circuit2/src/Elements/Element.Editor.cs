using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;

namespace Circuit2.Elements
{
    /// <summary>
    /// What the editor asks of a part it places, imports and drags.
    /// </summary>
    public partial class Element
    {
        /// <summary>
        /// Where an update reports how long it took, for the editor's debugging.
        /// </summary>
        public class UpdateConsole
        {
            public double HighFrequencyUpdateTime;
        }

        /// <summary>
        /// The node the part's node hangs under, its group's; null while the part is in none (an
        /// imported part before it is added keeps the place its file gave it).
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public SCNNode ParentNode => Node.ParentNode;

        /// <summary>
        /// An active part takes part in the scene's physics.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public bool IsActive
        {
            get => PhysicsEnabled;
            set => PhysicsEnabled = value;
        }

        /// <summary>
        /// True while a dragged trace lies in the reach of the wire router; no part here routes
        /// traces.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public virtual bool IsWithinRouterStrike => false;

        /// <summary>
        /// Builds the part afresh from its properties: its geometry, materials and schematic, its
        /// electronics and physics reset.
        /// </summary>
        public void InitializeWithProperties(bool animated)
        {
            InvalidateGeometryAndMaterial();
            InvalidateSchematic();
            Reset(ResetOptions.ResetElectronics | ResetOptions.ResetPhysics | (animated ? ResetOptions.Animated : 0));
        }

        /// <summary>
        /// Builds what shows of the part: its geometry with its material, and its schematic.
        /// </summary>
        public void UpdateGraphics(UpdateInfo info)
        {
            ValidateGeometry();
            ValidateSchematic();
        }

        /// <summary>
        /// Brings the whole part up to date in an editor (its ports and hit boxes too); shown
        /// outside an editor, as in the library, only what shows of it.
        /// </summary>
        public void UpdateEverything(UpdateInfo info, bool animated)
        {
            info.Animated = animated;
            if (info.Editor == null)
            {
                UpdateGraphics(info);
                return;
            }
            Update(ref info);
        }

        /// <summary>
        /// A part placed for a mode that shows parts physically is shown physically.
        /// </summary>
        public void ConvertToPhysicalIfNeeded(EditMode mode)
        {
            if (mode != null && !mode.IsSchematicOnly)
            {
                SetViewMode(ViewMode.Physical);
            }
        }

        /// <summary>
        /// The part as a library entry: its type with its inspected values.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public XElement Xml => new XElement(GetType().Name,
            EditInfo.Find(this).Where(e => !e.IsCommand && e.CanEdit).Select(e => new XAttribute(e.Member.Name, e.StringValue)));
    }

    /// <summary>
    /// A part that connects others, as a trace does.
    /// </summary>
    public abstract class ConnectorElement : Element
    {
    }

    /// <summary>
    /// A part whose size the user changes by dragging.
    /// </summary>
    public interface IResizableElement
    {
    }

    /// <summary>
    /// A part that stands for an object of the scene, touched through its node.
    /// </summary>
    public interface IObjectElement
    {
        SCNNode HitTestingNode { get; }
    }

    /// <summary>
    /// A container that shows its own scene in the editor's scene view.
    /// </summary>
    public abstract class SceneManifest : Group
    {
        [JsonIgnore]
        [InspectorIgnore]
        public SCNView SceneView { get; set; }
    }
}
