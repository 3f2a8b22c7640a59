/*
 * An image element on top of GeometryBase. Its file, dpi and thickness setters each store the
 * value and rebuild geometry. Decoded images are shared by all instances through a static cache
 * keyed by file data.
 */
using System;
using Circuit2.Utilities;
using SceneKit;
using UIKit;

namespace Circuit2.Elements
{
    public partial class Image : GeometryBase
    {
        FileData file;

        public FileData File
        {
            get => file;
            set
            {
                // Puts a null entry for the new file in the shared cache before the geometry is
                // rebuilt.
                file = value;
                imageCache.Put(file, null);
                UpdateGeometry();
            }
        }

        double dpi;

        [Inspector(Units = "px/in", Min = 1, Max = 1000)]
        public double Dpi
        {
            get => dpi;
            set
            {
                dpi = value;
                UpdateGeometry();
            }
        }

        double thickness;

        [Inspector(Units = "mm")]
        public double Thickness
        {
            get => thickness;
            set
            {
                thickness = value;
                UpdateGeometry();
            }
        }

        public Image()
        {

        }

        /// <summary>
        /// Dpi is taken from the chosen file. Thickness is a random 0..5 mm when the draw is below
        /// 0.2, otherwise 0.1 mm. Roughness is drawn between 0.1 and 0.9, and a draw below 0.99
        /// makes the image sticky. Content is then updated with extraction not delayed.
        /// </summary>
        public Image(Random random) : this()
        {
            File = FileBank.Instance.GetImage(random);
            Dpi = file.Dpi;
            Thickness = random.NextDouble() < 0.2 ? random.NextDouble() * 5 : 0.1;
            Roughness = random.NextDouble(0.1, 0.9);
            Sticky = random.NextDouble() < 0.99;

            UpdateContent(delayExtraction: false);
        }

        static readonly Cache<FileData, UIImage> imageCache = new Cache<FileData, UIImage>((file) =>
        {
            try
            {
                return file.GetUIImage();
            }
            catch (Exception e)
            {
                App.Error(e);
                return null;
            }
        });
    }
}
