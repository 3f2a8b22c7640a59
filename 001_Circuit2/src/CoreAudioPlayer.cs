/*
 * Plays a stream of samples through a mono, signed 16-bit PCM output queue whose rate is the given
 * bandwidth. On the first EmitSample, the queue and three native buffers are created and started.
 * After that, each sample is clamped, written into the buffer being filled, and that buffer is
 * enqueued once it is full. When the queue finishes with a buffer, DequeueBuffer resets it and
 * hands it back through a concurrent queue for EmitSample to reuse. EmitSample and Stop share a
 * lock and the _stopped flag, so no samples are taken after Stop.
 */
using System;
using System.Collections.Concurrent;
using AudioToolbox;
using Foundation;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Circuit2
{
    public class CoreAudioPlayer
    {
        OutputAudioQueue _audioQueue;
        double _bufferTime;
        int _numAudioSamplesPerBuffer;
        Buffer[] _buffers;
        /// <summary>
        /// This concurrent queue is the hand-off between the completion handler, which takes no
        /// lock, and EmitSample, which runs under the lock.
        /// </summary>
        readonly ConcurrentQueue<Buffer> _availableBuffers = new ConcurrentQueue<Buffer>();
        Buffer _fillingBuffer;

        public ulong SimBandwidth { [MethodImpl (MethodImplOptions.NoInlining)]get; }
        bool _stopped;

        const double ToSample = short.MaxValue;
        const double ToRaw = 1 / ToSample;

        bool _started;

        [MethodImpl (MethodImplOptions.NoInlining)]
        public CoreAudioPlayer (ulong simBandwidth)
        {
            SimBandwidth = simBandwidth;
            _bufferTime = 0.05;
            // At 44100 Hz this gives 2205 samples per buffer. Each buffer holds twice this number.
            _numAudioSamplesPerBuffer = (int)(simBandwidth * _bufferTime);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void Handle_queueBufferCompleted (object sender, BufferCompletedEventArgs e)
        {
            DequeueBuffer (e.IntPtrBuffer);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void DequeueBuffer (IntPtr p)
        {
            for (var i = 0; i < _buffers.Length; i++) {
                if (_buffers[i].AudioBuffer == p) {
                    // Only full buffers are enqueued, and initial buffers start with Index set to
                    // their full length, so every returned buffer is expected to be full.
                    Debug.Assert (_buffers[i].Index == _buffers[i].InBuffer.Length);
                    _buffers[i].Index = 0;
                    _availableBuffers.Enqueue (_buffers[i]);
                    return;
                }
            }
            // A pointer that matches none of the three buffers throws.
            throw new Exception ("Failed to find buffer in EnqueueBuffer");
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void Stop ()
        {
            lock (this) {
                if (_audioQueue == null) return;
                if (_stopped) return;
                _stopped = true;
            }

            // The flush, start and stop run outside the lock; the lock has already ensured this
            // section runs once.
            _audioQueue.Flush ();

            if (_audioQueue != null) {
                _audioQueue.Start ();
                _audioQueue.Stop (true);
                _audioQueue.Dispose ();
                _audioQueue = null;
            }
        }

        class Buffer
        {
            public IntPtr AudioBuffer;
            public short[] InBuffer;
            public int Index;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void EmitSample (double val)
        {
            lock (this) {
                if (_stopped) return;

                if (!_started) {
                    // Example at 44100 Hz: 2 × 2205 × 2 = 8820 bytes per buffer, holding 4410
                    // samples, which is 0.1 s.
                    var allocSize = (2 * _numAudioSamplesPerBuffer * sizeof (short));

                    _audioQueue = new OutputAudioQueue (
                        new AudioStreamBasicDescription {
                            SampleRate = SimBandwidth,
                            Format = AudioFormatType.LinearPCM,
                            FormatFlags = AudioFormatFlags.LinearPCMIsPacked | AudioFormatFlags.LinearPCMIsSignedInteger,
                            FramesPerPacket = 1,
                            BitsPerChannel = sizeof (short) * 8,
                            ChannelsPerFrame = 1,
                            BytesPerFrame = sizeof (short),
                            BytesPerPacket = sizeof (short) * 1
                        });

                    _audioQueue.BufferCompleted += Handle_queueBufferCompleted;

                    _buffers = new Buffer[3];
                    for (var i = 0; i < _buffers.Length; i++) {
                        _audioQueue.AllocateBuffer (allocSize, out var pBuf);
                        // Index starts at the full length so that the check in DequeueBuffer holds
                        // when these first buffers come back.
                        _buffers[i] = new Buffer { AudioBuffer = pBuf, InBuffer = new short[allocSize / 2], Index = allocSize / 2 };
                    }

                    foreach (var buf in _buffers) {
                        // All three buffers are enqueued at full size before Start. Those three
                        // are enqueued with whatever they contain, and they come back to the
                        // available queue as each one completes.
                        _audioQueue.EnqueueBuffer (buf.AudioBuffer, allocSize, null);
                    }

                    _audioQueue.Start ();
                    _started = true;
                }

                if (_fillingBuffer == null) {
                    // If no buffer has come back yet, the sample is dropped.
                    if (!_availableBuffers.TryDequeue (out _fillingBuffer)) {
                        Debug.WriteLine ("Skipping sample: {0}", val);
                        return;
                    }
                }

                // Values are clamped to the short range and then truncated toward zero: 40000
                // becomes 32767, and 1.7 becomes 1.
                var clamped = val;
                if (clamped < short.MinValue) clamped = short.MinValue;
                else if (clamped > short.MaxValue) clamped = short.MaxValue;

                _fillingBuffer.InBuffer[_fillingBuffer.Index] = (short)clamped;
                _fillingBuffer.Index++;

                if (_fillingBuffer.Index >= _fillingBuffer.InBuffer.Length) {

                    var allocSize = (int)(_fillingBuffer.InBuffer.Length * sizeof (short));
                    // The native AudioQueueBuffer struct is read to find its data pointer. The
                    // Copy count is in shorts, not bytes.
                    var audioData = System.Runtime.InteropServices.Marshal.PtrToStructure<AudioQueueBuffer> (_fillingBuffer.AudioBuffer).AudioData;
                    System.Runtime.InteropServices.Marshal.Copy (_fillingBuffer.InBuffer, 0, audioData,
                        _fillingBuffer.InBuffer.Length);
                    _audioQueue.EnqueueBuffer (_fillingBuffer.AudioBuffer, allocSize, null);

                    // Clearing the reference makes the next sample take a fresh buffer from the
                    // available queue.
                    _fillingBuffer = null;
                }
            }
        }
    }
}
