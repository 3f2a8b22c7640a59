// Stand-in for Apple's AVFoundation audio engine as Xamarin.iOS names it: the graph of nodes is kept,
// no sound reaches a device.
using System;
using Foundation;

namespace AVFoundation
{
	public class AVAudioNode : NSObject
	{
		public AVAudioEngine Engine { get; internal set; }
	}

	public class AVAudioMixerNode : AVAudioNode
	{
		public float Volume { get; set; } = 1;
	}

	public class AVAudioOutputNode : AVAudioNode
	{
		public AVAudioFormat GetBusOutputFormat (nuint bus) => new AVAudioFormat (AVAudioCommonFormat.PCMFloat32, 44100, 2, false);
	}

	public enum AVAudioCommonFormat { PCMFloat32 }

	public class AVAudioFormat : NSObject
	{
		public AVAudioFormat () { }

		public AVAudioFormat (AVAudioCommonFormat format, double sampleRate, uint channels, bool interleaved) { ChannelCount = channels; }

		public uint ChannelCount { get; }
	}

	/// <summary>A buffer of float samples, one array a channel; FrameLength of them are valid.</summary>
	public class AVAudioPcmBuffer : NSObject
	{
		public AVAudioPcmBuffer (AVAudioFormat format, uint frameCapacity)
		{
			Format = format;
			FloatChannelData = new float[Math.Max (1, (int) format.ChannelCount)][];
			for (var i = 0; i < FloatChannelData.Length; i++)
				FloatChannelData[i] = new float[frameCapacity];
		}

		public AVAudioFormat Format { get; }
		public uint FrameLength { get; set; }
		public float[][] FloatChannelData { get; private set; }

		public NSObject Copy ()
		{
			var copy = (AVAudioPcmBuffer) MemberwiseClone ();
			copy.FloatChannelData = Array.ConvertAll (FloatChannelData, c => (float[]) c.Clone ());
			return copy;
		}
	}

	public class AVAudioPlayerNode : AVAudioNode
	{
		public float Volume { get; set; } = 1;

		public bool Playing { get; private set; }

		public void Play () => Playing = Engine?.Running == true;

		/// <summary>No sound reaches a device: the buffer is let go unplayed, so none completes.</summary>
		public void ScheduleBuffer (AVAudioPcmBuffer buffer, Action completionHandler) { }

		public void Stop () => Playing = false;
	}

	public class AVAudioEngine : NSObject
	{
		public AVAudioMixerNode MainMixerNode { get; } = new AVAudioMixerNode ();

		public AVAudioOutputNode OutputNode { get; } = new AVAudioOutputNode ();

		public bool Running { get; private set; }

		public void AttachNode (AVAudioNode node) => node.Engine = this;

		public void Connect (AVAudioNode sourceNode, AVAudioNode targetNode, AVAudioFormat format) { }

		public void Prepare () { }

		public bool StartAndReturnError (out NSError outError)
		{
			outError = null;
			return Running = true;
		}

		public void Stop () => Running = false;
	}
}
