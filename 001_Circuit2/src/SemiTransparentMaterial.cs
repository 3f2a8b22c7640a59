using System.Linq;
using SceneKit;
using UIKit;

namespace Circuit2
{
    /// <summary>
    /// The see-through materials of parts that glow while powered.
    /// </summary>
    public static class SemiTransparentMaterial
    {
        /// <summary>
        /// Set on devices that cannot run the metal and roughness shaders; the parts then use flat
        /// materials.
        /// </summary>
        public static bool DisableMetalRoughnessShaders { get; set; }

        /// <summary>
        /// A node's materials stop glowing when the power goes off.
        /// </summary>
        public static void EmissionChanged(SCNNode node, bool powerIsOn)
        {
            if (!powerIsOn)
            {
                foreach (var m in node.GetAllMaterials())
                {
                    m.Emission.Contents = UIColor.Black;
                }
            }
        }

        /// <summary>
        /// The materials of the node's geometry and of every node under it.
        /// </summary>
        public static SCNMaterial[] GetAllMaterials(this SCNNode node) =>
            (node.Geometry?.Materials ?? new SCNMaterial[0]).Concat(node.ChildNodes.SelectMany(GetAllMaterials)).ToArray();
    }
}
