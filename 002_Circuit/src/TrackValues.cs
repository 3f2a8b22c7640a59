/*
 * A fixed ring of 16384 doubles. Add writes at the next position modulo the capacity, so older
 * values are overwritten, and the indexer masks any index the same way. Clear only rewinds the
 * write position.
 */
namespace Circuit
{
    public class TrackValues
    {
        public const uint Capacity = 1024u << 4;

        const uint CapacityMask = Capacity - 1;

        double[] _values = new double[Capacity];
        uint _next;

        public void Add(double val)
        {
            _values[_next & CapacityMask] = val;
            _next++;
        }

        public void Clear()
        {
            _next = 0;
        }

        public uint NowIndex { set { } }

        /// <summary>
        /// The scale the values are drawn at.
        /// </summary>
        public double VScale { get; set; } = 1;

        public double this[uint index] { get { return _values[index & CapacityMask]; } }
    }
}
