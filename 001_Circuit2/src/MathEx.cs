/*
 * Shared constants: a unit scale of 1.0, a physics force scale, and a physics step of 1/600 s,
 * which is about 1.67 ms.
 */
using CoreAnimation;
using CoreGraphics;
using SceneKit;
using System.Runtime.CompilerServices;

namespace Circuit2
{
    public static class MathEx
    {
        public const double MMScale = 1.0;

        public const double PhysicsForceScale = 50.0;

        public const double PhysicsTimeStep = (1.0 / 600.0);

        public class SampledBezier
        {
            public float TotalLength;

            [MethodImpl (MethodImplOptions.NoInlining)]
            public SampledBezier () {
            }
        }
    }
}
