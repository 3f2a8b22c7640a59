/*
 * A list that guards every read and write with one private lock and raises CollectionChanged after
 * each change. Each method that changes it does so inside the lock, then raises the event outside
 * it, so handlers can call back in without deadlocking. Another thread may change the list in
 * between, so an event's index can already be stale. Enumeration and RemoveAll work on copies
 * taken under the lock.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Circuit2.Utilities
{
    public partial class Collection<T> : ICollection<T>, IList<T>, IList, INotifyCollectionChanged
    {
        readonly object listLock = new object();
        readonly System.Collections.Generic.List<T> list;

        public int Count { get { lock (listLock) return list.Count; } }

        /// <summary>
        /// No constructor sets this, so it stays false.
        /// </summary>
        public bool IsReadOnly { get; }

        /// <summary>
        /// Exposes the internal lock, so outside code can hold it across several calls.
        /// </summary>
        public object SyncRoot => listLock;
        public bool IsSynchronized => true;

        /// <summary>
        /// Never assigned, so the list always reports itself as resizable.
        /// </summary>
        bool IList.IsFixedSize { get; }
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { collectionChanged += value; }
            remove { collectionChanged -= value; }
        }

        /// <summary>
        /// Handlers run on whichever thread made the change.
        /// </summary>
        NotifyCollectionChangedEventHandler collectionChanged;

        public Collection()
        {
            list = new System.Collections.Generic.List<T>();
        }

        /// <summary>
        /// Copies the items, so later changes to the source don't show here.
        /// </summary>
        public Collection(System.Collections.Generic.IEnumerable<T> items)
        {
            list = new System.Collections.Generic.List<T>(items);
        }

        object IList.this[int index]
        {
            get => this[index];
            // The cast throws when value isn't a T.
            set { this[index] = (T)value; }
        }
        public T this[int index]
        {
            get { lock (listLock) return list[index]; }
            set
            {
                T old;
                lock (listLock)
                {
                    old = list[index];
                    list[index] = value;
                }
                // The event carries the new item, the old item and the index, and is raised even
                // when the value didn't change.
                collectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public void Clear()
        {
            T[] old;
            lock (listLock)
            {
                old = list.ToArray();
                list.Clear();
            }
            // Clearing an empty list raises nothing; otherwise one Remove event lists every old
            // item, starting at index 0.
            if (old.Length > 0)
                collectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, old, 0));
        }

        public void Add(T item)
        {
            int index;
            lock (listLock)
            {
                // The index is read under the same lock as the add, so it is the item's position
                // at that moment.
                index = list.Count;
                list.Add(item);
            }
            collectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        int IList.Add(object value)
        {
            Add((T)value);
            return Count - 1;
        }

        /// <summary>
        /// The notify flag lets callers insert without an event; the two-argument Insert passes
        /// true.
        /// </summary>
        public void Insert(int index, T item, bool notify)
        {
            lock (listLock)
            {
                list.Insert(index, item);
            }
            if (notify)
                collectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Contains(T item)
        {
            lock (listLock) return list.Contains(item);
        }

        /// <summary>
        /// A value that isn't a T is reported as absent rather than throwing.
        /// </summary>
        bool IList.Contains(object value) => value is T t && Contains(t);

        public int IndexOf(T item)
        {
            lock (listLock) return list.IndexOf(item);
        }

        int IList.IndexOf(object value) => value is T t ? IndexOf(t) : -1;

        /// <summary>
        /// Removes only the first equal item; with no match it returns false and raises no event.
        /// </summary>
        public bool Remove(T item)
        {
            int index;
            lock (listLock)
            {
                index = list.IndexOf(item);
                if (index < 0)
                    return false;
                list.RemoveAt(index);
            }
            collectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        /// <summary>
        /// Enumerates a snapshot, so the collection may change while it is enumerated.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            T[] items;
            // Each enumeration copies Count items into a new array.
            lock (listLock) items = list.ToArray();
            return ((IEnumerable<T>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Insert(int index, T item) => Insert(index, item, true);

        void IList.Insert(int index, object value) => Insert(index, (T)value);
        /// <summary>
        /// Values that aren't a T are ignored.
        /// </summary>
        void IList.Remove(object value)
        {
            if (value is T t)
                Remove(t);
        }

        /// <summary>
        /// A bad index throws before any change or event.
        /// </summary>
        public void RemoveAt(int index)
        {
            T item;
            lock (listLock)
            {
                item = list[index];
                list.RemoveAt(index);
            }
            collectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        /// <summary>
        /// Tests a copy, then removes each match by value through Remove, so each removal raises
        /// its own event; for [1,2,1] with x == 1, both 1s go.
        /// </summary>
        public void RemoveAll(Predicate<T> p)
        {
            T[] items;
            lock (listLock) items = list.ToArray();
            foreach (var item in items)
            {
                if (p(item))
                    Remove(item);
            }
        }

        /// <summary>
        /// Raises no event; throws as List.CopyTo does when the array is too short.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (listLock)
            {
                list.CopyTo(array, arrayIndex);
            }
        }
        /// <summary>
        /// Reuses the caller's array when it is long enough, and otherwise allocates or grows it;
        /// slots past Count keep their old values.
        /// </summary>
        public void CopyToResizedArray(ref T[] array)
        {
            lock (listLock)
            {
                if (array == null) array = new T[list.Count];
                if (array.Length < list.Count) System.Array.Resize(ref array, list.Count);
                list.CopyTo(array);
            }
        }
        void ICollection.CopyTo(Array array, int index)
        {
            lock (listLock)
            {
                ((ICollection)list).CopyTo(array, index);
            }
        }

        /// <summary>
        /// Adds one item at a time, each under its own lock and with its own event, so other
        /// threads' changes may fall in between.
        /// </summary>
        public void AddRange(System.Collections.Generic.IEnumerable<T> collection)
        {
            foreach (var item in collection)
                Add(item);
        }
    }
}
