namespace Circuit
{
    /// <summary>
    /// Data holder for complex double numbers
    /// </summary>
    public class ComplexDataD
    {
        public readonly double[] Reals;
        public readonly double[] Imags;
        public int Length { get; }

        /// <summary>
        /// Real and imaginary parts sit in separate arrays, matching the split-complex layout the
        /// vDSP wrappers pass to native code.
        /// </summary>
        public ComplexDataD(int n)
        {
            Reals = new double[n];
            Imags = new double[n];
            Length = n;
        }
    }

    /// <summary>
    /// Data holder for complex float numbers
    /// </summary>
    public class ComplexData
    {
        public readonly float[] Reals;
        public readonly float[] Imags;
        public int Length { get; }

        public ComplexData(int n)
        {
            Reals = new float[n];
            Imags = new float[n];
            Length = n;
        }
    }
}
