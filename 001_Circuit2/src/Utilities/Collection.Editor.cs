using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Circuit2.Utilities
{
    public partial class Collection<T>
    {
        /// <summary>
        /// Holds the collection's change events back until the lock is disposed, then delivers them
        /// in order, so many changes reach the handlers together.
        /// </summary>
        public IDisposable DeferChangeLock()
        {
            var held = collectionChanged;
            var changes = new List<NotifyCollectionChangedEventArgs>();
            collectionChanged = (s, e) => changes.Add(e);
            return new Deferral(() => {
                collectionChanged = held;
                foreach (var e in changes)
                    held?.Invoke(this, e);
            });
        }

        class Deferral : IDisposable
        {
            Action release;

            public Deferral(Action release) { this.release = release; }

            public void Dispose()
            {
                var r = release;
                release = null;
                r?.Invoke();
            }
        }
    }
}
