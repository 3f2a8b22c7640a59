namespace Circuit
{
    public struct Complex
    {
        public double R, I;
        public static readonly Complex Zero = new Complex(0);
        public double MagnitudeSquared { get => R * R + I * I; }

        public Complex(double real) : this()
        {
            R = real;
        }

        public Complex(double real, double imaginary) : this()
        {
            R = real;
            I = imaginary;
        }
    }
}
