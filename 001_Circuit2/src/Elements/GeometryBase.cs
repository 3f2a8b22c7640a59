/*
 * Abstract base for elements that carry a colour, a material type and a roughness. Each of those
 * three setters stores the value and then calls UpdateMaterial, so the look follows every change.
 * The sticky flag's setter only stores it. Mutate changes exactly one of the three appearance
 * values, picked at random.
 */
using System;
using UIKit;
using Newtonsoft.Json;
using Circuit2.Utilities;
using SceneKit;

namespace Circuit2.Elements
{
    public abstract class GeometryBase : Element, IHasColor
    {
        UIColor color = UIColor.Black.RandomGrayscaleByAlpha();

        public UIColor Color
        {
            get => color;
            set
            {
                color = value;
                UpdateMaterial();
            }
        }

        MaterialType materialType = MaterialType.Fabric;

        public MaterialType Material
        {
            get => materialType;
            set
            {
                materialType = value;
                UpdateMaterial();
            }
        }

        double roughness = 0.9;

        /// <summary>
        /// The inspector limits roughness to 0..1. Mutate stays in that range by rounding
        /// NextDouble to three places, e.g. 0.73519 becomes 0.735.
        /// </summary>
        [Inspector(Min = 0, Max = 1)]
        public double Roughness
        {
            get => roughness;
            set
            {
                roughness = value;
                UpdateMaterial();
            }
        }

        protected bool sticky = false;

        public bool Sticky
        {
            get => sticky;
            set
            {
                sticky = value;
            }
        }

        public override void Mutate(Random random)
        {
            // Each entry reassigns its value through the property setter, so the chosen mutation
            // also refreshes the material.
            var mutationFunctions = new Action[]
            {
                () => Color = UIColor.Black.RandomGrayscaleByAlpha(),
                () => Material = random.GetEnumValue<MaterialType>(),
                () => Roughness = Math.Round(random.NextDouble(), 3),
            };

            mutationFunctions.PickRandom(random).Invoke();
        }
    }
}
