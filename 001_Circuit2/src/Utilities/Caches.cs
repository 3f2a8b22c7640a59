using System.Diagnostics;

namespace Circuit2.Utilities
{
    public static class Caches
    {
        /// <summary>
        /// Holds every registered cache, so all of them can be cleared together.
        /// </summary>
        static readonly Collection<Cache> caches = new Collection<Cache>();
        /// <summary>
        /// Started once at class load, giving a single clock for all caches.
        /// </summary>
        static readonly Stopwatch sw = Stopwatch.StartNew();

        public static double Now { get; }

        public static void Register(Cache cache)
        {
        }

        public static void Clear()
        {
        }

        public static void LogDebug()
        {
        }
    }
}
