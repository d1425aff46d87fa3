// Stand-in for Syncfusion.Data.WPF (package not served: paid licence). A plain collection view over
// the grid's source: records in source order, sorted by the sort descriptions (with the sort
// comparers named for a property); grouping and filtering are not done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Syncfusion.Data
{
    public enum DataReflectionMode { Default, Value, Display }

    public interface ISortDirection
    {
        ListSortDirection SortDirection { get; set; }
    }

    public class SortComparer
    {
        public string PropertyName { get; set; }
        public IComparer<object> Comparer { get; set; }
    }

    public class SortComparers : ObservableCollection<SortComparer> { }

    public class ColumnGroupDescription : GroupDescription
    {
        public ColumnGroupDescription() { }
        public ColumnGroupDescription(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override object GroupNameFromItem(object item, int level, CultureInfo culture) => PropertyValueReader.GetValue(item, PropertyName);
    }

    public abstract class NodeEntry { }

    public class RecordEntry : NodeEntry
    {
        public RecordEntry(object data) { Data = data; }
        public object Data { get; }
    }

    public class Group : NodeEntry
    {
        public object Key { get; set; }
        public List<NodeEntry> DisplayElements { get; } = new List<NodeEntry>();
    }

    public class RecordsList : ObservableCollection<RecordEntry>
    {
        /// <summary>Position of the record holding <paramref name="data"/>, -1 if none does.</summary>
        public int IndexOfRecord(object data)
        {
            for (int i = 0; i < Count; i++)
                if (Equals(this[i].Data, data)) return i;
            return -1;
        }
    }

    public interface ICollectionViewAdv : ICollectionView
    {
        RecordsList Records { get; }
        Group TopLevelGroup { get; }
        SortComparers SortComparers { get; }
        bool IsEditingItem { get; }
        RecordEntry GetRecordAt(int index);
        event PropertyChangedEventHandler RecordPropertyChanged;
    }

    /// <summary>A view over an enumerable source that the grid shows.</summary>
    public class CollectionViewAdv : ICollectionViewAdv
    {
        readonly IEnumerable _source;
        int _deferLevel;

        public CollectionViewAdv(IEnumerable source)
        {
            _source = source ?? new object[0];
            if (_source is INotifyCollectionChanged changing) changing.CollectionChanged += (s, e) => Refresh();
            ((INotifyCollectionChanged)SortDescriptions).CollectionChanged += (s, e) => Refresh();
            SortComparers.CollectionChanged += (s, e) => Refresh();
            Refresh();
        }

        public RecordsList Records { get; } = new RecordsList();
        /// <summary>
        /// TopLevelGroup and Groups are always null, CanGroup is false, and nothing here reads
        /// GroupDescriptions, so records are never grouped. Syncfusion's view builds a group tree
        /// under TopLevelGroup once group descriptions are set.
        /// </summary>
        public Group TopLevelGroup => null;
        public SortComparers SortComparers { get; } = new SortComparers();
        public bool IsEditingItem { get; set; }
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
        public IEnumerable SourceCollection => _source;
        public Predicate<object> Filter { get; set; }
        public bool CanFilter => true;
        public SortDescriptionCollection SortDescriptions { get; } = new SortDescriptionCollection();
        public bool CanSort => true;
        public bool CanGroup => false;
        public ObservableCollection<GroupDescription> GroupDescriptions { get; } = new ObservableCollection<GroupDescription>();
        public ReadOnlyObservableCollection<object> Groups => null;
        public bool IsEmpty => Records.Count == 0;
        public object CurrentItem => CurrentPosition >= 0 && CurrentPosition < Records.Count ? Records[CurrentPosition].Data : null;
        public int CurrentPosition { get; private set; } = -1;
        public bool IsCurrentAfterLast => CurrentPosition >= Records.Count;
        public bool IsCurrentBeforeFirst => CurrentPosition < 0;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event CurrentChangingEventHandler CurrentChanging;
        public event EventHandler CurrentChanged;
        public event PropertyChangedEventHandler RecordPropertyChanged;

        public RecordEntry GetRecordAt(int index) => index >= 0 && index < Records.Count ? Records[index] : null;

        public bool Contains(object item) => Records.IndexOfRecord(item) >= 0;

        public void Refresh()
        {
            if (_deferLevel > 0) return;
            foreach (var record in Records)
                if (record.Data is INotifyPropertyChanged n) n.PropertyChanged -= OnRecordPropertyChanged;
            Records.Clear();
            var items = _source.Cast<object>().Where(x => Filter == null || Filter(x));
            foreach (var item in Sort(items))
            {
                Records.Add(new RecordEntry(item));
                if (item is INotifyPropertyChanged n) n.PropertyChanged += OnRecordPropertyChanged;
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        IEnumerable<object> Sort(IEnumerable<object> items)
        {
            IOrderedEnumerable<object> ordered = null;
            foreach (var sort in SortDescriptions)
            {
                var comparer = SortComparers.FirstOrDefault(c => c.PropertyName == sort.PropertyName)?.Comparer;
                if (comparer is ISortDirection directed) directed.SortDirection = sort.Direction;
                Func<object, object> key = comparer != null ? (Func<object, object>)(x => x) : x => PropertyValueReader.GetValue(x, sort.PropertyName);
                comparer = comparer ?? Comparer<object>.Default;
                bool desc = sort.Direction == ListSortDirection.Descending && !(comparer is ISortDirection);
                ordered = ordered == null
                    ? (desc ? items.OrderByDescending(key, comparer) : items.OrderBy(key, comparer))
                    : (desc ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
            }
            return (IEnumerable<object>)ordered ?? items;
        }

        void OnRecordPropertyChanged(object sender, PropertyChangedEventArgs e) => RecordPropertyChanged?.Invoke(sender, e);

        public IDisposable DeferRefresh()
        {
            _deferLevel++;
            return new Deferral(() => { _deferLevel--; Refresh(); });
        }

        public bool MoveCurrentTo(object item) => MoveCurrentToPosition(Records.IndexOfRecord(item));
        public bool MoveCurrentToFirst() => MoveCurrentToPosition(0);
        public bool MoveCurrentToLast() => MoveCurrentToPosition(Records.Count - 1);
        public bool MoveCurrentToNext() => MoveCurrentToPosition(CurrentPosition + 1);
        public bool MoveCurrentToPrevious() => MoveCurrentToPosition(CurrentPosition - 1);

        public bool MoveCurrentToPosition(int position)
        {
            CurrentChanging?.Invoke(this, new CurrentChangingEventArgs(false));
            CurrentPosition = position;
            CurrentChanged?.Invoke(this, EventArgs.Empty);
            return CurrentItem != null;
        }

        public IEnumerator GetEnumerator() => Records.Select(r => r.Data).GetEnumerator();

        class Deferral : IDisposable
        {
            readonly Action _done;
            public Deferral(Action done) { _done = done; }
            public void Dispose() => _done();
        }
    }

    /// <summary>Reads a dotted property path (with "Name[key]" indexers) from an object.</summary>
    public static class PropertyValueReader
    {
        public static object GetValue(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path)) return item;
            foreach (var part in path.Split('.'))
            {
                if (item == null) return null;
                var name = part;
                string index = null;
                int open = part.IndexOf('[');
                if (open >= 0)
                {
                    name = part.Substring(0, open);
                    index = part.Substring(open + 1, part.IndexOf(']') - open - 1);
                }
                if (name.Length > 0) item = GetMember(item, name);
                if (index != null && item is IDictionary dict) item = dict.Contains(index) ? dict[index] : null;
                else if (index != null && item is IList list && int.TryParse(index, out var i)) item = i < list.Count ? list[i] : null;
            }
            return item;
        }

        static object GetMember(object item, string name)
        {
            switch (item)
            {
                case System.Data.DataRowView row: return row.Row.Table.Columns.Contains(name) ? row[name] : null;
                case IDictionary<string, object> dyn: return dyn.TryGetValue(name, out var v) ? v : null;
            }
            var property = item.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            return property?.GetValue(item);
        }
    }
}

namespace Syncfusion.Dynamic
{
    /// <summary>Reads members of dynamic (dictionary-backed) records.</summary>
    public class DynamicHelper
    {
        public bool CheckIsDynamicObject(Type type) =>
            typeof(System.Dynamic.IDynamicMetaObjectProvider).IsAssignableFrom(type) || typeof(IDictionary<string, object>).IsAssignableFrom(type);

        public object GetValue(object record, string member) => Syncfusion.Data.PropertyValueReader.GetValue(record, member);
    }
}
