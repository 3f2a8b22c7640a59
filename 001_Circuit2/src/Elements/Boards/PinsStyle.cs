/*
 * Ways a board's pins are laid out; no member has value 2.
 */
namespace Circuit2.Elements.Boards
{
	public enum PinsStyle
	{
		None = 0,
		TopPins = 1,
		BottomPins = 3,
		FyzBot = 4,
		TeensyUsb = 5,
	}
}
