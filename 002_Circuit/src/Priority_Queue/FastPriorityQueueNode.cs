/*
 * Base class that carries the bookkeeping FastPriorityQueue writes into each node: its priority,
 * its enqueue stamp for breaking ties, and its current heap slot. Because of this bookkeeping, a
 * node belongs to one queue at a time.
 */
using System.Runtime.CompilerServices;

namespace Priority_Queue
{
    public class FastPriorityQueueNode
    {
        private double priority;

        private long insertionIndex;

        /// <summary>
        /// The node's slot in the heap array, kept current by the queue on every swap.
        /// </summary>
        private int queueIndex;

        public double Priority
        {
            get { return priority; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                priority = value;
            }
        }

        public long InsertionIndex
        {
            get { return insertionIndex; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                insertionIndex = value;
            }
        }

        public int QueueIndex
        {
            get { return queueIndex; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                queueIndex = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FastPriorityQueueNode()
        {
        }
    }
}
