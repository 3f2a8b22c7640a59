// Stand-in for Apple's AudioToolbox audio queues as Xamarin.iOS names them: a queue allocates its buffers
// (an AudioQueueBuffer with its data block, in unmanaged memory, as the native queue does) and frees them when
// disposed; no sound reaches a device and no sound comes in, so no buffer completes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AudioToolbox
{
	public enum AudioFormatType { LinearPCM = 0x6c70636d }

	[Flags]
	public enum AudioFormatFlags { LinearPCMIsSignedInteger = 1 << 2, LinearPCMIsPacked = 1 << 3 }

	public struct AudioStreamBasicDescription
	{
		public double SampleRate;
		public AudioFormatType Format;
		public AudioFormatFlags FormatFlags;
		public int BytesPerPacket;
		public int FramesPerPacket;
		public int BytesPerFrame;
		public int ChannelsPerFrame;
		public int BitsPerChannel;
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct AudioQueueBuffer
	{
		public IntPtr AudioData;
	}

	public struct AudioStreamPacketDescription
	{
	}

	public class BufferCompletedEventArgs : EventArgs
	{
		public IntPtr IntPtrBuffer { get; }
	}

	public class InputCompletedEventArgs : EventArgs
	{
		public IntPtr IntPtrBuffer { get; }
	}

	public abstract class AudioQueue : IDisposable
	{
		readonly List<IntPtr> allocated = new List<IntPtr> ();

		protected AudioQueue (AudioStreamBasicDescription description) { }

		public int AllocateBuffer (int bufferSize, out IntPtr audioQueueBuffer)
		{
			var header = new AudioQueueBuffer { AudioData = Marshal.AllocHGlobal (bufferSize) };
			audioQueueBuffer = Marshal.AllocHGlobal (Marshal.SizeOf<AudioQueueBuffer> ());
			Marshal.StructureToPtr (header, audioQueueBuffer, false);
			allocated.Add (audioQueueBuffer);
			return 0;
		}

		public int EnqueueBuffer (IntPtr audioQueueBuffer, int bytes, AudioStreamPacketDescription[] desc) => 0;

		public int Start () => 0;

		public int Stop (bool immediate) => 0;

		public int Flush () => 0;

		public void Dispose ()
		{
			foreach (var p in allocated) {
				Marshal.FreeHGlobal (Marshal.PtrToStructure<AudioQueueBuffer> (p).AudioData);
				Marshal.FreeHGlobal (p);
			}
			allocated.Clear ();
		}
	}

	public class OutputAudioQueue : AudioQueue
	{
		public OutputAudioQueue (AudioStreamBasicDescription description) : base (description) { }

		public event EventHandler<BufferCompletedEventArgs> BufferCompleted;
	}

	public class InputAudioQueue : AudioQueue
	{
		public InputAudioQueue (AudioStreamBasicDescription description) : base (description) { }
	}
}
