using System;
using UIKit;
using CoreAnimation;
using OpenTK;
using NGraphics;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;
using CoreGraphics;
using System.Runtime.CompilerServices;

namespace Circuit2.Elements
{
	/// <summary>
	/// A slider joint that is motor-driven and has no angular limit, so the attached parts spin
	/// continuously.
	/// </summary>
	public class ContinuousJoint : SliderJoint
	{
		// Setting the lower limits equal to the upper limits disables the limit.
		const double DisabledAngularLimit = 0;

		// Used as the default joint toque. A high value signifies it will fight against any forces exerted on it.
		const double disabledTorque = 1e6;

		// Set the target angular velocity of the joint.
		double targetAngularVelocity = 1;
		double maximumTorque = disabledTorque;

		#region Bindables

		[JsonIgnore]
		[InspectorIgnore]
		public double TargetAngularVelocity {
			get => targetAngularVelocity;
			set {
				AddUndo ();
				targetAngularVelocity = value;
				Notify ("TargetAngularVelocity");
				// Joint parameters are read only when the joint is created, so any change rebuilds
				// physics from scratch.
				Run (RunPhysics.FromScratch);
			}
		}

		[JsonIgnore]
		[InspectorIgnore]
		public double MaximumTorque {
			get => maximumTorque;
			set {
				AddUndo ();
				maximumTorque = value;
				Notify ("MaximumTorque");
				Run (RunPhysics.FromScratch);
			}
		}

		#endregion

		public ContinuousJoint ()
		{
		}

		public ContinuousJoint (Port startPort, Port endPort, Random random) : base (startPort, endPort, random)
		{
			Run (RunPhysics.FromScratch);
		}

		protected override void InitializeJointParameters (SCNPhysicsSliderJoint j)
		{
			j.MinimumAngularLimit = (nfloat)DisabledAngularLimit;
			j.MaximumAngularLimit = (nfloat)DisabledAngularLimit;
			// The motor settings come from the properties and are applied at creation time.
			j.MotorMaximumTorque = (nfloat)MaximumTorque;
			j.MotorTargetAngularVelocity = (nfloat)TargetAngularVelocity;
		}
	}
}
