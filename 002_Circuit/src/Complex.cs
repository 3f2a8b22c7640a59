namespace Circuit
{
    public struct Complex
    {
        public double R, I;
        public static readonly Complex Zero = new Complex(0);
        public double MagnitudeSquared { get; }

        public Complex(double real) : this()
        {
            
        }

        public Complex(double real, double imaginary) : this()
        {
        }
    }
}
