/*
 * A binary min-heap of nodes stored in an array from index 1. Each node records its own slot in
 * QueueIndex, so Remove and UpdatePriority can find it directly and re-place it with CascadeUp or
 * CascadeDown. An insertion counter breaks ties between equal priorities, giving first-in,
 * first-out order among them. Capacity is fixed: callers must check Count against MaxSize and call
 * Resize before enqueueing into a full queue.
 */
using System.Runtime.CompilerServices;

namespace Priority_Queue
{
    public sealed class FastPriorityQueue<T> where T : FastPriorityQueueNode
    {
        private int _numNodes;

        /// <summary>
        /// Heap storage: slot i has its children at 2i and 2i+1.
        /// </summary>
        private T[] _nodes;

        /// <summary>
        /// Stamped on each node at Enqueue to order equal priorities.
        /// </summary>
        private long _numNodesEverEnqueued;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FastPriorityQueue(int maxNodes)
        {
            // Slot 0 stays empty, so a node's parent is at half its index.
            _numNodes = 0;
            // One extra slot for the unused index 0.
            _nodes = new T[maxNodes + 1];
            _numNodesEverEnqueued = 0;
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _numNodes;
            }
        }

        public int MaxSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _nodes.Length - 1;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Drops the references held in the used slots; the nodes themselves keep their old
            // QueueIndex values.
            System.Array.Clear(_nodes, 1, _numNodes);
            _numNodes = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Enqueue(T node, double priority)
        {
            node.Priority = priority;
            // No capacity check is made; a full queue must be resized first.
            _numNodes++;
            _nodes[_numNodes] = node;
            node.QueueIndex = _numNodes;
            node.InsertionIndex = _numNodesEverEnqueued++;
            CascadeUp(node);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Swap(T node1, T node2)
        {
            _nodes[node1.QueueIndex] = node2;
            _nodes[node2.QueueIndex] = node1;
            int temp = node1.QueueIndex;
            node1.QueueIndex = node2.QueueIndex;
            node2.QueueIndex = temp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CascadeUp(T node)
        {
            // A lower priority comes first; of two equal ones, the one enqueued first.
            int parent = node.QueueIndex / 2;
            while (parent >= 1)
            {
                T parentNode = _nodes[parent];
                if (!HasHigherPriority(node, parentNode))
                    break;
                Swap(node, parentNode);
                // After the swap the node sits in its parent's old slot, so the next parent is
                // found from its new index.
                parent = node.QueueIndex / 2;
            }
        }

        private static bool HasHigherPriority(T higher, T lower)
        {
            // Example: priorities 5 and 5 enqueued with stamps 3 and 7; the one stamped 3 comes
            // first.
            return higher.Priority < lower.Priority || (higher.Priority == lower.Priority && higher.InsertionIndex < lower.InsertionIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CascadeDown(T node)
        {
            while (true)
            {
                int left = 2 * node.QueueIndex;
                // No children: the node is a leaf.
                if (left > _numNodes)
                    return;
                T first = _nodes[left];
                int right = left + 1;
                // The child that should come first is the one compared with the node.
                if (right <= _numNodes && HasHigherPriority(_nodes[right], first))
                    first = _nodes[right];
                if (!HasHigherPriority(first, node))
                    return;
                Swap(node, first);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resize(int maxNodes)
        {
            T[] newArray = new T[maxNodes + 1];
            // Copies slot 0 plus up to maxNodes nodes, so a size below Count would cut off the
            // rest.
            System.Array.Copy(_nodes, newArray, System.Math.Min(maxNodes, _numNodes) + 1);
            _nodes = newArray;
        }

        public T First
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The root; null when the queue is empty.
                return _nodes[1];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdatePriority(T node, double priority)
        {
            node.Priority = priority;
            OnNodeUpdated(node);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNodeUpdated(T node)
        {
            int parent = node.QueueIndex / 2;
            // The node moves in one direction only: up if it now beats its parent, otherwise down.
            if (parent >= 1 && HasHigherPriority(node, _nodes[parent]))
                CascadeUp(node);
            else
                CascadeDown(node);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(T node)
        {
            // The last node takes the removed one's place and then finds its own.
            if (node.QueueIndex == _numNodes)
            {
                // The last node just leaves; nothing needs reordering.
                _nodes[_numNodes--] = null;
                return;
            }
            T formerLast = _nodes[_numNodes];
            Swap(node, formerLast);
            _nodes[_numNodes--] = null;
            // The former last node may belong above or below the slot it was moved into.
            OnNodeUpdated(formerLast);
        }
    }
}
