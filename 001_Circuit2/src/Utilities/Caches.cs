/*
 * Keeps every registered cache and a clock started when the class is first used; Now is seconds
 * since then, and the caches stamp access times with it. Clear and LogDebug walk all registered
 * caches.
 */
using System.Diagnostics;

namespace Circuit2.Utilities
{
    public static class Caches
    {
        static readonly Collection<Cache> caches = new Collection<Cache>();
        static readonly Stopwatch sw = Stopwatch.StartNew();

        public static double Now => sw.Elapsed.TotalSeconds;

        public static void Register(Cache cache)
        {
            caches.Add(cache);
        }

        public static void Clear()
        {
            foreach (var c in caches)
            {
                c.Clear();
            }
        }

        public static void LogDebug()
        {
            foreach (var c in caches)
            {
                Debug.WriteLine($"Cache {c.Name}: {c.NumEntries} entries, {c.ByteSize} bytes");
            }
        }
    }
}
