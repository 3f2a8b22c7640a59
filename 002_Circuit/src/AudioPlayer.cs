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
            SimFrequency = simFrequency;
            SampleFrequency = simFrequency;
        }

        /// <summary>
        /// The frequency the player was made for, and how loud it plays, from 0 to 1.
        /// </summary>
        public double SampleFrequency { get; protected set; }
        public double SampleVolume { get; set; }

        /// <summary>
        /// Node voltages waiting to be played, scaled to -1..1.
        /// </summary>
        public float[] nodeVoltageBuf = new float[1024];

        public virtual void Start()
        {
        }

        /// <summary>
        /// Hands the newest sample of the refilled voltage buffer, its last, to the output: the
        /// buffer is refilled each time step, and the player plays one sample a step.
        /// </summary>
        public virtual void UpdateBuffer()
        {
            EmitSample(null, nodeVoltageBuf[nodeVoltageBuf.Length - 1]);
        }

        public void Dispose()
        {
            Stop();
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
                simFrequency = value;
            }
        }
	}
}
