using AVFoundation;

namespace Circuit2
{
    /// <summary>
    /// The app's sound output, prepared and started once at launch so the first sound plays at once.
    /// </summary>
    public static class AudioTools
    {
        public static readonly AudioOutput CurrentPlayer = new AudioOutput ();
    }

    public class AudioOutput
    {
        readonly AVAudioEngine engine = new AVAudioEngine ();
        readonly AVAudioPlayerNode node = new AVAudioPlayerNode ();

        public void Prepare ()
        {
            engine.AttachNode (node);
            engine.Connect (node, engine.MainMixerNode, null);
            engine.Prepare ();
        }

        public void Play ()
        {
            engine.StartAndReturnError (out _);
            node.Play ();
        }
    }
}
