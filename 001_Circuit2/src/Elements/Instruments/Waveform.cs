/*
 * Source waveform shapes, from steady DC to pulse, numbered 0 to 5.
 */
namespace Circuit2.Elements.Instruments
{
	public enum Waveform
	{
		DC = 0,
		AC = 1,
		Square = 2,
		Triangle = 3,
		Sawtooth = 4,
		Pulse = 5,
	}
}
