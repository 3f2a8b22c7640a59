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

        /// <summary>
        /// The player feeds the engine's mixer, joined once when the output is made.
        /// </summary>
        public AudioOutput ()
        {
            engine.AttachNode (node);
            engine.Connect (node, engine.MainMixerNode, null);
        }

        public void Prepare ()
        {
            engine.Prepare ();
        }

        public void Play ()
        {
            engine.StartAndReturnError (out _);
            node.Play ();
        }
    }
}
