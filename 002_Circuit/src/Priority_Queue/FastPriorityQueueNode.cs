using System.Runtime.CompilerServices;

namespace Priority_Queue
{
    /// <summary>
    /// Base for anything placed in a FastPriorityQueue. The queue's bookkeeping is stored on the
    /// node itself rather than in the queue.
    /// </summary>
    public class FastPriorityQueueNode
    {
        private double priority;

        /// <summary>
        /// This is a long to match the queue's lifetime enqueue counter.
        /// </summary>
        private long insertionIndex;

        /// <summary>
        /// The node's position in the queue's backing array.
        /// </summary>
        private int queueIndex;

        public double Priority
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public long InsertionIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public int QueueIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FastPriorityQueueNode()
        {
        }
    }
}
