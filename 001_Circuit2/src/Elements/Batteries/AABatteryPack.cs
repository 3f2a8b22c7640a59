/*
 * Declares a battery pack element whose Random constructor first runs the empty constructor and
 * then applies Mutate with the given generator.
 */
using System;
using System.Collections.Generic;
using SceneKit;
using Circuit2.Utilities;

namespace Circuit2.Elements.Batteries
{
    public class AABatteryPack : Element
    {
        List<AABattery> batteries;

        public AABatteryPack ()
        {
        }

        public AABatteryPack (Random random) : this ()
        {
            // Runs only after this () has finished, so Mutate acts on a fully built pack.
            Mutate (random);
        }
    }
}
