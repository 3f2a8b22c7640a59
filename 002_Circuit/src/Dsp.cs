/*
 * Provides spectrum and vector arithmetic in managed code: an in-place radix-2 FFT on separate
 * real and imaginary arrays, squared magnitudes, power-to-decibel conversion, and elementwise
 * float operations such as interpolation, scaling, clipping, ramps and powers. Both public Fft
 * overloads lead into the one double-precision Transform; the float overload copies to double
 * arrays and back. The native vecLib declarations, setup classes, direction and radix enums and
 * split-complex structs give the matching vDSP calling shapes. The loops check no array lengths,
 * so an array shorter than a loop's count throws IndexOutOfRangeException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Circuit
{
    public static class Dsp
    {
        /// <summary>
        /// Both constants name the same vecLib path, so every DllImport below resolves against that
        /// one library.
        /// </summary>
        public const string vDSPLibrary = "/System/Library/Frameworks/Accelerate.framework/Frameworks/vecLib.framework/vecLib";
        public const string vForceLibrary = "/System/Library/Frameworks/Accelerate.framework/Frameworks/vecLib.framework/vecLib";

        /// <summary>
        /// Passing the split-complex struct by ref hands the native routine the address of its
        /// two-pointer pair, which is the shape vDSP takes for split complex arguments.
        /// </summary>
        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_fft_zipD(System.IntPtr setup, ref SplitComplexD ioData, int stride, int log2n, FftDirection direction);

        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_fft_zip(System.IntPtr setup, ref SplitComplex ioData, int stride, int log2n, FftDirection direction);


        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_zvmagsD(ref SplitComplexD a, int stride, double[] c, int k, int n);

        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_zvmags(ref SplitComplex a, int stride, float[] c, int k, int n);


        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_vdbconD(double[] a, int i, double[] b, double[] c, int k, int n, uint f);

        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_vdbcon(float[] a, int i, float[] b, float[] c, int k, int n, uint f);


        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_vlint(float[] a, float[] b, int ib, float[] c, int ic, int n, int m);


        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_vsmsa(float[] a, int i, ref float b, ref float c, float[] d, int l, int n);

        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_vclip(float[] a, int i, ref float b, ref float c, float[] d, int l, int n);

        [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vDSP_vramp(ref float a, ref float b, float[] c, int ic, int end);


        [DllImport(vForceLibrary, CharSet = CharSet.Auto, SetLastError = false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        extern unsafe private static void vvpowf(float[] z, float[] y, float[] x, ref int n);

        #region Native FFT

        /// <summary>
        /// Transforms data in place; data.Length must be a power of two no larger than the arrays,
        /// and lengths 0 and 1 leave the data unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fft(ComplexDataD data, object setup, bool forward)
        {
            // Worked in managed code: vecLib is Apple's. The setup has nothing to add to it.
            Transform(data.Reals, data.Imags, data.Length, forward);
        }

        /// <summary>
        /// The radix-2 transform in place, unscaled both ways as vDSP's is: forward takes
        /// e^(-2πi·nk/N).
        /// </summary>
        static void Transform(double[] re, double[] im, int n, bool forward)
        {
            // Reorders the input into bit-reversed index order so the butterflies below can work
            // in place; for n = 8 this swaps positions 1 and 4, and 3 and 6.
            for (int i = 1, j = 0; i < n; i++)
            {
                // Adds one to j counted from the top bit down: set bits are cleared from the high
                // end until a clear bit is found, which is then set, e.g. j = 6 becomes 1 when n =
                // 8.
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                // Swapping only when i < j exchanges each pair once; indices that reverse to
                // themselves, such as 2 and 5 for n = 8, stay put.
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            // Each pass merges pairs of half-length transforms into transforms of length len,
            // taking log2(n) passes in all.
            for (int len = 2; len <= n; len <<= 1)
            {
                // The step twiddle is e^(∓2πi/len): for len = 4 going forward it is about (0, −1).
                double a = (forward ? -2 : 2) * Math.PI / len;
                double wr = Math.Cos(a), wi = Math.Sin(a);
                for (int i = 0; i < n; i += len)
                {
                    // Each block restarts its twiddle at 1 and multiplies it by the step after
                    // each butterfly, so the k-th butterfly uses the step raised to the power k.
                    double cr = 1, ci = 0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int p = i + k, q = p + len / 2;
                        // (tr, ti) is the upper element times the current twiddle.
                        double tr = re[q] * cr - im[q] * ci, ti = re[q] * ci + im[q] * cr;
                        // The butterfly writes p + t into the lower slot and p − t into the upper
                        // one; for len = 2 the twiddle is 1, giving (a + b, a − b).
                        re[q] = re[p] - tr;
                        im[q] = im[p] - ti;
                        re[p] += tr;
                        im[p] += ti;
                        (cr, ci) = (cr * wr - ci * wi, cr * wi + ci * wr);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the log2 size it is built with; Handle is left zero and Dispose stores zero
        /// into it again.
        /// </summary>
        class FftSetupD : IDisposable
        {
            public IntPtr Handle;

            [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
            [MethodImpl(MethodImplOptions.NoInlining)]
            extern static IntPtr vDSP_create_fftsetupD(int log2n, FftRadix radix);

            [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
            [MethodImpl(MethodImplOptions.NoInlining)]
            extern static void vDSP_destroy_fftsetupD(IntPtr setup);

            public readonly int Log2N;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public FftSetupD(int nlog2)
            {
                // The transform is managed, so there is no native setup to make.
                Log2N = nlog2;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                DisposeIt();
                // Tells the runtime not to run a finalizer for this object once it has been
                // disposed.
                GC.SuppressFinalize(this);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void DisposeIt()
            {
                Handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Works in double precision on copies, then writes the results back into the float arrays,
        /// rounding each to the nearest float.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fft(ComplexData data, object setup, bool forward)
        {
            // ConvertAll makes new arrays, so the caller's float arrays change only in the
            // copy-back loop below.
            var re = Array.ConvertAll(data.Reals, v => (double)v);
            var im = Array.ConvertAll(data.Imags, v => (double)v);
            Transform(re, im, data.Length, forward);
            for (int i = 0; i != data.Length; i++)
            {
                data.Reals[i] = (float)re[i];
                data.Imags[i] = (float)im[i];
            }
        }

        /// <summary>
        /// The float counterpart of FftSetupD; it likewise records Log2N and only zeroes Handle on
        /// Dispose.
        /// </summary>
        class FftSetup : IDisposable
        {
            public IntPtr Handle;

            [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
            [MethodImpl(MethodImplOptions.NoInlining)]
            extern static IntPtr vDSP_create_fftsetup(int log2n, FftRadix radix);

            [DllImport(vDSPLibrary, CharSet = CharSet.Auto, SetLastError = false)]
            [MethodImpl(MethodImplOptions.NoInlining)]
            extern static void vDSP_destroy_fftsetup(IntPtr setup);

            public readonly int Log2N;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public FftSetup(int nlog2)
            {
                Log2N = nlog2;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                DisposeIt();
                GC.SuppressFinalize(this);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void DisposeIt()
            {
                Handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The values are passed to the native transforms as plain ints, with +1 forward and −1
        /// inverse.
        /// </summary>
        enum FftDirection : int
        {
            Forward = 1,
            Inverse = -1
        }

        enum FftRadix : int
        {
            Radix2 = 0,
        }

        /// <summary>
        /// Sequential layout keeps the real pointer first and the imaginary pointer second, the
        /// order of vDSP's split complex struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        unsafe struct SplitComplex
        {
            public float* Realp;
            public float* Imagp;
        }

        [StructLayout(LayoutKind.Sequential)]
        unsafe struct SplitComplexD
        {
            public double* Realp;
            public double* Imagp;
        }

        #endregion

        #region Magnitude

        /// <summary>
        /// Gives re² + im² per bin with no square root, so 3 + 4i yields 25; output needs at least
        /// data.Length elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetMagnitudesSquared(ComplexDataD data, double[] output)
        {
            for (int i = 0; i != data.Length; i++)
                output[i] = data.Reals[i] * data.Reals[i] + data.Imags[i] * data.Imags[i];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetMagnitudesSquared(ComplexData data, float[] output)
        {
            for (int i = 0; i != data.Length; i++)
                output[i] = data.Reals[i] * data.Reals[i] + data.Imags[i] * data.Imags[i];
        }
        #endregion

        #region vDSP Optimized Methods

        /// <summary>
        /// Only reference[0] is read; power 100 against reference 1 gives 20 dB, and a power of 0
        /// gives negative infinity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetDecibelsFromPower(double[] power, double[] reference, double[] output)
        {
            for (int i = 0; i != power.Length; i++)
                output[i] = 10 * Math.Log10(power[i] / reference[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetDecibelsFromPower(float[] power, float[] reference, float[] output)
        {
            for (int i = 0; i != power.Length; i++)
                output[i] = (float)(10 * Math.Log10(power[i] / reference[0]));
        }

        /// <summary>
        /// Each fractional index picks the two neighbouring samples and blends them linearly; a
        /// needs at least two elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Lint(float[] a, float[] indices, float[] output)
        {
            for (int i = 0; i != indices.Length; i++)
            {
                // The truncated index is clamped to [0, a.Length − 2], so indices past either end
                // extrapolate along the end segment: with a = {10, 20, 30}, index 1.25 gives 22.5
                // and index 5 gives 60.
                int k = Math.Max(0, Math.Min(a.Length - 2, (int)indices[i]));
                output[i] = a[k] + (indices[i] - k) * (a[k + 1] - a[k]);
            }
        }

        /// <summary>
        /// Computes a·b + c per element: a = 2, b = 3, c = 1 gives 7.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MultiplyAndAdd(float[] a, float b, float c, float[] output)
        {
            for (int i = 0; i != a.Length; i++)
                output[i] = a[i] * b + c;
        }

        /// <summary>
        /// b is the lower bound and c the upper; with b = 0 and c = 1, 1.5 becomes 1 and −0.2
        /// becomes 0, and if b exceeds c every output is b.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Clip(float[] a, float b, float c, float[] output)
        {
            for (int i = 0; i != a.Length; i++)
                output[i] = Math.Max(b, Math.Min(c, a[i]));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fill(float value, float[] output)
        {
            Array.Fill(output, value);
        }

        /// <summary>
        /// Each value is computed from its index rather than by repeated adding, so rounding does
        /// not build up: start 1, step 0.5 gives 1, 1.5, 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Ramp(float initialValue, float increment, float[] output)
        {
            for (int i = 0; i != output.Length; i++)
                output[i] = initialValue + i * increment;
        }

        /// <summary>
        /// Raises each x[i] to exponent[i]; exponent and output need at least x.Length elements,
        /// and 2 to the power 3 gives 8.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Pow(float[] x, float[] exponent, float[] output)
        {
            for (int i = 0; i != x.Length; i++)
                output[i] = MathF.Pow(x[i], exponent[i]);
        }

        #endregion
    }
}
