/*
 * The base for joints that report IsRigid as false, such as SliderJoint; it adds no state.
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
	public abstract class SoftJoint : Joint
	{
		public override bool IsRigid => false;

		protected SoftJoint() : base() { }
		protected SoftJoint(Port startPort, Port endPort, Random random): base(startPort, endPort, random) { }
	}
}
