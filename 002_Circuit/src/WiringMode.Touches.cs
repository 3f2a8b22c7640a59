using CrossGraphics;

namespace Circuit
{
	public partial class WiringMode
	{
		/// <summary>
		/// A lifted finger ends the wiring it started, as a cancelled one does.
		/// </summary>
		public override void TouchesEnded (CirSim circuit, CanvasTouch[] touches)
		{
			Wired = EndWiring (circuit);
		}
	}
}
