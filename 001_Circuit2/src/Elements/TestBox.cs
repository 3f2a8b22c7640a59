/*
 * A test element whose constructor builds a green box with one lug port at each end along X.
 */
using System;
using SceneKit;
using CircuitTouchLib;

namespace Circuit2.Elements
{
    public class TestBox : Element
    {
        /// <summary>
        /// The radius of the box's leads, and half its width.
        /// </summary>
        const double Radius = 1;

        public TestBox(Random rand)
        {
            // Each lug's inner point sits at 0.8 of its outer distance: the outer points are at ±2
            // and the inner points at ±1.6. geometryRadius 1 gives spheres of radius 1, with cache
            // key 1000.
            const double RadSizeMultiplier = 0.8f;
            
            var a = new Port();
            a.Set(Port.Type.Lug, internalPoint: new SCNVector3((float)(RadSizeMultiplier * Radius * 2), 0, 0), externalPoint: new SCNVector3(Radius * 2, 0, 0),
                      hitRadius: 0.25, expandX: HitBox.Expansion.Both, expandY: HitBox.Expansion.Both, expandZ: HitBox.Expansion.Both,
                      geometryRadius: Radius, angleRadians: 0, material: Material.Type.Lead);
            Ports.Add(a);

            var b = new Port();
            b.Set(Port.Type.Lug, internalPoint: new SCNVector3((float)(-RadSizeMultiplier * Radius * 2), 0, 0), externalPoint: new SCNVector3(-Radius * 2, 0, 0),
                      hitRadius: 0.25, expandX: HitBox.Expansion.Both, expandY: HitBox.Expansion.Both, expandZ: HitBox.Expansion.Both,
                      geometryRadius: Radius, angleRadians: 0, material: Material.Type.Lead);
            Ports.Add(b);

            // The box is 2 wide along X and 1 in the other two directions, so its faces are at ±1
            // and the ports reach 1 unit beyond them.
            var body = SCNBox.Create(2 * Radius, 1, 1, 0);
            body.FirstMaterial.Diffuse.Contents = new RGB(0, 1, 0).UIColor;
            geometryNode.Geometry = body;
        }
    }
}
