/*
 * Keeps databases in most-recent-first order and reports each insertion, move and removal through
 * CollectionChanged. Add either moves an existing entry to the front or inserts a new one there.
 * Once fifteen entries of the same Type are kept, the oldest of that Type is dropped to make room.
 */
using iSiMAN5.Data.Databases;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace iSiMAN5.App.Model.Settings
{
    public class DatabaseHistory : ICollection<IDatabase>, INotifyCollectionChanged
    {
        readonly List<IDatabase> _list = new List<IDatabase>();

        #region ICollectionChanged

        public int Count => _list.Count;
        public bool IsReadOnly => false;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        protected virtual void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        public void Add(IDatabase item)
        {
            // Contains and IndexOf use the database's Equals. An equal entry is moved to index 0,
            // and the events report this as a Remove of old at its index, then an Add of item at 0.
            if (Contains(item))
            {
                var index = _list.IndexOf(item);
                var old = _list[index];
                _list.RemoveAt(index);
                RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, old, index));
                _list.Insert(0, item);
                var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, 0);
                RaiseCollectionChanged(args);
                return;
            }
            else
            {
                // The limit applies per Type. New entries always go to the front, so the last
                // match is the oldest of that Type. Removing it raises its own Remove event before
                // the Add event.
                if (15 == this.Count(x => x.Type == item.Type))
                    Remove(this.Last(x => x.Type == item.Type));
                _list.Insert(0, item);
                var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item);
                RaiseCollectionChanged(args);
            }
        }

        public void Clear()
        {
            // Count is read before clearing, so Reset is raised only when something was actually
            // removed.
            var rec = Count > 0;
            _list.Clear();
            if (rec)
            {
                var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                RaiseCollectionChanged(args);
            }
        }

        public bool Contains(IDatabase item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(IDatabase[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<IDatabase> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public bool Remove(IDatabase item)
        {
            var ret = _list.Remove(item);
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item);
            RaiseCollectionChanged(args);
            return ret;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Reverses in place without raising CollectionChanged, so bound views are not told about
        /// the new order.
        /// </summary>
        public void Reverse()
        {
            _list.Reverse();
        }
        #endregion
    }
}
