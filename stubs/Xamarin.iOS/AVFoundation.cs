// Stand-in for Apple's AVFoundation audio engine as Xamarin.iOS names it: the graph of nodes is kept,
// no sound reaches a device.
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
	}

	public class AVAudioFormat : NSObject
	{
	}

	public class AVAudioPlayerNode : AVAudioNode
	{
		public float Volume { get; set; } = 1;

		public bool Playing { get; private set; }

		public void Play () => Playing = Engine?.Running == true;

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
