/*
 * A slider joint with linear limits. Each setter records undo, notifies, and rebuilds the physics
 * from scratch. While a joint exists, SliderJoint.OnPropertyChanged divides the limit by 50 and
 * converts it into the start body's space before applying it.
 */
using System;
using UIKit;
using CoreAnimation;
using System.ComponentModel;
using System.Diagnostics;
using OpenTK;
using NGraphics;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;
using CoreGraphics;
using System.Runtime.CompilerServices;

namespace Circuit2.Elements
{
	public class PrismaticJoint : SliderJoint
	{
		// Setting the lower limits equal to the upper limits disables the limit.
		double minimumLinearLimit = 0;
		double maximumLinearLimit = 0;

		[InspectorIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public double MinimumLinearLimit
		{
			get => minimumLinearLimit;
			set
			{
				AddUndo();
				minimumLinearLimit = value;
				Notify("MinimumLinearLimit");
				Run(RunPhysics.FromScratch);
			}
		}

		[InspectorIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public double MaximumLinearLimit
		{
			get => maximumLinearLimit;
			set
			{
				AddUndo();
				maximumLinearLimit = value;
				Notify("MaximumLinearLimit");
				Run(RunPhysics.FromScratch);
			}
		}

		double DisabledLinearLimit => 0;

		public PrismaticJoint() { }

		public PrismaticJoint(Port startPort, Port endPort, Random random) : base(startPort, endPort, random)
		{
			Run(RunPhysics.FromScratch);
		}

		/// <summary>
		/// A fresh joint gets both linear limits set to 0. The stored limits reach the joint only
		/// through OnPropertyChanged while a joint exists.
		/// </summary>
		protected override void InitializeJointParameters(SCNPhysicsSliderJoint j)
		{
			j.MinimumLinearLimit = (nfloat)DisabledLinearLimit;
			j.MaximumLinearLimit = (nfloat)DisabledLinearLimit;
			
			Debug.WriteLine($"Disabled Params:\n{j.Description}");
		}
	}
}
