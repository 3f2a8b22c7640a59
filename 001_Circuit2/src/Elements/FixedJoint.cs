/*
 * A rigid joint that starts its physics from scratch as soon as it is built with ports, and that
 * draws no wire.
 */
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
	public class FixedJoint : RigidJoint
	{
		#region Constructors

		public FixedJoint() : base() {}

		public FixedJoint(Port startPort, Port endPort, Random random): base(startPort, endPort, random) {
			Run(RunPhysics.FromScratch);
		}

		#endregion
		/// <summary>
		/// Hides the wire, which also switches the wire's material to its own color.
		/// </summary>
		protected override bool IsVisible => false;
	}
}
