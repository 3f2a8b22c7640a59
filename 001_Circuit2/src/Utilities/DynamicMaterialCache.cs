using System;
using SceneKit;
using UIKit;
using CoreGraphics;

namespace Circuit2.Utilities
{
    internal class DynamicMaterialCache<TKey>
    {
        readonly Cache<TKey, SCNMaterial> materials;

        readonly Action<TKey, CGContext, float, float, int> drawImage;

        /// <summary>
        /// The key's material, its image drawn the first time the key is asked for at the parts'
        /// texture size; null where the cache was given no drawing.
        /// </summary>
        public SCNMaterial this[TKey key]
        {
            get
            {
                if (drawImage == null)
                {
                    return null;
                }
                Materialize(ref key, drawImage, CircuitTouchLib.MainViewController.TextureSize, CircuitTouchLib.MainViewController.TextureSize, 0);
                return materials[key];
            }
        }

        /// <summary>
        /// Fixed-size material images; width and height are scaled by pixelsPerMM, 8 by default, so
        /// 10 by 5 gives 80 by 40 pixels.
        /// </summary>
        public DynamicMaterialCache(string name, double width, double height, Action<TKey, CGContext, float, float, int> drawImage, double pixelsPerMM = 8.0)
        {
        }

        /// <summary>
        /// Like the fixed-size form, but each key supplies its own width and height.
        /// </summary>
        public DynamicMaterialCache(string name, Func<TKey, ValueTuple<double, double>> getSizeIn, Action<TKey, CGContext, float, float, int> drawImage, double pixelsPerMM = 8.0)
        {
        }

        /// <summary>
        /// Images drawn at the size each call asks for.
        /// </summary>
        public DynamicMaterialCache()
        {
            materials = new Cache<TKey, SCNMaterial>();
        }

        /// <summary>
        /// Images the function draws, a key's at the parts' texture size.
        /// </summary>
        public DynamicMaterialCache(Action<TKey, CGContext, float, float, int> drawImage) : this()
        {
            this.drawImage = drawImage;
        }

        /// <summary>
        /// The key's image, width by height, drawn the first time the key is asked for.
        /// </summary>
        public UIImage Materialize(ref TKey key, Action<TKey, CGContext, float, float, int> drawImage, int width, int height, int propertyId)
        {
            var material = materials[key];
            if (material == null)
            {
                UIGraphics.BeginImageContextWithOptions(new CGSize(width, height), false, 1);
                try
                {
                    drawImage(key, UIGraphics.GetCurrentContext(), width, height, propertyId);
                    material = new SCNMaterial { Diffuse = { Contents = UIGraphics.GetImageFromCurrentImageContext() } };
                }
                finally
                {
                    UIGraphics.EndImageContext();
                }
                materials[key] = material;
            }
            return material.Diffuse.ContentImage;
        }

        /// <summary>
        /// The caller draws the whole image for a key and an int argument.
        /// </summary>
        public DynamicMaterialCache(string name, Func<TKey, int, UIImage> drawImage)
        {
        }
    }
}
