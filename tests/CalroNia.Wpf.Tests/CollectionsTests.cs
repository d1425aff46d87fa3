/*
 * Checks the app's observable collections through their public behaviour: how many change events a
 * batch raises, how a size-capped stack drops its oldest items, how a composite view merges its
 * own items with a source collection, and how a sorted collection places items whichever method or
 * index adds them. Each test builds a fresh collection, records events where the count matters,
 * and asserts the resulting order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CalroNia.Wpf.Collections;
using Xunit;

namespace CalroNia.Wpf.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void RangeObservableCollection_RaisesOneEventPerBatch()
        {
            var list = new RangeObservableCollection<int> { 1 };
            var events = new List<NotifyCollectionChangedEventArgs>();
            list.CollectionChanged += (s, e) => events.Add(e);

            list.AddRange(new[] { 2, 3 });
            // Of these three batch calls only the first and third change the list (9 is not in
            // it), and the assertions below expect just two events, both Reset rather than
            // per-item Add or Remove.
            list.AddRange(new int[0]);
            list.RemoveRange(new[] { 1, 9 });

            Assert.Equal(new[] { 2, 3 }, list);
            Assert.Equal(2, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Reset, events[0].Action);
            Assert.Equal(NotifyCollectionChangedAction.Reset, events[1].Action);
        }

        [Fact]
        public void ObservableStack_MaxSizeKeepsNewest()
        {
            var stack = new ObservableStack<int> { MaxSize = 3 };
            var events = 0;
            stack.CollectionChanged += (s, e) => events++;

            stack.PushRange(new[] { 1, 2, 3 });
            stack.Push(4);

            // With MaxSize 3, pushing 4 onto 3, 2, 1 drops the oldest item, 1, and enumeration
            // runs from the top, newest first.
            Assert.Equal(new[] { 4, 3, 2 }, stack.ToArray());
            Assert.Equal(4, stack.Pop());
            // The test expects three events in all for the range push, the single push with its
            // trim, and the pop.
            Assert.Equal(3, events);
        }

        /// <summary>
        /// Element type for the composite test; each instance is only a distinct reference, and its
        /// PropertyChanged event is never raised.
        /// </summary>
        public class Item : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
        }

        [Fact]
        public void CompositeObservableCollection_RebuildsOnSourceChange()
        {
            var a = new Item(); var b = new Item(); var c = new Item();
            var source = new ObservableCollection<Item> { a };
            var composite = new CompositeObservableCollection<Item>(source);

            composite.Add(b);
            source.Add(c);

            // The composite's own item b is expected ahead of the source's a and c, and c shows up
            // after being added to the source alone, with no call on the composite.
            Assert.Equal(new[] { b, a, c }, composite);
            // An item that comes from the source cannot be removed through the composite; the test
            // expects InvalidOperationException.
            Assert.Throws<System.InvalidOperationException>(() => composite.Remove(a));
        }

        [Fact]
        public void SortedObservableCollection_InsertsInComparerOrder()
        {
            var list = new SortedObservableCollection<string>(new[] { "b", "d" }, Comparer<string>.Create((x, y) => x[0].CompareTo(y[0])));

            list.Add("c");
            list.Insert(0, "e");
            list.AddRange(new[] { "a", "b2" });

            // Insert(0, "e") still ends up last, so comparer order wins over the given index; "b2"
            // ties with "b" because the comparer looks only at the first character, and it is
            // expected after "b".
            Assert.Equal(new[] { "a", "b", "b2", "c", "d", "e" }, list);
        }
    }
}
