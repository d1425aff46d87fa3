/*
 * A queue that hands out its values highest priority first (a binary max-heap); values of equal
 * priority leave in no fixed order.
 */
using System;
using System.Collections.Generic;

namespace CalroNia.Wpf.Collections
{
    public class PriorityQueue<TPriority, TValue>
    {
        /// <summary>
        /// The heap is stored as a flat list. The children of index i are at 2i+1 and 2i+2, and its
        /// parent is at (i-1)/2. Every parent's priority is at least that of its children, so the
        /// highest priority is always at index 0.
        /// </summary>
        private readonly List<KeyValuePair<TPriority, TValue>> _heap = new List<KeyValuePair<TPriority, TValue>>();
        private readonly IComparer<TPriority> _comparer;

        public PriorityQueue(IComparer<TPriority> comparer = null)
        {
            // A null comparer falls back to the default comparer for TPriority.
            _comparer = comparer ?? Comparer<TPriority>.Default;
        }

        public int Count => _heap.Count;

        /// <summary>
        /// The new item is appended and then swapped upward while it is strictly greater than its
        /// parent. An equal priority stops the climb.
        /// </summary>
        public void Enqueue(TPriority priority, TValue value)
        {
            _heap.Add(new KeyValuePair<TPriority, TValue>(priority, value));
            int i = _heap.Count - 1;
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (_comparer.Compare(_heap[i].Key, _heap[parent].Key) <= 0)
                    break;
                Swap(i, parent);
                i = parent;
            }
        }

        /// <summary>
        /// Takes the root, moves the last item to index 0, then swaps it down with its larger child
        /// until neither child is greater. With one item, last is 0, so the list becomes empty and
        /// the loop exits at once.
        /// </summary>
        public TValue Dequeue()
        {
            if (_heap.Count == 0)
                throw new InvalidOperationException("The queue is empty.");
            TValue top = _heap[0].Value;
            int last = _heap.Count - 1;
            _heap[0] = _heap[last];
            _heap.RemoveAt(last);
            int i = 0;
            while (true)
            {
                int left = 2 * i + 1, right = left + 1, largest = i;
                if (left < _heap.Count && _comparer.Compare(_heap[left].Key, _heap[largest].Key) > 0)
                    largest = left;
                if (right < _heap.Count && _comparer.Compare(_heap[right].Key, _heap[largest].Key) > 0)
                    largest = right;
                if (largest == i)
                    break;
                Swap(i, largest);
                i = largest;
            }
            return top;
        }

        private void Swap(int a, int b)
        {
            var t = _heap[a];
            _heap[a] = _heap[b];
            _heap[b] = t;
        }
    }
}
