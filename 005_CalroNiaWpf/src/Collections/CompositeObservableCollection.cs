/*
 * Presents several source sequences, plus items added directly, as one flat list for binding. The
 * flat list _list is a snapshot: Rebuild fills it with the directly added items first, then each
 * source in the order it was registered, and raises Reset and a Count change. A CollectionChanged
 * from any source that implements INotifyCollectionChanged triggers a full Rebuild. Sources
 * without that interface are read only when something else rebuilds. Add appends and raises a
 * single Add, while Insert, Remove, RemoveAt and the indexer setter throw.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;

namespace CalroNia.Wpf.Collections
{
    public class CompositeObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
        where T : class, INotifyPropertyChanged
    {
        private List<T> _list;
        /// <summary>
        /// Items added through Add; they always come before the source items after a Rebuild.
        /// </summary>
        private List<T> _individualList = new List<T>();
        private List<IEnumerable<T>> _collections = new List<IEnumerable<T>>();

        /// <summary>
        /// Starts with no sources; capacity only presizes the flat list.
        /// </summary>
        public CompositeObservableCollection(Int32 capacity = 4)
        {
            _list = new List<T>(capacity);
        }

        /// <summary>
        /// Subscribes to each notifying source, then builds the flat list once.
        /// </summary>
        public CompositeObservableCollection(params IEnumerable<T>[] collections)
        {
            _list = new List<T>();
            foreach (var c in collections)
            {
                _collections.Add(c);
                var incc = c as INotifyCollectionChanged;
                if (incc != null)
                {
                    incc.CollectionChanged += this.HandleCollectionChanged;
                }
            }
            this.Rebuild();
        }

        /// <summary>
        /// Registering the same source twice subscribes twice and lists its items twice.
        /// </summary>
        public void AddCollection(IEnumerable<T> collection)
        {
            _collections.Add(collection);
            var incc = collection as INotifyCollectionChanged;
            if (incc != null)
            {
                incc.CollectionChanged += HandleCollectionChanged;
            }
            this.Rebuild();
        }

        private void Rebuild()
        {
            _list.Clear();
            _list.AddRange(_individualList);
            foreach (var l in _collections)
            {
                _list.AddRange(l);
            }
            this.CollectionChanged_Reset();
            this.OnPropertyChanged("Count");
        }

        /// <summary>
        /// Clears only the flat snapshot. The added items and the sources stay, so the next source
        /// change or AddCollection brings every item back.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
            this.CollectionChanged_Reset();
            this.OnPropertyChanged("Count");
        }
        /// <summary>
        /// The item goes at the end of the flat list, but the next Rebuild moves it into the front
        /// block with the other added items, so indexes can shift on any source change.
        /// </summary>
        public void Add(T item)
        {
            var index = _list.Count;
            _individualList.Add(item);
            _list.Insert(index, item);
            this.CollectionChanged_Added(item, index);
            this.OnPropertyChanged("Count");
        }

        public void Insert(int index, T item)
        {
            throw new InvalidOperationException("This operation is not supported in CompositeObservableCollection.");
        }

        public bool Remove(T item)
        {
            throw new InvalidOperationException("This operation is not supported in CompositeObservableCollection.");
        }

        public void RemoveAt(int index)
        {
            throw new InvalidOperationException("This operation is not supported in CompositeObservableCollection.");
        }

        /// <summary>
        /// Reads from the snapshot; writing through the indexer throws.
        /// </summary>
        public T this[int index]
        {
            get { return _list[index]; }
            set { throw new InvalidOperationException("This operation is not supported in CompositeObservableCollection."); }
        }

        public int IndexOf(T item)
        {
            return _list.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return this.IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public Int32 Count
        {
            get { return _list.Count; }
        }

        public Boolean IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void CollectionChanged_Reset()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void CollectionChanged_Added(T item, Int32 index)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        /// <summary>
        /// Any action in any source, even a single Add or a Move, rebuilds the whole list and
        /// reaches listeners as Reset.
        /// </summary>
        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }
    }

}
