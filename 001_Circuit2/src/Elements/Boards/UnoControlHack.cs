namespace Circuit2.Elements.Boards
{
	/// <summary>
	/// The serial input the board's program reads: a ring of characters.
	/// </summary>
	public static class UnoControlHack
	{
		public const int SERIAL_RX_BUFFER_SIZE = 64;
		public static readonly int[] serialRingBuffer = new int[SERIAL_RX_BUFFER_SIZE];
		public static int rxBufferStart;
		public static int rxBufferCount;
		public static bool serialEventRun;
	}
}
