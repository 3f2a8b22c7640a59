using SceneKit;
using UIKit;

namespace Circuit2.Elements
{
    public partial class Image
    {
        /// <summary>
        /// The image laid flat: a plate as large as the image at its dots per inch, as thick as set.
        /// </summary>
        protected override void UpdateGeometry()
        {
            var image = file == null ? null : imageCache[file];
            var inches = image == null || dpi <= 0 ? new CoreGraphics.CGSize(0, 0) : new CoreGraphics.CGSize(image.Size.Width / dpi, image.Size.Height / dpi);
            geometry = SCNBox.Create(inches.Width * 25.4 * Global.mm, thickness * Global.mm, inches.Height * 25.4 * Global.mm, 0);
            geometryNode.Geometry = geometry;
            UpdateMaterial();
        }

        /// <summary>
        /// The image shows on the plate's top.
        /// </summary>
        protected override void UpdateMaterial()
        {
            if (geometry == null)
            {
                return;
            }
            geometry.FirstMaterial.Diffuse.Contents = file == null ? null : imageCache[file];
            geometry.FirstMaterial.Roughness.Contents = new Foundation.NSNumber(Roughness);
        }

        /// <summary>
        /// Reads the file's image again: now, or at the next update when it may wait.
        /// </summary>
        void UpdateContent(bool delayExtraction)
        {
            imageCache.Put(file, null);
            if (delayExtraction)
            {
                InvalidateGeometryAndMaterial();
            }
            else
            {
                UpdateGeometry();
            }
        }
    }
}
