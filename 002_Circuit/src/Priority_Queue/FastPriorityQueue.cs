using System.Runtime.CompilerServices;

namespace Priority_Queue
{
    public sealed class FastPriorityQueue<T> where T : FastPriorityQueueNode
    {
        private int _numNodes;

        /// <summary>
        /// Backing array for the queued nodes. Its size sets MaxSize, so the constructor, Resize
        /// and Clear all act on it.
        /// </summary>
        private T[] _nodes;

        /// <summary>
        /// This is a long, not an int, because it counts every enqueue over the queue's lifetime
        /// and is never lowered by removals.
        /// </summary>
        private long _numNodesEverEnqueued;

        /// <summary>
        /// The type parameter is limited to FastPriorityQueueNode so each queued item can carry its
        /// own priority, queue slot and insertion order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FastPriorityQueue(int maxNodes)
        {
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0;
            }
        }

        public int MaxSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Enqueue(T node, double priority)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Swap(T node1, T node2)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CascadeUp(T node)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CascadeDown(T node)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resize(int maxNodes)
        {
        }

        public T First
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return default(T);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdatePriority(T node, double priority)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNodeUpdated(T node)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(T node)
        {
        }
    }
}
