using System;
using SceneKit;
using UIKit;
using CoreGraphics;

namespace Circuit2.Utilities
{
    internal class DynamicMaterialCache<TKey>
    {
        readonly Cache<TKey, SCNMaterial> materials;

        public SCNMaterial this[TKey key]
        {
            get
            {
                return null;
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
        /// The caller draws the whole image for a key and an int argument.
        /// </summary>
        public DynamicMaterialCache(string name, Func<TKey, int, UIImage> drawImage)
        {
        }
    }
}
