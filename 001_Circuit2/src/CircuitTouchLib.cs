using System;
using System.Collections.Generic;
using CoreGraphics;
using SceneKit;
using UIKit;

namespace CircuitTouchLib
{
    public static class MathUtil
    {
        public const double DegToRad = Math.PI / 180;

        public static double DegreesToRadians(double degrees) => degrees * DegToRad;

        /// <summary>
        /// The nearest whole number.
        /// </summary>
        public static int RoundToInt(this nfloat value) => (int)Math.Round(value);
    }

    /// <summary>
    /// How a part lies: along X (horizontal) or along Z (vertical) on the ground.
    /// </summary>
    [Flags]
    public enum ElementFlags
    {
        None = 0,
        Horizontal = 1 << 0,
        Vertical = 1 << 1,
    }

    /// <summary>
    /// The surfaces of a part that get materials of their own.
    /// </summary>
    public static class PropertyIDs
    {
        public const int body = 0;
        public const int switchFront = 1;
        public const int wheel = 2;
    }

    /// <summary>
    /// Sizes the parts draw their textures at.
    /// </summary>
    public static class MainViewController
    {
        public const int TextureSize = 256;
        public const int NubRadialSegments = 24;
        public const int NubHeightSegments = 4;
    }

    /// <summary>
    /// What one surface of a part was last given; a material is given a colour or a drawn image
    /// again only when it changed.
    /// </summary>
    public class MaterialVertexArray
    {
        UIColor color;
        (int, int, uint)? imageKey;

        /// <summary>
        /// The colour a part shows: highlighted while selected, lighter under the finger.
        /// </summary>
        public static UIColor GetEffectColor(bool selected, bool isMouse, UIColor color)
        {
            if (selected)
            {
                return UIColor.Cyan;
            }
            if (isMouse)
            {
                var c = color.CGColor.Components;
                return new UIColor((1 + c[0]) / 2, (1 + c[1]) / 2, (1 + c[2]) / 2, c[3]);
            }
            return color;
        }

        public void SetUpdated(SCNMaterial material, UIColor newColor)
        {
            if (Equals(color, newColor) && Equals(material.Diffuse.Contents, newColor))
            {
                return;
            }
            color = newColor;
            material.Diffuse.Contents = newColor;
        }

        /// <summary>
        /// Draws the surface's image, w by h, and gives it to the material.
        /// </summary>
        public void SetUpdatedImage(SCNMaterial material, Action<(int, int, uint), CGContext, float, float, int> draw, int w, int h, int propertyId)
        {
            var key = (w, h, (uint)propertyId);
            if (imageKey == key && material.Diffuse.Contents is UIImage)
            {
                return;
            }
            imageKey = key;
            UIGraphics.BeginImageContextWithOptions(new CGSize(w, h), false, 1);
            try
            {
                draw(key, UIGraphics.GetCurrentContext(), w, h, propertyId);
                material.Diffuse.Contents = UIGraphics.GetImageFromCurrentImageContext();
            }
            finally
            {
                UIGraphics.EndImageContext();
            }
        }
    }

    /// <summary>
    /// A part's values for its surfaces, by property id, each made when first asked for.
    /// </summary>
    public class PropertyTable<T> where T : new()
    {
        readonly Dictionary<int, T> values = new Dictionary<int, T>();

        public T this[int propertyId]
        {
            get
            {
                if (!values.TryGetValue(propertyId, out var v))
                {
                    values[propertyId] = v = new T();
                }
                return v;
            }
        }
    }
}
