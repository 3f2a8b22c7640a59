using System.Runtime.CompilerServices;
namespace Circuit
{
	/// <summary>
	/// Detects a level crossing in a stream of samples and latches IsTriggered until Reset.
	/// </summary>
	public class ScopeTrigger
	{
		// number of samples since last crossing

		private int _numSamples;
		
		// true if signal below level, false if above

		private bool _below;

		private double _level;

		public double Level {
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => _level = value;
		}

		private ScopeTriggerEvent _event;

		public ScopeTriggerEvent Event {
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => _event = value;
		}

		// was the graph triggered?
		public bool IsTriggered { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ScopeTrigger()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Reset()
		{
			// When the event is None, tracing is always treated as triggered.
			IsTriggered = _event == ScopeTriggerEvent.None;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Sample(double val)
		{
			if (!IsTriggered && _event != ScopeTriggerEvent.None) {
				if (_event == ScopeTriggerEvent.Transition) {
					// Transition fires on a crossing in either direction, since _below still holds
					// the side of the previous sample.
					if (_below == val > _level)
						IsTriggered = true;
				} else {
					// RisingEdge fires when a sample is above the level after one at or below it,
					// any other edge event on the crossing in the opposite direction.
					if ((_event == ScopeTriggerEvent.RisingEdge) == val > _level && _below == val > _level) {
						IsTriggered = true;
					}
				}
				// A sample exactly at the level counts as below.
				_below = !(val > _level);
			}
		}
	} // HS: ScopeTrigger

	/// <summary>
	/// What a trigger waits for: nothing, a crossing either way, or an edge.
	/// </summary>
	public enum ScopeTriggerEvent
	{
		None,
		Transition,
		RisingEdge,
		FallingEdge
	}
} // NS: Circuit
