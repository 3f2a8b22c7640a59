namespace Circuit2.UI
{
	/// <summary>
	/// The editor's sounds play through the app's audio output.
	/// </summary>
	public static class SoundEffects
	{
		/// <summary>
		/// Readies the output, so the first effect plays at once.
		/// </summary>
		public static void Load()
		{
			AudioTools.CurrentPlayer.Prepare();
		}
	}
}
