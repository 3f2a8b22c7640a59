/*
 * Base for named caches: each instance registers itself with Caches in its constructor, so Caches
 * can clear and report all of them.
 */
namespace Circuit2.Utilities
{
    public abstract class Cache
    {
        readonly string name;

        public abstract int NumEntries { get; }
        public abstract long ByteSize { get; }

        public abstract void Clear();
        public abstract bool ClearOld(double maxLifetime);
        public string Name => name;

        protected Cache(string name)
        {
            this.name = name;
            Caches.Register(this);
        }
    }
}
