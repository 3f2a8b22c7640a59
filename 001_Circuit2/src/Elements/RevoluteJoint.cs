/*
 * A slider joint with angular limits. Each setter records undo, notifies, and rebuilds the
 * physics. While a joint exists, SliderJoint.OnPropertyChanged multiplies the limit by π before
 * converting it, so 0.5 becomes π/2.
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
    public class RevoluteJoint : SliderJoint
    {
        // Setting the lower limits equal to the upper limits disables the limit.
        double minimumAngularLimit = 0;
        double maximumAngularLimit = 0;

        [InspectorIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double MinimumAngularLimit
        {
            get => minimumAngularLimit;
            set
            {
                AddUndo();
                minimumAngularLimit = value;
                Notify("MinimumAngularLimit");
                Run(RunPhysics.FromScratch);
            }
        }

        [InspectorIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double MaximumAngularLimit
        {
            get => maximumAngularLimit;
            set
            {
                AddUndo();
                maximumAngularLimit = value;
                Notify("MaximumAngularLimit");
                Run(RunPhysics.FromScratch);
            }
        }

        double DisabledAngularLimit => 0;

        public RevoluteJoint()
        {
        }

        public RevoluteJoint(Port startPort, Port endPort, Random random) : base(startPort, endPort, random)
        {
            Run(RunPhysics.FromScratch);
        }

        /// <summary>
        /// A fresh joint gets both angular limits set to 0. The stored limits are applied only
        /// through OnPropertyChanged while a joint exists.
        /// </summary>
        protected override void InitializeJointParameters(SCNPhysicsSliderJoint j)
        {
            j.MinimumAngularLimit = (nfloat)DisabledAngularLimit;
            j.MaximumAngularLimit = (nfloat)DisabledAngularLimit;
        }
    }
}
