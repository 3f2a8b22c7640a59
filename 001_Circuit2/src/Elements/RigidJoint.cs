/*
 * The base for joints that report IsRigid as true; it adds no state and passes the ports to Joint.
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

namespace Circuit2.Elements
{
	public abstract class RigidJoint : Joint
	{
		public override bool IsRigid => true;

		protected RigidJoint() : base() { }
		protected RigidJoint(Port startPort, Port endPort, Random random) : base(startPort, endPort, random) { }
	}
}
