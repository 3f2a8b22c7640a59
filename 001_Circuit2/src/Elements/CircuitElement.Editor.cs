using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using AVFoundation;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using SceneKit;
using UIKit;
using Microsoft.AppCenter.Crashes;
using Circuit2.Utilities;
using Circuit2.Elements;
using Circuit2.Views;

namespace Circuit2.Elements
{
    public abstract partial class CircuitElement : Element
    {
        protected const double TtlOnVoltage = 3d;

        /// <summary>
        /// ** error that is reported from the most recent simulation run if set to a non-empty string. ** Is set by the
        /// subclass, presumably from its Stamp methods.
        /// </summary>
        [JsonIgnore]
        [Inspector(HideName = true, Order = 1)]
        public string ErrorMessage { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; }

        [JsonIgnore]
        [InspectorIgnore]
        public virtual bool NeedsAudioSimBandwidth => false;

        [JsonIgnore]
        [InspectorIgnore]
        public virtual ulong MinSimBandwidth => 0; // Min frequency this element can tolerate. In Hz

        /// <summary>
        /// The current flowing through ON THE POSITIVE SIDE of the chip. LIES between -infinity and infinity.
        /// </summary>
        protected double current;

        public const ulong MinAudioSimBandwidth = 8000;

        /// <summary>
        /// Override this method if you want to support online editing of this element's properties. The current will
        /// be set to zero for one simulation run, and then changed to whatever this method returns while the user is
        /// making changes. The element must update its graphical appearance to reflect the new value, e.g. a power
        /// supply displays the new voltage it is supplying.
        /// </summary>
        /// <param name="x">Ignore this.</param>
        /// <param name="c">The current that was flowing through this element in the previous simulation run.</param>
        public virtual void SetCurrent(int x, double c) { }

        // for performance, we want to call InvalidatePortConnections automatic callback
        // "only every 50 ms."
        double nextPortUpdateTime = 0.0;
        /// <summary>
        /// The next update time is spaced this many seconds ahead, so the callback runs at most
        /// once every 50 ms.
        /// </summary>
        const double portUpdateThrottleDuration = 0.05;

        PortConnectionMap portConnections = null;

        public class PortConnectionMap
        {
            public readonly int NumPorts;

            public readonly ulong[] Bitmap;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public PortConnectionMap(int numPorts)
            {
                const int bitsInInt = sizeof(ulong) * 8;
                NumPorts = numPorts;
                // Rounds up the number of 64-bit words needed to hold one bit per ordered port
                // pair. For 3 ports, 9 bits fit in (9 - 1) / 64 + 1 = 1 word, and for 9 ports, 81
                // bits need (81 - 1) / 64 + 1 = 2 words. With zero ports this still allocates one
                // word.
                Bitmap = new ulong[(numPorts * numPorts - 1) / bitsInInt + 1];
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void SetConnection(int j, int k)
            {
                const int bitsInInt = sizeof(ulong) * 8;
                // Pair (j, k) maps to bit j * NumPorts + k, so (j, k) and (k, j) are separate
                // bits. Both j and k must lie in 0..NumPorts-1, or the index lands on another pair
                // or outside the array.
                int index = j * NumPorts + k;
                int intIndex = index / bitsInInt;
                unchecked
                {
                    // The shift count is the bit's position inside its word, always 0..63. OR-ing
                    // the bit in means that setting the same pair twice has no further effect.
                    Bitmap[intIndex] |= (1UL << index % bitsInInt);
                }
            }
        }

        protected void InvalidatePortConnections()
        {
            // Dropping the map forces it to be rebuilt. Marking the simulator dirty makes the next
            // run pick up the new connections, which is skipped while the element has no circuit.
            portConnections = null;
            if (Circuit != null)
            {
                Circuit.Simulator.dirty = true;
            }
        }

        [JsonIgnore]
        [InspectorIgnore]
        public virtual int InternalNodeCount => 0;
        [JsonIgnore]
        [InspectorIgnore]
        public virtual int VoltageSourceCount => 0;

        /** if true, calls to setCurrent will be ignored, and setCurrent won't be called before stamp() */
        ///
        [InspectorIgnore]
        [JsonIgnore]
        public virtual bool IsVoltage => false;

        /// <summary>
        /// Just a convenience method for whether this component is a wire
        /// </summary>
        /// <value><c>true</c> if this instance is wire; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        [InspectorIgnore]
        public bool IsWire { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] protected set; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; }

        ///
        /// is this a non-linear component?  e.g. a diode, transistor, mosfet.
        [JsonIgnore]
        [InspectorIgnore]
		public virtual bool IsNonLinear => false;

        double voltage = 1.5;

        /// <summary>
        /// The voltage the element is rated at, for the elements that supply one.
        /// </summary>
        [Inspector(Units = "V", Min = 0, Max = 1000)]
        public double Voltage { get => voltage; set => SetProperty(ref voltage, value); }

        [JsonIgnore]
        [Inspector(Units = "A")]
        public virtual double Current => 0.0;
        [JsonIgnore]
        [Inspector(Units = "W")]
        public virtual double PowerOutput => 0.0;

        protected virtual void InvalidateAnalysis()
        {
            // This happens when the editor has been dismissed
            Editor?.HeartbeatReceiver.OnNextHeartbeat(() => {
                Circuit circuit = Circuit;
                if (circuit == null)
                    return;
                circuit.Simulator.restartDC = true;
                circuit.Simulator.dirty = true;
                circuit.Simulator.CalcCircuitInfo();
            });
        }

        public override void UpdateHitBoxes(ref UpdateInfo info)
        {
            base.UpdateHitBoxes(ref info);

            if (info.invalidate > 0)
            {
                // Due to changing the properties
                InvalidatePortConnections();
                InvalidateAnalysis();
            }
        }

        string simulatorError;

        readonly object smokeLock = new object();

        public void SetSimulatorError(string message)
        {
            simulatorError = message;
        }

        [InspectorIgnore]
        public virtual void ClearSimulatorError()
        {
            simulatorError = null;
        }

        public virtual void Stamp(Simulation simulation, int[] nets, int[] volts)
        {
            // A stamp always copies the pending simulator error into ErrorMessage, so a null error
            // clears any earlier message.
            ErrorMessage = simulatorError;

            if (simulatorError == null)
            {
                // Stamping succeeded
                if (smokeConditions != null)
                {
                    foreach (SmokeCondition c in smokeConditions)
                    {
                        c.IsSmoking = false;
                    }
                }
                StopSmoking();
            }
            else
            {
                // Stamping failed: start smoking
                StartSmoking();
            }
        }

        [InspectorIgnore]
        public virtual void StartIteration(Simulation simulation)
        {
            if (smokeConditions != null)
            {
                foreach (SmokeCondition c in smokeConditions)
                {
                    // Only conditions that are not already smoking are tested, so a true condition
                    // starts the smoke once and does not restart it on every iteration.
                    if (!c.IsSmoking && c.Condition())
                    {
                        StartSmoking(c);
                    }
                }
            }
        }

        public virtual void DoStep(Simulation simulation, int[] nets, int[] volts)
        {

        }

        public virtual void SetNetVoltage(Simulation simulation, int[] nets, int[] volts, int netIndex, double voltage)
        {
            // netIndex selects one of this element's nets, and nets maps that net to its slot in
            // the simulation's shared voltage array.
            simulation.volts[nets[netIndex]] = voltage;
        }

        [InspectorIgnore]
        public virtual void CalculateCurrent(Simulation simulation, int[] nets, int[] volts)
        {

        }

        public override void Update(ref UpdateInfo info)
        {
            if (info.Time >= nextPortUpdateTime)
            {
                nextPortUpdateTime = info.Time + portUpdateThrottleDuration;
                InvalidatePortConnections();
            }

            string msg = null;
            // The first smoking condition in the order it was added supplies the error text. If
            // none is smoking, msg stays null and the message gets cleared.
            if (smokeConditions != null)
            {
                foreach (SmokeCondition c in smokeConditions)
                {
                    if (c.IsSmoking)
                    {
                        msg = c.Error; // Shit's smoking - update error text
                        break;
                    }
                }
            }

            // The message is only changed when an editor exists and no touch is active, so user
            // edits in progress are not overwritten. The inspector is then rebuilt on the next
            // heartbeat.
            if (msg != ErrorMessage && Editor != null && info.touch == null)
            {
                ErrorMessage = msg;
                // The user is not editing this element, so changes do not relate to user's edits
                Editor.HeartbeatReceiver.OnNextHeartbeat(() => {
                    Editor?.ReinitInspector();
                });
            }

            if (SimulationCore.simplify)
            {
                // With simplify on, an element that has exactly two grid points is treated as a
                // wire.
                IsWire = PointsCount == 2;
            }

            base.Update(ref info);

        }

        public override void UpdateAfterPhysics(ref UpdateInfo info)
        {
            if (info.Time >= nextPortUpdateTime)
            {
                nextPortUpdateTime = info.Time + portUpdateThrottleDuration;
                InvalidatePortConnections();
            }

            string msg = null;
            if (smokeConditions != null)
            {
                foreach (SmokeCondition c in smokeConditions)
                {
                    if (c.IsSmoking)
                    {
                        msg = c.Error; // Shit's smoking - update error text
                        break;
                    }
                }
            }

            // Unlike Update, this path ignores touch state and applies the smoke message whenever
            // an editor is attached.
            if (msg != ErrorMessage && Editor != null)
            {
                ErrorMessage = msg;
                // The user is not editing, so changes do not relate to user's edits
                Editor.HeartbeatReceiver.OnNextHeartbeat(() => {
                    Editor?.ReinitInspector();
                });
            }

            if (SimulationCore.simplify)
            {
                IsWire = PointsCount == 2;
            }

            base.UpdateAfterPhysics(ref info);
        }
        /// <summary>
        /// One particle system is built lazily and shared by every element's smoke node.
        /// </summary>
        static readonly Lazy<SCNParticleSystem> smoke = new Lazy<SCNParticleSystem>(() =>
        {
            SCNParticleSystem ps = SCNParticleSystem.Create();
            ps.Loops = true;
            ps.BirthRate = 1;
            ps.ParticleLifeSpan = 10;
            ps.ParticleLifeSpanVariation = 0;
            ps.ParticleImage = UIImage.FromBundle("smoke.png");
            ps.SpreadingAngle = 15;
            ps.Emitting = true;

            // Scales the default particle velocity down so the smoke drifts slowly near the part.
            ps.ParticleVelocity *= 0.008f;

            ps.BlackPassEnabled = true;
            ps.AffectedByGravity = false;
            return ps;
        });

        static readonly UIFont smokeFont = UIFont.FromName("Helvetica", (nfloat)0.2) ?? UIFont.SystemFontOfSize(0.2f);

        class SmokeCondition
        {
            public readonly Func<bool> Condition;
            public readonly string Error;

            /// <summary>
            /// This flag is set when the condition triggers smoke. It is tracked apart from the
            /// element-wide isSmoking flag.
            /// </summary>
            public bool IsSmoking = false;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public SmokeCondition(Func<bool> condition, string error)
            {
                Condition = condition;
                Error = error;
            }
        }

        List<SmokeCondition> smokeConditions = null;

        SCNNode smokeNode = null;

        bool isSmoking = false;

        /// <summary>
        /// Whenever the condition is true, this element will start smoking and set its current current to zero.
        /// </summary>
        /// <param name="condition">When to smoke.</param>
        public void AddSmoke(Func<bool> condition, string error)
        {
            if (smokeConditions == null)
            {
                smokeConditions = new List<SmokeCondition>();
            }

            smokeConditions.Add(new SmokeCondition(condition, error));
        }

        void StartSmoking(SmokeCondition c)
        {
            c.IsSmoking = true;
            StartSmoking();
        }

        /// <summary>
        /// Makes it smoke.
        /// </summary>
        [InspectorIgnore]
        public void StartSmoking()
        {
            // The lock and the isSmoking flag together make repeated calls create only one smoke
            // node.
            lock (smokeLock)
            {
                if (isSmoking)
                    return; // already smoking

                isSmoking = true;
                smokeNode = SCNNode.Create();
                smokeNode.AddParticleSystem(smoke.Value);
            }
        }

        /// <summary>
        /// Puts the fire out.
        /// </summary>
        [InspectorIgnore]
        public async void StopSmoking()
        {
            try
            {
                SCNNode mySmokeNode;

                lock (smokeLock)
                {
                    // Returning early makes calls that arrive while the element is not smoking do
                    // nothing.
                    if (smokeNode == null || !isSmoking)
                        return; // we're not smoking

                    // Clearing the fields inside the lock lets a later StartSmoking create a fresh
                    // node while this one fades out. The local copy keeps the old node reachable.
                    mySmokeNode = smokeNode; // it's possible that we'll lose our reference for it while fading

                    // remove the smoke
                    isSmoking = false;
                    smokeNode = null;

                    // If the presentation node has particle systems, the first one is faded out;
                    // otherwise the node is removed without a fade.
                    var presentationSystems = mySmokeNode.PresentationNode.ParticleSystems;
                    if (presentationSystems != null && presentationSystems.Length > 0)
                    {
                        var params_ = presentationSystems[0];
                        params_.BlackPassEnabled = false;
                        // A birth rate of zero stops new particles, so the existing ones fade out
                        // rather than vanish.
                        params_.BirthRate = 0;

                        var animation = CABasicAnimation.FromKeyPath("particleColorAlpha");
                        animation.From = new NSNumber(1);
                        animation.To = new NSNumber(0);
                        animation.Duration = 0.8; // seconds - we override the fade with SCNTransaction
                        animation.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseOut);

                        SCNTransaction.Begin();
                        // The transaction duration of 3 seconds applies to the alpha animation added
                        // inside it.
                        SCNTransaction.AnimationDuration = 3;
                        SCNTransaction.SetAnimationTimingFunction(CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseIn));

                        mySmokeNode.AddAnimation(animation, "particleColorAlpha");

                        SCNTransaction.Commit();
                    }
                }

                // The node is detached only after the back-channel call completes.
                await Editor.InvokeAsBackChannel(() => {
                    if (Circuit != null)
                    {
                        Editor.RemoveSfx(Bounds.Center);
                        Editor?.BulbBrokenAction();
                    }
                });

                mySmokeNode.RemoveFromParentNode();
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
