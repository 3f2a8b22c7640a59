namespace Circuit2.UI
{
	/// <summary>
	/// The values a workspace keeps a history of are named by key.
	/// </summary>
	public static class ValueHistory
	{
		public enum ValueHistoryKeys
		{
			Circuit,
		}
	}
}
