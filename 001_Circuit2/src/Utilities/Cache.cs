using System.Collections.Generic;

namespace Circuit2.Utilities
{
    public partial class Cache<TKey, TValue> : Cache
    {
        /// <summary>
        /// Builds a value for a key.
        /// </summary>
        private readonly System.Func<TKey, TValue> ctor;
        private readonly Dictionary<TKey, Entry> cache;
        private readonly int maxHot;
        /// <summary>
        /// Per-key bookkeeping: value, size in bytes, last access time and access count.
        /// </summary>
        class Entry
        {
            /// <summary>
            /// Lower bound of 100 bytes assumed for an entry's size.
            /// </summary>
            const long minSize = 100;
            public long ByteSize { get; }
            public TValue Value;
            public double LastAccessTime;
            public int AccessCount;
        }

        public override int NumEntries { get; }
        public override long ByteSize { get; }

        public TValue this[TKey key]
        {
            set { }
        }

        public override void Clear()
        {
            cache.Clear();
        }

    }
}
