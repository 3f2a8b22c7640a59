/*
 * Runs the simulation on a background thread. Run starts the thread or wakes it, Pause clears the
 * run flag and interrupts the thread, and Stop sets the stop flag and drops the thread. While
 * paused, the thread waits on the wake event. While running, it waits 10 ms before each
 * UpdateCircuit call. It waits an extra 50 ms, then resets its reference time, when
 * LastIterationTime has moved on by more than MaxStep times 1000 since that reference time. The
 * flags are plain fields, written by the callers and read by the thread.
 */
using CrossGraphics;
using Foundation;
using System;
using System.Threading;

namespace Circuit
{
	public class CircuitUpdater
	{
		const int SleepWhenBehindMilliseconds = 50;
		const int SleepWhenAheadMilliseconds = 10;

		readonly CirSim _circuit;
		Thread _thread;
		AutoResetEvent _wakeEvent;
		readonly ManualResetEvent _sleepEvent;
		bool _shouldRun;
		bool _shouldStop;

		NSAutoreleasePool _pool;

		public CircuitUpdater (CirSim circuit)
		{
			_circuit = circuit;
			_shouldRun = false;
			_shouldStop = false;
			_sleepEvent = new ManualResetEvent (false);
		}

		public void Run ()
		{
			if (_thread == null) {
				_shouldRun = true;
				_shouldStop = false;

				_wakeEvent = new AutoResetEvent (false);
				_thread = new Thread (RunThread);
				_thread.IsBackground = true;
				_thread.Start ();
			} else {
				_shouldRun = true;
				_wakeEvent.Set ();
			}
		}

		public void Pause ()
		{
			if (_thread != null) {
				_shouldRun = false;
				_thread.Interrupt ();
			}
		}

		public void Stop ()
		{
			if (_thread != null) {
				_shouldStop = true;

				_thread.Interrupt ();
				_thread = null;
			}
		}

		void RunThread ()
		{
			while (!_shouldStop) {
				while (!_shouldRun && !_shouldStop) {
					// Interrupt makes a blocked WaitOne throw. The empty catch absorbs that, so
					// the loop goes back and checks the flags.
					try {
						_wakeEvent.WaitOne ();
					} catch {
					}
				}

				var lastTime = CirSim.LastIterationTime ();
				_pool = new NSAutoreleasePool ();

				while (!_shouldStop && _shouldRun) {
					if ((CirSim.LastIterationTime () - lastTime) / (1000 * 1.0) > _circuit.MaxStep) {
						try {
							_sleepEvent.WaitOne (TimeSpan.FromMilliseconds (SleepWhenBehindMilliseconds));
						} catch {
						}

						var rightNow = CirSim.LastIterationTime ();

						lastTime = rightNow;
					}

					try {
						_sleepEvent.WaitOne (TimeSpan.FromMilliseconds (SleepWhenAheadMilliseconds));
					} catch {
					}

					_circuit.UpdateCircuit ();
				}

				_pool.Dispose ();
			}
		}
	}
}
