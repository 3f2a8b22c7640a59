/*
 * Holds the table of SI scale prefixes from pico to tera. Each ValScale pairs a multiplier with
 * the prefix written after a scaled number.
 */
using Circuit2.ViewModel;
using Circuit2.Model;
using Circuit2.Model.Parts;
using CoreGraphics;
using UIKit;
using SceneKit;
using Circuit3D;
using Circuit2.Views;
using Foundation;
using ObjCRuntime;
using Circuit2.Rendering;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using System.Collections.Concurrent;
using AudioToolbox;
using System.Runtime.CompilerServices;

namespace Circuit2
{
    public static class Evaluator
    {
        private static string[] _zeroPrecisionFormats;
        private static string[] _precisionFormats;

        /// <summary>
        /// The entries run upward in steps of 1000. For example, 4700 divided by the k entry's
        /// Scale gives 4.7, written with k.
        /// </summary>
        public static readonly ValScale[] Scales = new[] {
            new ValScale(1e-12,"p"),
            new ValScale(1e-9, "n"),
            new ValScale(1e-6, "μ"),
            new ValScale(1e-3, "m"),
            new ValScale(1, ""),
            new ValScale(1e3, "k"),
            new ValScale(1e6, "M"),
            new ValScale(1e9, "G"),
            new ValScale(1e12, "T"),
        };

        public class ValScale
        {
            public readonly double Scale;
            public readonly string Prefix;
            public readonly string Suffix;

            [MethodImpl (MethodImplOptions.NoInlining)]
            public ValScale(double s, string p)
            {
                // Suffix is not set here, so it stays null.
                Scale = s;
                Prefix = p;
            }
        }
    }
}
