/*
 * Binds vDSP and vForce routines in Accelerate's vecLib library through P/Invoke. These cover
 * creating and destroying FFT setups, in-place split-complex FFTs, squared magnitudes,
 * power-to-decibel conversion, linear interpolation, scalar multiply-add, clipping, ramps and
 * element-wise power, in single and double precision. FftSetup and FftSetupD each own one native
 * setup handle, which Dispose releases. SplitComplex and SplitComplexD hold the pointer pair the
 * FFT and magnitude routines take by reference. ComplexData, ComplexDataD and Complex hold complex
 * values as managed data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Circuit2
{
    public static class Dsp
    {
        /// <summary>
        /// Owns a double-precision vDSP FFT setup that serves transforms of up to 2^nlog2 points.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
        class FftSetupD : IDisposable
        {
            /// <summary>
            /// The native setup pointer, set to IntPtr.Zero once released.
            /// </summary>
            public IntPtr Handle;

            [DllImport(Dsp.vDSPLibrary)]
            static extern IntPtr vDSP_create_fftsetupD(int log2n, FftRadix radix);

            [DllImport(Dsp.vDSPLibrary)]
            static extern void vDSP_destroy_fftsetupD(IntPtr setup);

            /// <summary>
            /// nlog2 is the base-2 logarithm of the largest length, e.g. 10 for 1024 points; a zero
            /// handle from vDSP means creation failed and throws InvalidOperationException.
            /// </summary>
            public FftSetupD(int nlog2)
            {   
                Handle = vDSP_create_fftsetupD(nlog2, FftRadix.Radix2);
                if (Handle == IntPtr.Zero)
                    throw new InvalidOperationException();
            }

            public void Dispose()
            {
                DisposeIt();
                GC.SuppressFinalize(this);
            }

            void DisposeIt()
            {
                // The zero check turns a second Dispose into a no-op instead of destroying the
                // same setup twice.
                if (Handle != IntPtr.Zero)
                {
                    vDSP_destroy_fftsetupD(Handle);
                    Handle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// The single-precision counterpart of FftSetupD, with the same handle and disposal rules.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
        class FftSetup : IDisposable
        {   
            public IntPtr Handle;

            [DllImport(Dsp.vDSPLibrary)]
            static extern IntPtr vDSP_create_fftsetup(int log2n, FftRadix radix);

            [DllImport(Dsp.vDSPLibrary)]
            static extern void vDSP_destroy_fftsetup(IntPtr setup);

            public FftSetup(int nlog2)
            {
                Handle = vDSP_create_fftsetup(nlog2, FftRadix.Radix2);
                if (Handle == IntPtr.Zero)
                    throw new InvalidOperationException();
            }

            public void Dispose()
            {
                DisposeIt();
                GC.SuppressFinalize(this);
            }

            void DisposeIt()
            {
                if (Handle != IntPtr.Zero)
                {
                    vDSP_destroy_fftsetup(Handle);
                    Handle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// vDSP's direction values: +1 for the forward transform, -1 for the inverse.
        /// </summary>
        enum FftDirection
        {
            Forward = 1,
            Inverse = -1
        }

        /// <summary>
        /// 0 is vDSP's radix-2 value, passed when a setup is created.
        /// </summary>
        enum FftRadix
        {
            Radix2 = 0
        }

        /// <summary>
        /// Split-complex layout: element k is Realp[k] + i·Imagp[k], with the two parts in separate
        /// arrays; managed arrays behind these pointers must stay pinned for the whole native call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SplitComplex
        {
            public unsafe float* Realp;
            public unsafe float* Imagp;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct SplitComplexD
        {
            public unsafe double* Realp;
            public unsafe double* Imagp;
        }

        /// <summary>
        /// vForce functions live in the same vecLib library, so both constants name one path.
        /// </summary>
        public const string vDSPLibrary = "/System/Library/Frameworks/Accelerate.framework/Frameworks/vecLib.framework/vecLib";
        public const string vForceLibrary = vDSPLibrary;

        /// <summary>
        /// Transforms in place 2^log2n complex points spaced stride apart; e.g. log2n 3 with stride
        /// 1 transforms 8 adjacent points, and the setup must have been created for at least that
        /// log2n.
        /// </summary>
        [DllImport (Dsp.vDSPLibrary)]
        static extern void vDSP_fft_zipD (IntPtr setup, ref SplitComplexD ioData, int stride, int log2n, FftDirection direction);

        [DllImport (Dsp.vDSPLibrary)]
        unsafe static extern void vDSP_fft_zip (IntPtr setup, ref SplitComplex ioData, int stride, int log2n, FftDirection direction);

        public static void Fft (ComplexDataD data, object setup, bool forward)
        {
        }

        public static void Fft (ComplexData data, object setup, bool forward) {
        }

        /// <summary>
        /// Writes re²+im² of n complex elements into c at stride k; e.g. 3+4i gives 25.
        /// </summary>
        [DllImport (Dsp.vDSPLibrary)]
        static extern void vDSP_zvmagsD (ref SplitComplexD a, int stride, [Out] double[] c, int k, int n);

        public static void GetMagnitudesSquared (ComplexDataD data, double[] output) {
        }

        [DllImport (Dsp.vDSPLibrary)]
        unsafe static extern void vDSP_zvmags (ref SplitComplex a, int stride, [Out] float[] c, int k, int n);

        public static void GetMagnitudesSquared (ComplexData data, float[] output) {
        }

        /// <summary>
        /// With f 0 computes 10·log10(a/b[0]) for power, e.g. 100 against reference 1 gives 20 dB;
        /// with f 1 it uses 20·log10 for amplitudes.
        /// </summary>
        [DllImport (Dsp.vDSPLibrary)]
        static extern void vDSP_vdbconD (double[] a, int i, double[] b, [Out] double[] c, int k, int n, uint f);

        public static void GetDecibelsFromPower (double[] power, double[] reference, double[] output) {
        }

        [DllImport (Dsp.vDSPLibrary)]
        static extern void vDSP_vdbcon (float[] a, int i, float[] b, [Out] float[] c, int k, int n, uint f);

        public static void GetDecibelsFromPower (float[] power, float[] reference, float[] output) {
        }

        /// <summary>
        /// For each fractional index in b, interpolates between the two neighbouring entries of a,
        /// whose length is m; e.g. a {0,10,20} and index 1.25 give 12.5.
        /// </summary>
        [DllImport (Dsp.vDSPLibrary)]
        static extern void vDSP_vlint (float[] a, float[] b, int ib, [Out] float[] c, int ic, int n, int m);

        public static void Lint (float[] a, float[] indices, float[] output) {
        }

        /// <summary>
        /// Computes d = a·b + c element by element; e.g. a 2, b 3, c 1 gives 7.
        /// </summary>
        [DllImport (Dsp.vDSPLibrary)]
        static extern void vDSP_vsmsa (float[] a, int i, ref float b, ref float c, [Out] float[] d, int l, int n);

        public static void MultiplyAndAdd (float[] a, float b, float c, float[] output) {
        }

        /// <summary>
        /// Clamps each element of a into [b, c]; e.g. with 0 and 1, 1.5 becomes 1 and -0.2 becomes
        /// 0.
        /// </summary>
        [DllImport (Dsp.vDSPLibrary)]
        static extern void vDSP_vclip (float[] a, int i, ref float b, ref float c, [Out] float[] d, int l, int n);

        public static void Clip (float[] a, float b, float c, float[] output) {
        }

        /// <summary>
        /// Writes c[k] = a + k·b; e.g. a 1 and b 0.5 give 1, 1.5, 2.
        /// </summary>
        [DllImport (Dsp.vDSPLibrary)]
        static extern void vDSP_vramp (ref float a, ref float b, [Out] float[] c, int ic, int end);

        public static void Fill (float value, float[] output) {
        }

        public static void Ramp (float initialValue, float increment, float[] output)
        {
        }

        /// <summary>
        /// The argument order is result, exponent, base, so z[k] = x[k]^y[k]; e.g. base 2 and
        /// exponent 3 give 8, and n is passed by reference.
        /// </summary>
        [DllImport (Dsp.vForceLibrary)]
        static extern void vvpowf (float[] z, float[] y, float[] x, ref int n);

        public static void Pow (float[] x, float[] exponent, float[] output)
        {
        }
    }

    /// <summary>
    /// Parallel double arrays in which index k holds one complex value; this matches the layout
    /// SplitComplexD points into.
    /// </summary>
    public class ComplexDataD
    {
        public readonly double[] Reals;
        public readonly double[] Imags;

        public int Length {
            get;
        }

        public ComplexDataD (int n) {
        }
    }

    /// <summary>
    /// The single-precision counterpart of ComplexDataD, matching SplitComplex.
    /// </summary>
    public class ComplexData
    {
        public readonly float[] Reals;
        public readonly float[] Imags;

        public int Length {
            get;
        }

        public ComplexData (int n) {
        }
    }

    public struct Complex
    {
        public double R;
        public double I;

        /// <summary>
        /// The default struct value, 0 + 0i.
        /// </summary>
        public static readonly Complex Zero = new Complex ();

        /// <summary>
        /// The squared modulus, which skips the square root; e.g. 3+4i gives 25.
        /// </summary>
        public double MagnitudeSquared {
            get { return R * R + I * I; }
        }

        /// <summary>
        /// A purely real value, with the imaginary part set to zero.
        /// </summary>
        public Complex(double real) {
            R = real;
            I = 0;
        }

        public Complex (double real, double imaginary) {
            R = real;
            I = imaginary;
        }
    }
}
