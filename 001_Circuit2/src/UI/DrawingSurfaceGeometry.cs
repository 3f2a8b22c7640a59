using SceneKit;
using UIKit;

namespace Circuit2.UI
{
    /// <summary>
    /// The flat surface a schematic is drawn on: a plane as wide as the case view's ground.
    /// </summary>
    public static class DrawingSurfaceGeometry
    {
        public static SCNGeometry Create (UIColor color)
        {
            var plane = SCNPlane.Create (3.0e4f, 3.0e4f);
            plane.FirstMaterial = new SCNMaterial {
                Diffuse = { Contents = color },
                LightingModelName = SCNLightingModel.Constant,
                DoubleSided = false,
            };
            return plane;
        }
    }
}
