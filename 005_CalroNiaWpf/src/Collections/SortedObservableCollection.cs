/*
 * An observable collection that keeps its items in the order of a comparer: every item added or
 * inserted goes to its sorted position, after items that compare equal. AddRange and RemoveRange
 * change one item at a time, so each change raises its own notification with the true position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CalroNia.Wpf.Collections
{
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IComparer<T> _comparer;

        public SortedObservableCollection(IComparer<T> comparer)
        {
            _comparer = comparer;
        }

        /// <summary>
        /// The capacity is only a size hint; ObservableCollection keeps no capacity of its own.
        /// </summary>
        public SortedObservableCollection(int capacity, IComparer<T> comparer) : this(comparer)
        {
        }

        public SortedObservableCollection(IEnumerable<T> items, IComparer<T> comparer) : this(comparer)
        {
            AddRange(items);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items) Add(item);
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (var item in new List<T>(items)) Remove(item);
        }

        /// <summary>
        /// The requested index is ignored: the item goes after the last item not greater than it.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            int low = 0, high = Count;
            while (low < high)
            {
                var middle = (low + high) / 2;
                if (_comparer.Compare(this[middle], item) <= 0) low = middle + 1;
                else high = middle;
            }
            base.InsertItem(low, item);
        }
    }
}
