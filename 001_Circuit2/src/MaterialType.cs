/*
 * Material kinds from plastic to fabric, numbered 0 to 4.
 */
namespace Circuit2
{
	public enum MaterialType
	{
		Plastic = 0,
		Gold = 1,
		Silver = 2,
		Crystal = 3,
		Fabric = 4,
	}
}
