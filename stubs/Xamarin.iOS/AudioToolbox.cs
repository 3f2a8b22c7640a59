// Stand-in for Apple's AudioToolbox audio queues as Xamarin.iOS names them: a queue allocates its buffers
// (an AudioQueueBuffer with its data block, in unmanaged memory, as the native queue does) and keeps the ones
// enqueued, in order; no sound reaches a device and no sound comes in, so no buffer completes.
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
		public int Reserved;
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct AudioQueueBuffer
	{
		public uint AudioDataBytesCapacity;
		public IntPtr AudioData;
		public uint AudioDataByteSize;
		public IntPtr UserData;
		public uint PacketDescriptionCapacity;
		public IntPtr PacketDescriptions;
		public int PacketDescriptionCount;
	}

	public struct AudioStreamPacketDescription
	{
		public long StartOffset;
		public int VariableFramesInPacket;
		public int DataByteSize;
	}

	public class BufferCompletedEventArgs : EventArgs
	{
		public BufferCompletedEventArgs (IntPtr buffer) { IntPtrBuffer = buffer; }
		public IntPtr IntPtrBuffer { get; }
	}

	public class InputCompletedEventArgs : EventArgs
	{
		public InputCompletedEventArgs (IntPtr buffer) { IntPtrBuffer = buffer; }
		public IntPtr IntPtrBuffer { get; }
	}

	public abstract class AudioQueue : IDisposable
	{
		readonly List<IntPtr> allocated = new List<IntPtr> ();

		protected AudioQueue (AudioStreamBasicDescription description) { }

		/// <summary>The buffers enqueued and not yet given back, with the bytes each holds.</summary>
		public List<(IntPtr Buffer, int ByteSize)> Enqueued { get; } = new List<(IntPtr, int)> ();

		public int AllocateBuffer (int bufferSize, out IntPtr audioQueueBuffer)
		{
			var header = new AudioQueueBuffer { AudioDataBytesCapacity = (uint) bufferSize, AudioData = Marshal.AllocHGlobal (bufferSize) };
			audioQueueBuffer = Marshal.AllocHGlobal (Marshal.SizeOf<AudioQueueBuffer> ());
			Marshal.StructureToPtr (header, audioQueueBuffer, false);
			allocated.Add (audioQueueBuffer);
			return 0;
		}

		public int EnqueueBuffer (IntPtr audioQueueBuffer, int bytes, AudioStreamPacketDescription[] desc)
		{
			Enqueued.Add ((audioQueueBuffer, bytes));
			return 0;
		}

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
			Enqueued.Clear ();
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

		public event EventHandler<InputCompletedEventArgs> InputCompleted;
	}
}
