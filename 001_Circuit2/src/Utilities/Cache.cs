/*
 * Keeps values by key, builds missing ones with a given function, and drops those not read for a
 * while. Get returns a held value and stamps its read time and count; on a miss it builds the
 * value outside the lock and stores it through Put. ClearOld removes stale entries but keeps the
 * most read ones. Times come from Caches.Now, and every touch of the dictionary holds a lock on
 * it.
 */
using System.Collections.Generic;

namespace Circuit2.Utilities
{
    public partial class Cache<TKey, TValue> : Cache
    {
        private readonly System.Func<TKey, TValue> ctor;
        private readonly Dictionary<TKey, Entry> cache;
        /// <summary>
        /// The number of most-read entries that ClearOld keeps however old they are; 0 keeps none.
        /// </summary>
        private readonly int maxHot;
        class Entry
        {
            /// <summary>
            /// Every entry counts as 100 bytes whatever it holds, so ByteSize is 100 times the
            /// entry count.
            /// </summary>
            const long minSize = 100;
            public long ByteSize => minSize;
            public TValue Value;
            public double LastAccessTime;
            public int AccessCount;
        }

        public override int NumEntries { get { lock (cache) return cache.Count; } }
        public override long ByteSize { get { lock (cache) { long n = 0; foreach (var e in cache.Values) n += e.ByteSize; return n; } } }

        /// <summary>
        /// With no builder, Get on a missing key returns default and, since Put drops defaults,
        /// stores nothing.
        /// </summary>
        public Cache() : this(null)
        {
        }

        public Cache(System.Func<TKey, TValue> ctor, int maxHot = 0) : base(typeof(TValue).Name)
        {
            this.ctor = ctor;
            this.maxHot = maxHot;
            cache = new Dictionary<TKey, Entry>();
        }

        /// <summary>
        /// Reading a key that is not held builds its value with the constructor function.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return Get(key); }
            set { Put(key, value); }
        }

        public TValue Get(TKey key)
        {
            lock (cache)
            {
                if (cache.TryGetValue(key, out var e))
                {
                    e.LastAccessTime = Caches.Now;
                    e.AccessCount++;
                    return e.Value;
                }
            }
            // Built outside the lock, so a slow builder doesn't block other callers; two threads
            // missing the same key may both build it, and the later Put wins.
            var value = ctor != null ? ctor(key) : default(TValue);
            Put(key, value);
            return value;
        }

        /// <summary>
        /// Keeps the value for the key; putting nothing drops what the key had, so the next Get
        /// makes it anew.
        /// </summary>
        public void Put(TKey key, TValue value)
        {
            lock (cache)
            {
                // A default value (null, or zero for numbers) is never stored, so default can't be
                // cached.
                if (EqualityComparer<TValue>.Default.Equals(value, default(TValue)))
                {
                    cache.Remove(key);
                    return;
                }
                // A replaced entry starts again at count 1 with a fresh time.
                cache[key] = new Entry { Value = value, LastAccessTime = Caches.Now, AccessCount = 1 };
            }
        }

        public override void Clear()
        {
            lock (cache) cache.Clear();
        }

        /// <summary>
        /// Drops entries not read for maxLifetime seconds, keeping the maxHot most read ones; true
        /// when any was dropped.
        /// </summary>
        public override bool ClearOld(double maxLifetime)
        {
            lock (cache)
            {
                var now = Caches.Now;
                // The maxHot keys with the highest read counts, ties in dictionary order; with
                // maxHot at 0 the set is empty.
                var hot = new HashSet<TKey>(System.Linq.Enumerable.Take(System.Linq.Enumerable.Select(System.Linq.Enumerable.OrderByDescending(cache, x => x.Value.AccessCount), x => x.Key), maxHot));
                var old = new List<TKey>();
                foreach (var kv in cache)
                {
                    // With maxLifetime 60, an entry last read at 10 s is dropped by a call at 71 s
                    // unless it is hot.
                    if (now - kv.Value.LastAccessTime > maxLifetime && !hot.Contains(kv.Key))
                        old.Add(kv.Key);
                }
                foreach (var k in old)
                    cache.Remove(k);
                return old.Count > 0;
            }
        }

    }
}
