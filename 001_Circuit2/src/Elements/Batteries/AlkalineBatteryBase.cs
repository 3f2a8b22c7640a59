/*
 * Abstract layer between battery behaviour and the alkaline cell shapes; adds no members.
 */
namespace Circuit2.Elements.Batteries
{
    public abstract class AlkalineBatteryBase : BatteryBase
    {
        protected AlkalineBatteryBase ()
        {
        }
    }
}
