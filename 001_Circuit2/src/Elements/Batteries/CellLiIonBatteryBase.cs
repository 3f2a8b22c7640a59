/*
 * Abstract lithium-ion battery layer that adds no members of its own.
 */
using SceneKit;
using UIKit;

namespace Circuit2.Elements.Batteries
{
    public abstract class CellLiIonBatteryBase : BatteryBase
    {
        protected CellLiIonBatteryBase()
        {
        }
    }
}
