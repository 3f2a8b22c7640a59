/*
 * Buzzer and Speaker are two-terminal audio parts that each load the circuit as a plain resistor
 * and turn what flows through them into sound. On each pass the part stamps the resistor and reads
 * the branch current back from the solved node voltages. At the start of the next iteration it
 * hands a sample to AudioBase.EmitSample, which scales the sample by the volume and passes it to a
 * private Player. Player keeps the samples in a ring array and feeds them to an AVAudioEngine
 * player node as scheduled PCM buffers. Changing Volume or resetting the element stops that
 * player, and the next sample builds a new one.
 */
using System;
using Circuit2.Utilities;
using SceneKit;
using AVFoundation;
using Newtonsoft.Json;
using static Circuit2.Simulation;
using AudioToolbox;
using System.Runtime.CompilerServices;
using Foundation;

namespace Circuit2.Elements.Audio
{
    /// <summary>
    /// A resistor of Resistance ohms whose sample is the voltage across it weighted by the square
    /// of Frequency.
    /// </summary>
    public class Buzzer : AudioBase
    {
        /// <summary>
        /// Defaults to 1 Ω and 1000 Hz; the two leads are made and registered by
        /// AudioBase.SetPorts.
        /// </summary>
        public Buzzer()
        {
            resistance = 1;
            frequency = 1000;
            SetPorts(out anode, out cathode);
        }

        [Inspector(Units = "Ω", Min = 1, Max = 10000)]
        public double Resistance { get => resistance; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref resistance, value); } }

        [Inspector(Units = "Hz", Min = 10, Max = 3000)]
        public double Frequency { get => frequency; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref frequency, value); } }

        [JsonIgnore]
        [Inspector(Units = "W")]
        public double Power { [MethodImpl(MethodImplOptions.NoInlining)] get => JouleHeating; }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void Stamp(Simulation simulation, int[] nets, int[] volts)
        {
            // The resistance is stamped as an ordinary resistor between the nets of the two leads,
            // so the buzzer draws current like any other load of that size.
            simulation.StampResistor(nets[anode.Index], nets[cathode.Index], resistance);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void CalculateCurrent(Simulation simulation, int[] nets, int[] volts)
        {
            // Ohm's law on the solved node voltages: 5 V on the anode and 0 V on the cathode
            // across 1 Ω gives 5 A. Current reads this value back, so it must be set before
            // StartIteration uses it.
            BranchCurrent = (simulation.volts[nets[anode.Index]] - simulation.volts[nets[cathode.Index]]) / resistance;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void StartIteration(Simulation simulation)
        {
            // Current times resistance is the voltage drop, which is then multiplied by frequency
            // squared. For 0.01 A through 1 Ω at 1000 Hz the sample is 0.01 × 1 × 1,000,000 =
            // 10000; at the default volume of 50, EmitSample scales it by 0.3^4 × 50 / 10000 =
            // 0.0000405, giving about 0.405.
            EmitSample(simulation, Current * resistance * Math.Pow(frequency, 2));
        }

        Port anode, cathode;
        double resistance, frequency;

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateGeometry()
        {
            // The cylinder takes Width as its radius argument and Height as its height, both
            // turned from points into scene units.
            var geometry = SCNCylinder.Create((float)(Width * pointToPositionScale), (float)(Height * pointToPositionScale));
            var theta = Math.PI * .5;
            // Materials are picked by index; UpdateMaterial later replaces the contents and colour
            // of the one at index 1, so this order must be kept.
            geometry.Materials = new SCNMaterial[]
            {
                SharedInvisibleMaterial,
                new SCNMaterial()
                {   // BODY, "side material" of cylinder because texture would be projected backwards
                    LocksAmbientWithDiffuse = true,
                    DoubleSided = false,
                    Normal = { Contents = ImageAssets.circleNormals},
                    LightingModelName = SCNLightingModel.Blinn,
                    Diffuse = { Contents = ImageAssets.plastic },
                },
                new SCNMaterial() 
                {   // TOP, "chamfer material" because we're not using a torus for chamfering look in the cylinder
                    DoubleSided = false,
                    LocksAmbientWithDiffuse = true,
                    LightingModelName = SCNLightingModel.Blinn,
                    Normal = { Contents = ImageAssets.circleNormals},
                    Diffuse = {
                        Contents = ImageAssets.plastic,
                        MinificationFilter = SCNFilterMode.Linear,
                        MagnificationFilter = SCNFilterMode.Linear,
                        MipFilter = SCNFilterMode.None, // default is linear MIPMAPPING WHICH SHOULDNT BE THERE FOR FLAT MESH TAKING AWAY DISTRIBUTED 
                                                        // ATTENTION IN THE PLACES YOU NEED IT MOST,sticking to the outside of circle instead
                        WrapS = SCNWrapMode.Clamp,
                        WrapT = SCNWrapMode.Clamp,
                        BorderColor = UIKit.UIColor.White,
                    },
                },
                new SCNMaterial() { Diffuse = {
                    Contents = ImageAssets.blackMatte,
                    MinificationFilter = SCNFilterMode.Nearest,
                    MagnificationFilter = SCNFilterMode.Nearest,
                    MipFilter = SCNFilterMode.None,
                    WrapS = SCNWrapMode.Clamp,
                    WrapT = SCNWrapMode.Clamp,
                    BorderColor = UIKit.UIColor.Black,
                }, },
            };
            // Scales the first material's texture, halving it along Y, and turns it a quarter turn
            // (theta is π/2) about the downward Y axis.
            var m = SCNMatrix4.Identity;
            m.Scale((float)pointToPositionScale, (float)(.5 * pointToPositionScale), (float)pointToPositionScale);
            m.RotateAboutAxis(-new SCNVector3(0, 1, 0), theta);
            geometry.FirstMaterial.Diffuse.ContentsTransform = m;
            // The material at index 2 gets its own transform, shifted by half a scale unit in X
            // and Y before the same scale and turn.
            m = SCNMatrix4.Identity;
            m.Translate((float)(.5 * pointToPositionScale), (float)(.5 * pointToPositionScale), 0f);
            m.Scale((float)pointToPositionScale, (float)(1 * pointToPositionScale), (float)pointToPositionScale);
            m.RotateAboutAxis(-new SCNVector3(0, 1, 0), theta);
            geometry.Materials[2].Diffuse.ContentsTransform = m;
            GeometryNode.Geometry = geometry;
            // The collision shape is built from the cylinder with a position two scene millimetres
            // below the node, and the body is kinematic so physics does not move it.
            GeometryNode.PhysicsBody = SCNPhysicsBody.CreateKinematicBody(geometry.ToCylinderShape(GeometryNode.Position - new SCNVector3(0f, (float)(2d * pointToPositionScale), 0f)), false);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateMaterial()
        {
            // The cache key mixes the hash codes of frequency and colour by XOR; when both are
            // unchanged the key is the same, and a new frequency or colour usually gives a new
            // key.
            var product = (uint)(frequency.GetHashCode() ^ Color.GetHashCode());
            var material = mats.Materialize(ref product, DrawBodyImage, 512, 512, CircuitTouchLib.PropertyIDs.body);
            // The cached image goes on the material at index 1, and ContentColor then tints it
            // with the element's colour.
            GeometryNode.Geometry.Materials[1].Diffuse.Contents = material;
            GeometryNode.Geometry.Materials[1].Diffuse.ContentColor = Color;
        }

        /// <summary>
        /// Static, so every buzzer shares one cache, and equal keys across instances share a
        /// material.
        /// </summary>
        static readonly DynamicMaterialCache<uint> mats = new DynamicMaterialCache<uint>();

        /// <summary>
        /// The drawing routine for the cache; it does not read the key or propId, so each key draws
        /// the same plastic image over the whole w by h area with a black shadow of blur 20.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void DrawBodyImage(uint key, CoreGraphics.CGContext c, float w, float h, int propId)
        {
            var diffuse = ImageAssets.plastic;
            c.SetShadow(new CoreGraphics.CGSize(0, -0), 20f, new CoreGraphics.CGColor(0f, 1f));
            UIKit.UIGraphics.GetCurrentContext().DrawImage(new global::CoreGraphics.CGRect(0, 0, w, h), diffuse.CGImage);
            // The shadow is cleared afterwards so it does not carry over to later drawing on the
            // same context.
            c.SetShadow(new CoreGraphics.CGSize(), 0f);
        }
    }

    /// <summary>
    /// A resistor of Impedance ohms whose sample is simply the voltage across it.
    /// </summary>
    public class Speaker : AudioBase
    {
        public Speaker()
        {
            // 10 Ω by default.
            impedance = 10;
            SetPorts(out anode, out cathode);
        }

        /// <summary>
        /// The setter clamps to at least 1 Ω, so CalculateCurrent never divides by zero; a value of
        /// 0.2 is stored as 1.
        /// </summary>
        [Inspector(Units = "Ω", Min = 1, Max = 10000)]
        public double Impedance { get => impedance; [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref impedance, Math.Max(1, value)); }

        [JsonIgnore]
        [Inspector(Units = "W")]
        public double Power { [MethodImpl(MethodImplOptions.NoInlining)] get => JouleHeating; }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void Stamp(Simulation simulation, int[] nets, int[] volts)
        {
            simulation.StampResistor(nets[anode.Index], nets[cathode.Index], impedance);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void CalculateCurrent(Simulation simulation, int[] nets, int[] volts)
        {
            // As in the buzzer, the current is the voltage difference across the leads divided by
            // the impedance.
            BranchCurrent = (simulation.volts[nets[anode.Index]] - simulation.volts[nets[cathode.Index]]) / impedance;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void StartIteration(Simulation simulation)
        {
            // Current times impedance gives back the voltage across the speaker, so 2 V across it
            // yields a sample of 2 before volume scaling.
            EmitSample(simulation, Current * impedance);
        }

        Port anode, cathode;
        double impedance;

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateGeometry()
        {
            // A cone with a top radius of 0.8 × Width and a bottom radius of Width, Height tall,
            // all in scene units.
            var geometry = SCNCone.Create((float)(Width * pointToPositionScale * .8f), (float)(Width * pointToPositionScale), (float)(Height * pointToPositionScale));
            // theta is zero, so the rotations below leave the texture transforms unturned.
            var theta = 0;
            geometry.Materials = new SCNMaterial[]
            {
                SharedInvisibleMaterial,
                new SCNMaterial { Diffuse = { Contents = UIKit.UIColor.Gray } },
                new SCNMaterial()
                {
                    DoubleSided = false,
                    LocksAmbientWithDiffuse = true,
                    LightingModelName = SCNLightingModel.Blinn,
                    Normal = { Contents = ImageAssets.circleNormals},
                    Diffuse = {
                        Contents = ImageAssets.plastic,
                        MinificationFilter = SCNFilterMode.Linear,
                        MagnificationFilter = SCNFilterMode.Linear,
                        MipFilter = SCNFilterMode.None, // default is linear MIPMAPPING WHICH SHOULDNT BE THERE FOR FLAT MESH TAKING AWAY DISTRIBUTED 
                                                        // ATTENTION IN THE PLACES YOU NEED IT MOST,sticking to the outside of circle instead
                        WrapS = SCNWrapMode.Clamp,
                        WrapT = SCNWrapMode.Clamp,
                        BorderColor = UIKit.UIColor.White,
                    },
                },
            };
            // The first material's texture is moved one unit along Z and scaled by the
            // point-to-position scale.
            var m = SCNMatrix4.Identity;
            m.RotateAboutAxis(new SCNVector3(0, 1, 0), theta);
            m.Translate(0f, 0f, 1f);
            m.Scale((float)pointToPositionScale, (float)(pointToPositionScale), (float)(pointToPositionScale));
            geometry.FirstMaterial.Diffuse.ContentsTransform = m;
            m = SCNMatrix4.Identity;
            m.Translate((float)(.5 * pointToPositionScale), (float)(.5 * pointToPositionScale), 0f);
            m.Scale((float)pointToPositionScale, (float)(1 * pointToPositionScale), (float)pointToPositionScale);
            m.RotateAboutAxis(new SCNVector3(0, 1, 0), theta);
            geometry.Materials[2].Diffuse.ContentsTransform = m;
            GeometryNode.Geometry = geometry;
            // The same kinematic collision body as the buzzer, shaped from the cone and placed two
            // scene millimetres below the node.
            GeometryNode.PhysicsBody = SCNPhysicsBody.CreateKinematicBody(geometry.ToConeShape(GeometryNode.Position - new SCNVector3(0f, (float)(2d * pointToPositionScale), 0f)), false);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateMaterial()
        {
            // Only the material at index 1 changes: its diffuse becomes the plain element colour,
            // with no cached image.
            GeometryNode.Geometry.Materials[1].Diffuse.Contents = Color;
        }
    }

    /// <summary>
    /// Shared base for the audio parts: it holds volume, colour, body size and the lazily made
    /// Player that plays the samples.
    /// </summary>
    public abstract class AudioBase : CircuitElement, IHasColor
    {
        /// <summary>
        /// Null until the first EmitSample, and set back to null by Reset and ResetPlayer.
        /// </summary>
        Player player;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected AudioBase()
        {
            // Volume runs from 0 to 100 and starts at 50.
            volume = 50;
        }

        /// <summary>
        /// When SetProperty reports a change, the player is stopped and dropped, so the next sample
        /// builds a fresh one.
        /// </summary>
        [Inspector(Units = "%", Min = 0, Max = 100)]
        public double Volume { get => volume; [MethodImpl(MethodImplOptions.NoInlining)] set { if (SetProperty(ref volume, value)) ResetPlayer(); } }

        protected double volume;

        UIKit.UIColor color = UIKit.UIColor.Black;

        public UIKit.UIColor Color { [MethodImpl(MethodImplOptions.NoInlining)] get => color; [MethodImpl(MethodImplOptions.NoInlining)] set => SetProperty(ref color, value); }

        /// <summary>
        /// Reports the largest bandwidth a ulong can hold as this part's minimum.
        /// </summary>
        public override ulong MinSimBandwidth => ulong.MaxValue;

        public override bool NeedsAudioSimBandwidth => true;

        /// <summary>
        /// Current is the last branch current the subclass worked out in CalculateCurrent.
        /// </summary>
        public override double Current => BranchCurrent;

        /// <summary>
        /// The body's diameter and height in points, and the scene's units a point takes: a point
        /// is a millimetre.
        /// </summary>
        protected readonly double Width = 12, Height = 9, pointToPositionScale = Global.mm;

        /// <summary>
        /// The leads come out of the bottom, either side of the middle.
        /// </summary>
        protected void SetPorts(out Port anode, out Port cathode)
        {
            // With Width 12 and Height 9, the anode sits at 3 mm in X and the cathode at -3 mm,
            // both 4.5 mm down at the bottom face of the body.
            anode = new Port(Width * pointToPositionScale / 4, -Height * pointToPositionScale / 2, 0);
            cathode = new Port(-Width * pointToPositionScale / 4, -Height * pointToPositionScale / 2, 0);
            // Registers both ports with the element; the out values let each subclass keep them
            // for its Stamp and CalculateCurrent.
            SetPorts(new[] { anode, cathode });
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void Mutate(Random random)
        {
            base.Mutate(random);
            // Volume moves by a Gaussian step with a spread of 12 and is clamped to 0–100. Because
            // the change goes through the property, a real change also resets the player.
            Volume = Math.Max(0, Math.Min(100, volume + 12 * random.NextGaussian()));
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void Reset(ResetOptions options)
        {
            // Stops playback and drops the player, so a later run builds one at the rate of the
            // new time step.
            player?.Stop();
            player = null;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected void ResetPlayer()
        {
            // Stops the player and clears the reference; the next EmitSample builds a new
            // player.
            player?.Stop();
            player = null;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected void EmitZero(Simulation simulation)
        {
            // Player threads get behind. Automatically call this to avoid sounding bad.
            while (player?.AudioEngine.OutputNode != null && player.AudioNode.Playing && player.Rate < SimulationManager.OscilloscopeTimeBase / SimulationManager.LowSimBandwidth / 2)
                EmitSample(simulation, 0);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        protected void EmitSample(Simulation simulation, double voltage)
        {
            // Made on first use at the simulation's steps a second, a sample coming at each step;
            // with no output node the sample is dropped.
            player = player ?? new Player((ulong)Math.Round(1 / simulation.TimeStep));
            if (player.AudioEngine.OutputNode == null) return;
            // The gain is 0.3 raised to (volume/100 × 8), times volume/10000. At volume 100 that
            // is about 0.00000066, at 50 it is 0.0000405, and at 0 it is zero.
            player.EmitSample(voltage * global::System.Math.Pow(.3, volume / 100f * 8) * volume / 10000f);
        }

        /// <summary>
        /// Plays a mono stream of float samples at the simulation rate. Samples go into a ring
        /// array, and each call copies the newest ones into a buffer that is scheduled on the
        /// player node.
        /// </summary>
        class Player
        {
            /// <summary>
            /// Samples per second: the simulation's step rate, rounded.
            /// </summary>
            readonly uint sampleRate;
            public readonly AVAudioEngine AudioEngine;
            public readonly AVAudioPlayerNode AudioNode;
            /// <summary>
            /// workingBuffer is the buffer handed out now; backBuffer is the previous one, reused
            /// as the template for the copies that carry the newest samples.
            /// </summary>
            AVAudioPcmBuffer workingBuffer, backBuffer;
            readonly float[] workingArray;
            readonly uint capacity;
            /// <summary>
            /// Next write index into workingArray, wrapping at capacity.
            /// </summary>
            uint workingArrayLen;

            /// <summary>
            /// The frame length of the working buffer, or 0 when there is none.
            /// </summary>
            public uint Rate { [MethodImpl(MethodImplOptions.NoInlining)] get => workingBuffer?.FrameLength ?? 0; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Player(ulong sampleRate)
            {
                this.sampleRate = (uint)sampleRate;
                AudioEngine = new AVAudioEngine();
                AudioEngine.MainMixerNode.Volume = 1f;
                AudioNode = new AVAudioPlayerNode();
                // The node plays at a tenth of full volume into a main mixer left at full volume.
                AudioNode.Volume = .1f;
                AudioEngine.AttachNode(AudioNode);
                var mainMixer = AudioEngine.MainMixerNode;
                var output = AudioEngine.OutputNode;
                var format = output.GetBusOutputFormat(0);
                // Eight seconds of samples at the rate: at 44100 samples a second that is 352800
                // slots.
                capacity = this.sampleRate * 8; // 2**x to ensure rounding of the count doesn't cause an exact match error
                // One channel of 32-bit floats, not interleaved, at the simulation rate; the node
                // is connected to the main mixer in this same format.
                workingBuffer = new AVAudioPcmBuffer(
                    new AVAudioFormat(AVAudioCommonFormat.PCMFloat32, this.sampleRate, 1, false),
                    capacity);
                workingArray = new float[capacity];
                AudioEngine.Connect(AudioNode, mainMixer, workingBuffer.Format);
                // Start failures are caught. Running out of memory shows the editor's alert, and
                // any other exception is written to the console, so the constructor still returns
                // a player.
                try
                {
                    AudioEngine.Prepare();
                    NSError err;
                    // The NSError out value is not checked; only thrown exceptions reach the
                    // catch.
                    AudioEngine.StartAndReturnError(out err);
                }catch(Exception ex)
                {
                    if (ex is OutOfMemoryException)
                        Forms.EditorPage.ShowOutOfMemoryAlert();
                    else
                        Console.WriteLine(ex);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void EmitSample(double value)
            {
                // A value equal to the last one stored is not stored again, so a run of the same
                // value takes one slot; because the array starts zeroed, leading zeros are skipped
                // too.
                if (value != workingArray[(workingArrayLen + capacity - 1) % capacity])
                {
                    workingArray[workingArrayLen] = (float)value;
                    // The write index wraps to 0 after capacity - 1, overwriting the oldest
                    // samples.
                    workingArrayLen = (workingArrayLen + 1) % capacity;
                }
                // Always pop buffer if playing so you don't end up with out of date audio.
                // At this point buffers represent a stream of samples.
                if (AudioNode.Playing)
                {
                    if (backBuffer != null)
                    {
                        // Raise simulation delta to start.
                        var incoming = (AVAudioPcmBuffer)backBuffer.Copy();
                        // Fills the copy with the newest FrameLength samples, ending just before
                        // the write index.
                        if (workingArrayLen >= incoming.FrameLength)
                        {
                            // When the write index is at least the frame length, the samples lie
                            // in one run starting at workingArrayLen - FrameLength.
                            for (uint n = 0, x = (workingArrayLen - incoming.FrameLength + capacity) % capacity; n < incoming.FrameLength; ++x, ++n)
                            {
                                incoming.FloatChannelData[0][n] = workingArray[x % capacity];
                            }
                        }
                        else
                        {
                            // Otherwise the run wraps: with capacity 10, write index 3 and frame
                            // length 5, it starts at slot 8, takes slots 8 and 9, then 0, 1 and 2.
                            uint n = 0;
                            for (uint x = (workingArrayLen - incoming.FrameLength + capacity) % capacity; x < capacity; ++x)
                            {
                                incoming.FloatChannelData[0][n] = workingArray[x % capacity];
                                ++n;
                            }
                            for (uint x = 0; x < workingArrayLen; ++x)
                            {
                                incoming.FloatChannelData[0][n] = workingArray[x];
                                ++n;
                            }
                        }
                        // Skip if empty or underrunning failure condition.
                        if (incoming.FrameLength != 0)
                        {
                            var handler = new Action(delegate {
                                AudioNode.ScheduleBuffer(incoming, null);
                            });
                            // The previous buffer plays first, and its completion handler queues
                            // the copy with the newest samples behind it.
                            AudioNode.ScheduleBuffer(backBuffer, handler);
                        }
                        else
                        {
                            // With nothing to copy, the working buffer is scheduled instead.
                            AudioNode.ScheduleBuffer(workingBuffer, null);
                        }
                    }
                    else
                    {
                        AudioNode.ScheduleBuffer(workingBuffer, null);
                    }
                }
                // A node that is not playing is started and given the working buffer as its first
                // buffer.
                if (!AudioNode.Playing)
                {
                    AudioNode.Play();
                    // Set initial time.
                    AudioNode.ScheduleBuffer(workingBuffer, null);
                }
                // Unless the previous buffer is full to capacity, the working buffer becomes the
                // previous one, and a fresh empty buffer of the same format and capacity takes its
                // place.
                if (backBuffer == null || backBuffer.FrameLength < capacity)
                {
                    backBuffer = workingBuffer;
                    workingBuffer = new AVAudioPcmBuffer(workingBuffer.Format, (uint)capacity);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Stop()
            {
                // Stops the node and then the engine; Reset and ResetPlayer call this before
                // dropping the player.
                AudioNode?.Stop();
                AudioEngine?.Stop();
            }
        }
    }
}
