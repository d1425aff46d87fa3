/*
 * Lets a batch of additions, removals or a full replacement raise one collection-changed event
 * instead of one per item. A shared flag silences the inherited per-item notifications during each
 * loop. Once the flag is cleared, each method raises Count and indexer property changes, then one
 * collection event, and these pass through the same filtering overrides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace CalroNia.Wpf.Collections
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// While true, the overrides drop all notifications, including those from Add, Remove and
        /// Clear.
        /// </summary>
        private bool _suppressNotification = false;
        const string CountString = "Count";
        const string IndexerName = "Item[]";

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                base.OnPropertyChanged(e);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            this.CheckReentrancy();

            if (items == null) throw new ArgumentNullException(nameof(items));

            // Materialized once so a lazy sequence is enumerated a single time; empty input
            // returns without raising anything.
            var data = items.ToList();
            if (data.Count == 0)
            {
                return;
            }

            _suppressNotification = true;
            // Start index for a single-item Add event: with 3 existing items and 1 added, the event
            // reports it at index 3. Several items raise a Reset.
            var previousCount = this.Count;
            foreach (var i in data) this.Add(i);
            _suppressNotification = false;

            //notify of change
            this.OnPropertyChanged(new PropertyChangedEventArgs(CountString));
            this.OnPropertyChanged(new PropertyChangedEventArgs(IndexerName));
            this.OnCollectionChanged(data.Count == 1
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, data[0], previousCount)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Replace(IEnumerable<T> items)
        {
            this.CheckReentrancy();

            if (items == null) throw new ArgumentNullException(nameof(items));

            // Unlike the other methods there is no empty check, so empty input clears the list and
            // still raises a Reset.
            var rangeList = items.ToList();
            _suppressNotification = true;
            this.Clear();
            foreach (var i in rangeList) this.Add(i);
            _suppressNotification = false;

            this.OnPropertyChanged(new PropertyChangedEventArgs(CountString));
            this.OnPropertyChanged(new PropertyChangedEventArgs(IndexerName));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            this.CheckReentrancy();
        
            if (items == null) throw new ArgumentNullException(nameof(items));

            var data = items.ToList();

            if (data.Count == 0)
            {
                return;
            }

            _suppressNotification = true;
            // Absent items are skipped; Reset is raised because removed positions need not be
            // contiguous.
            foreach (var i in data) this.Remove(i);
            _suppressNotification = false;
            this.OnPropertyChanged(new PropertyChangedEventArgs(CountString));
            this.OnPropertyChanged(new PropertyChangedEventArgs(IndexerName));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
