/*
 * Keeps track of a ring of audio input buffers while samples are captured. The constructor fixes a
 * buffer length of 0.05 s at the given sample rate. Each time the queue hands a buffer back, the
 * completion handler finds that buffer by its native pointer and marks it unqueued. If the
 * buffer's index has reached the lead, it also marks it as not consumed. The handler then puts
 * every unqueued buffer back on the queue. Stop uses a lock so that only the first call stops and
 * disposes the queue.
 */
using System;
using AudioToolbox;
using Foundation;
using System.Runtime.CompilerServices;

namespace Circuit2
{
    public class CoreAudioRecorder
    {
        InputAudioQueue _queue;
        double _bufferTime;
        int _numAudioSamplesPerBuffer;
        Buffer[] _buffers;
        int _bufferLead;
        int _curBuffer;
        int _curIndex;

        public int SimFrequency { [MethodImpl (MethodImplOptions.NoInlining)]private set; get; }
        bool _stopped;

        bool _started;

        [MethodImpl (MethodImplOptions.NoInlining)]
        public CoreAudioRecorder (int simFrequency)
        {
            SimFrequency = simFrequency;
            _bufferTime = 0.05;
            // Samples per buffer are truncated to a whole number: at 44100 Hz, 44100 × 0.05 gives
            // 2205.
            _numAudioSamplesPerBuffer = (int)(simFrequency * _bufferTime);
            // With a lead of 1, a buffer whose index is 0 is requeued but never marked unconsumed.
            _bufferLead = 1;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private void HandleInputCompleted (object sender, InputCompletedEventArgs e)
        {
            //
            // Use the buffers if we are past the lead time
            //
            for (var i = 0; i < _buffers.Length; i++) {
                var buffer = _buffers[i];
                // Buffers are matched by native pointer, so each AudioBuffer must be distinct for
                // the right entry to be updated.
                if (buffer.AudioBuffer != e.IntPtrBuffer) continue;
                buffer.IsQueued = false;
                if (buffer.BufferIndex >= _bufferLead) {
                    buffer.Consumed = false;
                }
            }

            //
            // Always requeue all buffers
            //
            for (var i = 0; i < _buffers.Length; i++) {
                var buffer = _buffers[i];
                if (!buffer.IsQueued) {
                    buffer.IsQueued = true;
                    // The byte size is samples × 2 for 16-bit audio, for example 2205 × 2 = 4410
                    // bytes.
                    _queue.EnqueueBuffer (buffer.AudioBuffer, _numAudioSamplesPerBuffer * sizeof (short), null);
                }
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void Stop ()
        {
            // Only the flag check happens under the lock, so the queue is stopped and disposed
            // outside it, and at most once.
            lock (this) {
                if (_queue == null) return;
                if (_stopped) return;
                _stopped = true;
            }
            // Passing true stops at once rather than after the queued audio has played.
            _queue.Stop (true);
            _queue.Dispose ();
            _queue = null;
        }

        class Buffer
        {
            public int BufferIndex;
            public IntPtr AudioBuffer;
            public short[] InBuffer;
            public int NumSamples;
            public bool IsQueued;
            public bool Consumed;
        }
    }
}
