namespace Circuit2.Elements
{
	/// <summary>
	/// Physical is 0 and therefore the default value.
	/// </summary>
	public enum ConnectionType
	{
		Physical = 0,
		Electrical = 1,
	}
}
