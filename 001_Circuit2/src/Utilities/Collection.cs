using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Circuit2.Utilities
{
    public partial class Collection<T> : ICollection<T>, IList<T>, IList, INotifyCollectionChanged
    {
        /// <summary>
        /// Guards list; every access to it should take this lock.
        /// </summary>
        readonly object listLock = new object();
        readonly System.Collections.Generic.List<T> list;

        public int Count { get; }

        public bool IsReadOnly { get; }

        public object SyncRoot { get; }
        public bool IsSynchronized { get; }

        bool IList.IsFixedSize { get; }
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Backing delegate for the CollectionChanged event accessors.
        /// </summary>
        NotifyCollectionChangedEventHandler collectionChanged;

        object IList.this[int index]
        {
            set { }
        }
        public T this[int index] { set { } }

        public void Clear()
        {
        }

        public void Add(T item)
        {
        }

        /// <summary>
        /// Forwards with true as the third argument to the three-argument Insert.
        /// </summary>
        public void Insert(int index, T item) => Insert(index, item, true);

        /// <summary>
        /// Casts to T, so a value of another type throws InvalidCastException.
        /// </summary>
        void IList.Insert(int index, object value) => Insert(index, (T)value);
        void IList.Remove(object value)
        {
        }

        public void RemoveAt(int index)
        {
        }

        public void RemoveAll(Predicate<T> p)
        {
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies under the lock so the list cannot change during the copy.
            lock (listLock)
            {
                list.CopyTo(array, arrayIndex);
            }
        }
        public void CopyToResizedArray(ref T[] array)
        {
            lock (listLock)
            {
                // A null array is allocated with exactly Count slots.
                if (array == null) array = new T[list.Count];
                // A short array grows to Count, while a longer one is kept, so its slots after
                // Count retain earlier contents.
                if (array.Length < list.Count) System.Array.Resize(ref array, list.Count);
                list.CopyTo(array);
            }
        }
        /// <summary>
        /// Non-generic copy, also under the lock.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            lock (listLock)
            {
                ((ICollection)list).CopyTo(array, index);
            }
        }

        public void AddRange(System.Collections.Generic.IEnumerable<T> collection)
        {
        }
    }
}
