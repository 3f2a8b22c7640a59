namespace Circuit
{
    /// <summary>
    /// Points are the same when their coordinates are, so they can key dictionaries and sets.
    /// </summary>
    public partial class CircuitPointEqualityCompare
    {
        public bool Equals(CircuitPoint a, CircuitPoint b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null)
                return false;
            return a.X == b.X && a.Y == b.Y;
        }

        public int GetHashCode(CircuitPoint p) => p.X * 31 + p.Y;
    }
}
