/*
 * A singly linked queue. Add appends a node at the tail while holding a lock, so adds from several
 * threads go into a single chain in some order.
 */
using System.Collections.Generic;
using System.Threading;

namespace Circuit
{
	public class Queue<T>
	{
		class Node
		{
			public Node Next;
			public T Value;
		}

		private readonly object _lock;
		private Node _head, _tail;
		private readonly AutoResetEvent _newNodeEvent;

		public Queue ()
		{
			_lock = new object ();
		}

		public void Add (T value)
		{
			lock (_lock) {
				if (_head == null) {
					_head = _tail = new Node () { Value = value };
				} else {
					_tail.Next = new Node () { Value = value };
					_tail = _tail.Next;
				}
			}
		}
	}
}
