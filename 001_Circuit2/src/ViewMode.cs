/*
 * Ways an element is shown; the members after Schematic take the numbers 2 to 6.
 */
namespace Circuit2
{
	public enum ViewMode
	{
		Physical = 0,
		Schematic = 1,
		Normal,
		Selected,
		Editing,
		Hover,
		Pasted,
	}
}
