/*
 * Servo sizes from Regular to Large, numbered 0 to 5.
 */
namespace Circuit2.Elements.Actuators
{
	public enum ServoSize
	{
		Regular = 0,
		Mini = 1,
		Micro = 2,
		SubMicro = 3,
		Nano = 4,
		Large = 5,
	}
}
