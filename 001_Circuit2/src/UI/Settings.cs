namespace Circuit2.UI
{
	/// <summary>
	/// Timings and sizes of the editor's screen; distances in the scene are in millimetres, on the
	/// screen in points.
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// Seconds a selection waits before hinting at the inspector, then at the simulation.
		/// </summary>
		public static double InspectorHintDelay = 3;
		public static double SimHintDelay = 6;

		/// <summary>
		/// Set once the user has selected, moved and wired parts by touch.
		/// </summary>
		public static bool LearnedCircuitTouches;

		public static double PowerViewHeight = 44;
		public static double PowerViewWidth = 240;

		/// <summary>
		/// Parts added together are placed this far apart.
		/// </summary>
		public static float ElementSeparationDistance = (float)(51 * Global.mm);

		public static double SceneCameraUpdateInterval = 0.25;
		public static double PresentAnimationDuration = 0.25;
		public static double LineWidth = 1;

		/// <summary>
		/// The inspector keeps this far from the part it inspects.
		/// </summary>
		public static double InspectorMinimumDistance = 44;

		/// <summary>
		/// Marks the layers that follow a dragged part.
		/// </summary>
		public const string DragUpdateKey = "dragUpdate";
	}
}
