/*
 * An Eagle rotation: an angle in degrees with mirror and spin flags.
 */
namespace Circuit2.FileFormats.Eagle
{
	public struct Rotation
	{
		public double Degrees;
		public bool Mirror;
		public bool Spin;
	}
}
