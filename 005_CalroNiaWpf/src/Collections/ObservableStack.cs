/*
 * A Stack that raises collection and Count change notifications from its hiding Push, Pop,
 * PushRange and Clear. It can cap its size at MaxSize by discarding the oldest items; 0 or a
 * negative value means no limit. These members hide the Stack methods rather than override them,
 * so calls made through a Stack<T> reference change the stack without any notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace CalroNia.Wpf.Collections
{
    public class ObservableStack<T> : Stack<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private int _maxSize;

        public ObservableStack()
        {
        }

        /// <summary>
        /// Pushes in enumeration order, so the last item of collection ends up on top.
        /// </summary>
        public ObservableStack(IEnumerable<T> collection)
        {
            foreach (var item in collection) base.Push(item);

            OnPropertyChanged("Count");
        }

        /// <summary>
        /// Setting the limit trims at once, without any notification; lowering it to 2 on a stack
        /// of 5 keeps the two most recent items.
        /// </summary>
        public int MaxSize
        {
            get => _maxSize;
            set
            {
                _maxSize = value;
                CheckSize();
            }
        }

        public new virtual void Clear()
        {
            base.Clear();

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnPropertyChanged("Count");
        }

        public new virtual T Pop()
        {
            var result = base.Pop();

            // The Remove event carries the popped item but no index.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, result));
            OnPropertyChanged("Count");

            return result;
        }

        public new virtual void Push(T item)
        {
            base.Push(item);
            // Trimming happens before the Add event, and the dropped older items are never
            // reported to listeners.
            CheckSize();

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            OnPropertyChanged("Count");
        }

        /// <summary>
        /// Pushes in enumeration order, then raises one Add whose single changed item is the whole
        /// sequence object, not its individual elements.
        /// </summary>
        public virtual void PushRange(IEnumerable<T> items)
        {
            items.ForEach(x => base.Push(x));
            CheckSize();

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (object)items));
            OnPropertyChanged("Count");
        }

        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// ToArray lists the stack top to bottom before Clear, so Take keeps the MaxSize newest
        /// items and Reverse puts the oldest of them first for pushing back. Example: MaxSize 3
        /// with 1..4 pushed gives {4,3,2,1}, then {4,3,2}, then {2,3,4}, leaving 4 on top and 1
        /// gone.
        /// </summary>
        private void CheckSize()
        {
            if (MaxSize > 0 && Count > MaxSize)
            {
                var result = this.ToArray().Take(MaxSize).Reverse();
                base.Clear();
                result.ForEach(x => base.Push(x));
            }
        }
    }
}
