using System.Runtime.CompilerServices;

namespace Circuit
{
	public abstract class AudioPlayer
	{
        /// <summary>
        /// Scales a value of 1.0 to 32767, the largest signed 16-bit sample. For example, 0.5
        /// becomes 16383.5 before any conversion.
        /// </summary>
        const double ToSample = 32767.0;
        /// <summary>
        /// The inverse of ToSample, used to turn a 16-bit sample back to the -1..1 range. For
        /// example, 32767 becomes 1.0.
        /// </summary>
        const double ToRaw = 1.0/32767.0;

        /// <summary>
        /// Defaults to 44100 samples per second. It is private and read through the virtual
        /// SimFrequency, which a subclass may override.
        /// </summary>
        private int simFrequency = 44100;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public abstract void EmitSample(CirSim circuit, double volts);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public abstract void Stop();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioPlayer(int simFrequency)
        {
        }

        public virtual int SimFrequency
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return simFrequency;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
            }
        }
	}
}
