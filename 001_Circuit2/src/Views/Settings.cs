namespace Circuit2.Views
{
	/// <summary>
	/// The physical world the editor's scene shows, in SI units.
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// The light a lit room reflects onto the parts; the headlamp's ambient part counts
		/// towards it.
		/// </summary>
		public static double CyclistReflectedLight = 800;

		/// <summary>
		/// In metres per second squared.
		/// </summary>
		public static double Gravity = -9.81;

		public static float SceneCameraFocalLength = 40;

		/// <summary>
		/// Set when the user asked for the camera to go back to where it started.
		/// </summary>
		public static bool ForceRestored;

		/// <summary>
		/// Millimetres from the camera to the selection within which the camera counts as near it.
		/// </summary>
		public static double SelectionCameraDistance = 610 * Global.mm;
	}
}
