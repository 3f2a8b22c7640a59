using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Circuit
{
    public abstract class SimulationBase
    {
        protected int nodeListCount;
        protected int circuitMatrixSize;
        protected int circuitMatrixFullSize;
        /// <summary>
        /// Dense square matrix stored column-major: element (row i, column j) sits at i + j *
        /// circuitMatrixFullSize, which is the layout the LAPACK routines expect.
        /// </summary>
        protected double[] _circuitMatrix = { };
        protected double[] _circuitRightSide = { };
        protected bool circuitNeedsMap;
        protected RowInfo[] circuitRowInfo;

        /// <summary>
        /// Fortran-style LAPACK entry point: every argument, including the sizes, is passed by
        /// pointer, and the result is reported through info rather than the return value.
        /// </summary>
        [DllImport("/System/Library/Frameworks/Accelerate.framework/Frameworks/vecLib.framework/vecLib", EntryPoint = "dgetrf_")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static extern unsafe int dgetrf(int* m, int* n, double* a, int* lda, int* ipiv, int* info);

        /// <summary>
        /// Solves with factors left in place by dgetrf; the pivot array from that call must be
        /// passed back unchanged.
        /// </summary>
        [DllImport("/System/Library/Frameworks/Accelerate.framework/Frameworks/vecLib.framework/vecLib", EntryPoint = "dgetrs_")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static extern unsafe int dgetrs(byte* trans, int* n, int* nrhs, double* a, int* lda, int* ipiv, double* b, int* ldb, int* info);

        protected enum FindPathType
        {
            /// <summary>
            /// Values start at 1 and increase by one in order.
            /// </summary>
            INDUCT = 1,
            VOLTAGE,
            SHORT,
            CAP_V
        }

        private double _simTime;

        private double _simTimeStep;

        /**
         * Current simulation time. Seconds that have passed since simulation start.
         */
        public double SimTime { get => _simTime; protected set => _simTime = value; }
        /**
         * Time step in seconds.
         */
        public double SimTimeStep { get => _simTimeStep; protected internal set => _simTimeStep = value; }
        /**
         * Did simulation converge?
         */
        public bool converged;

        protected double _maxVoltageSinceAnalysis;
        /**
         * Maximum voltage of any node since last matrix analysis.
         */
        public double MaxVoltage => _maxVoltageSinceAnalysis;


        /// <summary>
        /// The number of posts on a node and its voltage, for drawing the node; null when the
        /// simulation keeps no such record.
        /// </summary>
        public virtual PostData GetPostData(int node) => null;

        /// <summary>
        /// The power an element takes from the circuit, in watts.
        /// </summary>
        public double getElmPower(CircuitElm elm) => elm.getPower();

        /**
         * Stamp a value to a matrix element at given row/col position.
         */
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampMatrix(int i, int j, double x)
        {
            /* the ground node is not part of the matrix */
            if (i > 0 && j > 0)
            {
                /**
                 * Set value in circuitMatrix.
                 */
                _circuitMatrix[i + j * circuitMatrixFullSize] += x;

                // Marks that the matrix was written to since the flag was last cleared.
                circuitNeedsMap = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampResistor(int n1, int n2, double r)
        {
            // A zero resistance yields an infinite conductance here, so callers must not pass 0.
            double r0 = 1 / r; //conductance

            StampConductance(n1, n2, r0);
        }

        /*
        Stamp a conductance between two nodes.
        */
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampConductance(int n1, int n2, double r0)
        {
            StampMatrix(n1, n1, r0);
            StampMatrix(n2, n2, r0);
            StampMatrix(n1, n2, -r0);
            StampMatrix(n2, n1, -r0);
        }

        /// <summary>
        /// Current between cn1 and cn2 equals g times the voltage between vn1 and vn2, so only the
        /// matrix changes and the right side does not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampVCCurrentSource(int cn1, int cn2, int vn1, int vn2, double g)
        {
            StampMatrix(cn1, vn1, g);
            StampMatrix(cn2, vn2, g);
            StampMatrix(cn1, vn2, -g);
            StampMatrix(cn2, vn1, -g);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StampVCVS(int n1, int n2, double coef, int vs)
        {
            vs += nodeListCount;
            // kcl_way picks between two sign layouts for the voltage source rows; every stamp and
            // update path must use the same branch, or equations get mixed.
            if (Controller.Parameters.kcl_way)
            {
                StampMatrix(n1, vs, -1);  //B
                StampMatrix(vs, n1, -1);  //C
                StampMatrix(n2, vs, +1);  //B
                StampMatrix(vs, n2, +1);  //C

                // The coefficient goes on the diagonal of the source row here, unlike the other
                // branch, which spreads it across n1 and n2.
                StampMatrix(vs, vs, coef);  //-D.
            }
            else
            {
                StampMatrix(n1, vs, -1);
                StampMatrix(n2, vs, 1);
                StampMatrix(vs, n1, coef);
                StampMatrix(vs, n2, -coef);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampVoltageSource(int n1, int n2, int vs, double v)
        {
            // Voltage source rows and columns come after the node rows, so source index vs maps to
            // matrix index nodeListCount + vs. The source's current is taken as flowing from n1
            // through the source to n2, the way an element's current flows from post 0 to post 1.
            int vn = nodeListCount + vs;

            if (Controller.Parameters.kcl_way)
            {
                StampMatrix(n1, vn, 1);
                StampMatrix(n2, vn, -1);
                StampMatrix(vn, n1, -1);
                StampMatrix(vn, n2, 1);
                StampRightSide(vn, v);
            }
            else
            {
                StampMatrix(vn, n1, -1);
                StampMatrix(vn, n2, 1);
                StampRightSide(vn, v);
                StampMatrix(n1, vn, 1);
                StampMatrix(n2, vn, -1);
            }
        }

        /// <summary>
        /// Overload with no value: it only flags the source row as changing each step, for sources
        /// whose value is written later through UpdateVoltageSource.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampVoltageSource(int n1, int n2, int vs)
        {
            int vn = nodeListCount + vs;

            if (Controller.Parameters.kcl_way)
            {
                StampMatrix(n1, vn, 1);
                StampMatrix(n2, vn, -1);
                StampMatrix(vn, n1, -1);   //B
                StampMatrix(vn, n2, 1);    //C
                StampRightSide(vn);
            }
            else
            {
                StampMatrix(vn, n1, -1);
                StampMatrix(vn, n2, 1);
                StampRightSide(vn);
                StampMatrix(n1, vn, 1);
                StampMatrix(n2, vn, -1);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateVoltageSource(int n1, int n2, int vs, double v)
        {
            int vn = nodeListCount + vs;

            if (Controller.Parameters.kcl_way)
            {
                // Overwrites instead of adding, so repeated updates do not pile up; the other
                // branch adds, so there the right side has to be cleared between steps.
                _circuitRightSide[vn] = v;
            }
            else
            {
                StampRightSide(vn, v);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampCurrentSource(int n1, int n2, double i)
        {
            // Current leaves n1 and enters n2, so the two right-side entries have opposite signs.
            StampRightSide(n1, -i);
            StampRightSide(n2, i);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StampCCCS(int n1, int n2, int vs, double gain)
        {
            // The gain multiplies the current in the controlling voltage source's extra variable,
            // which is why it is stamped in that source's column.
            int vn = nodeListCount + vs;
            StampMatrix(n1, vn, gain);
            StampMatrix(n2, vn, -gain);
        }

        /// <summary>
        /// Marks the row as having a right side that changes over time and stores nothing; ground
        /// row 0 is skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampRightSide(int i)
        {
            if (i > 0)
            {
                circuitRowInfo[i].rsChanges = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampRightSide(int i, double x)
        {
            if (i > 0)
            {
                _circuitRightSide[i] += x;
            }
        }

        /// <summary>
        /// Flags a row whose matrix entries change every iteration, as happens for nonlinear parts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StampNonLinear(int i)
        {
            if (i > 0)
            {
                circuitRowInfo[i].lsChanges = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        unsafe static protected void lu_solve_n(double* a, int n, int* ipvt, double* b)
        {
            // The factors and pivots are those dgetrf left; one right side, not transposed.
            byte trans = (byte)'N';
            int nrhs = 1;
            int info;
            dgetrs(&trans, &n, &nrhs, a, &n, ipvt, b, &n, &info);
        }

        /// <summary>
        /// Factors the n×n column-major matrix in place into L and U with partial pivoting. Row and
        /// column 0 stand for ground, which the stamps leave empty: a one on its diagonal keeps the
        /// matrix regular and makes ground's solution 0. Returns the 1-based index of the first
        /// zero pivot, or 0 when the factoring succeeded.
        /// </summary>
        static protected int lu_factor(double[] a, int n, int[] ipvt)
        {
            a[0] = 1;
            int info;
            unsafe
            {
                fixed (double* aPointer = a)
                fixed (int* ipvtPointer = ipvt)
                {
                    dgetrf(&n, &n, aPointer, &n, ipvtPointer, &info);
                }
            }
            return info;
        }

        /// <summary>
        /// Solves the LU-factored matrix system, writing the result into bb.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static protected void lu_solve(double[] aa, int n, int[] iipvt, double[] bb)
        {
            // Pins all three arrays so the garbage collector cannot move them while the native
            // solver holds their addresses.
            unsafe 
            {
                fixed (int* iipvtPointer = iipvt) 
                {
                    fixed (double* AAPointer = aa)
                    {
                        fixed (double* BBPointer = bb)
                        {
                            lu_solve_n(AAPointer, n, iipvtPointer, BBPointer);
                        }
                    }
                }
            }
        }
    }

    public class PostData
    {
        public readonly int Count;
        public readonly double Voltage;

        public PostData(int count, double voltage)
        {
            Count = count;
            Voltage = voltage;
        }
    }

    /// <summary>
    /// The DllImports name Apple's vecLib; elsewhere the same LAPACK routines come from the system's
    /// liblapack.
    /// </summary>
    static class NativeLibraries
    {
        const string VecLib = "/System/Library/Frameworks/Accelerate.framework/Frameworks/vecLib.framework/vecLib";

        [ModuleInitializer]
        internal static void Register()
        {
            NativeLibrary.SetDllImportResolver(typeof(NativeLibraries).Assembly, Resolve);
        }

        static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (libraryName == VecLib && !OperatingSystem.IsMacOS())
                return NativeLibrary.Load("liblapack.so.3");
            return IntPtr.Zero;
        }
    }
}
