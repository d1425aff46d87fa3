/*
 * Result columns of a query and their stores: the result columns, the sort-only columns, the list
 * of sorted columns in sort order, and the drill-down sub-queries. Stores report their changes to
 * the query (changing/changed events) and keep the sorted list in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using EasyData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Korzh.EasyQuery
{
    public interface IColumnDescriptor
    {
        string AttrId { get; }
        string Caption { get; }
        string FuncId { get; }
        EqExpression Expr { get; }
        SortDirection Sorting { get; }
    }

    /// <summary>
    /// Added and Removed come from inserting and removing items, Cleared from Clear, Reloaded from
    /// a batch ending in EndUpdate, and Changed from every other reported change, such as a moved,
    /// replaced or edited column.
    /// </summary>
    public enum ColumnChangeType { Added, Removed, Changed, Cleared, Reloaded }

    /// <summary>
    /// Raised before a column is added or removed, and only outside update mode; Clear and item
    /// replacement raise no changing event.
    /// </summary>
    public class QueryColumnChangingEventArgs : EventArgs
    {
        public QueryColumnChangingEventArgs(QueryColumn column, ColumnChangeType changeType) { Column = column; ChangeType = changeType; }
        public QueryColumn Column { get; }
        public ColumnChangeType ChangeType { get; }
    }

    /// <summary>
    /// Raised after a change; Column is null for Cleared and for the Reloaded that ends a batch.
    /// </summary>
    public class QueryColumnsChangeEventArgs : EventArgs
    {
        public QueryColumnsChangeEventArgs(QueryColumn column, ColumnChangeType changeType) { Column = column; ChangeType = changeType; }
        public QueryColumn Column { get; }
        public ColumnChangeType ChangeType { get; }
    }

    /// <summary>
    /// Carries the column whose sort direction changed, or the column moved within the sorted list.
    /// </summary>
    public class SortOrderChangedEventArgs : EventArgs
    {
        public SortOrderChangedEventArgs(QueryColumn column) { Column = column; }
        public QueryColumn Column { get; }
    }

    public delegate void ColumnsChangingEventHandler(object sender, QueryColumnChangingEventArgs e);
    public delegate void ColumnsChangedEventHandler(object sender, QueryColumnsChangeEventArgs e);
    public delegate void SortOrderChangedEventHandler(object sender, SortOrderChangedEventArgs e);

    public class QueryColumn
    {
        /// <summary>Position in the sort order; maintained by the query's sorted list.</summary>
        protected internal int _innerSortIndex = int.MaxValue;
        /// <summary>
        /// The caption exactly as set; ToJson writes only this, never the fallback text.
        /// </summary>
        private string _caption;
        private SortDirection _sorting = SortDirection.None;

        public string Id { get; set; }
        public DataModel Model { get; set; }
        private EqExpression _expr;
        /// <summary>A new expression, and each later change of it, is reported like other column changes.</summary>
        public EqExpression Expr {
            get => _expr;
            set {
                _expr = value;
                // The callback reads Parent when it runs, so it reports to whichever store holds
                // the column at that moment, and does nothing while the column is in no store.
                if (value != null) value.Owner = () => Parent?.NotifyChanged(this);
                // Setting the expression to null is reported as well.
                Parent?.NotifyChanged(this);
            }
        }

        /// <summary>The caption set, else the expression's text.</summary>
        public string Caption {
            get => string.IsNullOrEmpty(_caption) ? (Expr?.Text ?? "") : _caption;
            // Setting null or an empty string brings back the expression-text fallback.
            set { _caption = value; Parent?.NotifyChanged(this); }
        }

        public SortDirection Sorting {
            get => _sorting;
            set {
                // Assigning the current direction does nothing: no resync and no event.
                if (_sorting == value) return;
                // A column that starts sorting gets int.MaxValue, so when
                // SortedColumnList.EndUpdate orders by this index it lands after the columns that
                // already have an index.
                if (_sorting == SortDirection.None) _innerSortIndex = int.MaxValue;
                _sorting = value;
                // The sorted list is resynced before the sort-order event is raised; both steps
                // are skipped for a column in no query.
                ParentQuery?.ResyncSortingList(ParentQuery.SyncColSortOrder);
                ParentQuery?.InnerSortOrderChanged(new SortOrderChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Set by the store when the column is inserted or put in place of another, and cleared
        /// when it is removed, cleared or replaced.
        /// </summary>
        public QueryColumnStore Parent { get; internal set; }
        public Query ParentQuery => Parent?.Query;
        /// <summary>
        /// -1 while the column is in no store.
        /// </summary>
        public int Index => Parent?.IndexOf(this) ?? -1;
        public int SortIndex => _innerSortIndex;

        private bool _isEnabled = true;
        public bool IsEnabled { get => _isEnabled; set { _isEnabled = value; Parent?.NotifyChanged(this); } }
        public bool IsHidden { get; set; }
        public bool IsAggregate => Expr is AggrFuncExpr;
        public bool IsJustSorting => Parent?.IsJustSorting ?? false;
        public EntityAttr BaseAttr => Expr?.Attribute;

        /// <summary>
        /// Only values that differ from the defaults are written; for example, an enabled, visible,
        /// unsorted column with no caption gives just "id" and "expr".
        /// </summary>
        public JObject ToJson()
        {
            var obj = new JObject { ["id"] = Id };
            if (!string.IsNullOrEmpty(_caption)) obj["caption"] = _caption;
            if (Sorting != SortDirection.None) {
                obj["sort"] = (int)Sorting;
                obj["sortIndex"] = _innerSortIndex;
            }
            if (!IsEnabled) obj["enabled"] = false;
            if (IsHidden) obj["hidden"] = true;
            if (Expr != null) obj["expr"] = Expr.ToJson();
            return obj;
        }

        /// <summary>
        /// Missing keys restore the defaults, and the fields are written directly, so they raise no
        /// notifications; Model must be set first because the expression is parsed against it.
        /// </summary>
        public void LoadFromJson(JObject obj)
        {
            Id = (string)obj["id"];
            _caption = (string)obj["caption"];
            _sorting = (SortDirection)((int?)obj["sort"] ?? 0);
            _innerSortIndex = (int?)obj["sortIndex"] ?? int.MaxValue;
            _isEnabled = (bool?)obj["enabled"] ?? true;
            IsHidden = (bool?)obj["hidden"] ?? false;
            // The expression goes last through its setter, so the one notification it may raise
            // sees the other values already loaded.
            Expr = obj["expr"] is JObject e ? EqExpression.FromJson(Model, e) : null;
        }

        public override string ToString() => Caption;
    }

    /// <summary>
    /// Inserting, removing, clearing and replacing columns all go through the overrides below,
    /// which keep each column's Parent in step and report the change to the query.
    /// </summary>
    public class QueryColumnStore : Collection<QueryColumn>
    {
        /// <summary>
        /// Nesting depth of BeginUpdate calls; while it is above zero, changes only set
        /// _changedInUpdate.
        /// </summary>
        private int _updateCount;
        private bool _changedInUpdate;

        public QueryColumnStore(Query query, bool justSorting)
        {
            Query = query;
            IsJustSorting = justSorting;
        }

        public Query Query { get; }
        public bool IsJustSorting { get; }
        public bool HasAggregate => this.Any(c => c.IsAggregate && c.IsEnabled);

        public void BeginUpdate() => _updateCount++;

        /// <summary>
        /// Calls nest: after Begin, Begin, Add and End the count is 1 and nothing happens; the
        /// second End brings it to 0 and raises one Reloaded. An extra End at zero leaves the count
        /// at zero.
        /// </summary>
        public void EndUpdate()
        {
            if (_updateCount > 0) _updateCount--;
            // A batch with no changes ends without a resync or an event.
            if (_updateCount == 0 && _changedInUpdate) {
                _changedInUpdate = false;
                Query.ResyncSortingList(Query.SyncColSortOrder);
                Query.OnColumnsChanged(new QueryColumnsChangeEventArgs(null, ColumnChangeType.Reloaded));
            }
        }

        /// <summary>
        /// Outside update mode each change resyncs the sorted list and then raises ColumnsChanged.
        /// </summary>
        internal void NotifyChanged(QueryColumn column, ColumnChangeType changeType = ColumnChangeType.Changed)
        {
            if (_updateCount > 0) { _changedInUpdate = true; return; }
            Query.ResyncSortingList(Query.SyncColSortOrder);
            Query.OnColumnsChanged(new QueryColumnsChangeEventArgs(column, changeType));
        }

        public QueryColumn FindById(string id) => this.FirstOrDefault(c => c.Id == id);

        /// <summary>
        /// A null attrId matches the first column whose base attribute or its id is null.
        /// </summary>
        public QueryColumn FindByBaseAttrId(string attrId) => this.FirstOrDefault(c => c.BaseAttr?.Id == attrId);

        /// <summary>
        /// A column with no expression counts as a ghost; ghost is null when none is found.
        /// </summary>
        public bool ContainsGhosts(out QueryColumn ghost)
        {
            ghost = this.FirstOrDefault(c => c.Expr == null || (c.BaseAttr != null && c.BaseAttr.IsGhost));
            return ghost != null;
        }

        /// <summary>Re-reads each column's attribute from the current model (a missing one becomes a ghost).</summary>
        public void UpdateModel()
        {
            if (Count == 0 || Query.Model == null) return;
            foreach (var col in this) {
                col.Model = Query.Model;
                // Rebuilding the expression from its JSON binds it to the current model's
                // attributes; each assignment goes through the Expr setter and so reports a
                // change.
                if (col.Expr != null) col.Expr = EqExpression.FromJson(Query.Model, col.Expr.ToJson());
            }
        }

        /// <summary>A move past either end leaves the list as it is.</summary>
        public void Move(int oldIndex, int newIndex)
        {
            if (newIndex < 0 || newIndex >= Count) return;
            var item = this[oldIndex];
            // Working on Items directly skips RemoveItem and InsertItem, so Parent stays set, no
            // changing events are raised, and a single Changed is reported instead of a Removed
            // and an Added. An oldIndex out of range throws from the indexer.
            Items.RemoveAt(oldIndex);
            Items.Insert(newIndex, item);
            NotifyChanged(item);
        }

        /// <summary>Gives a column without an id one made from its attribute id (or "Column"), unique in the store.</summary>
        private void EnsureId(QueryColumn column)
        {
            // The column is already in the list when this runs, so a count of one is the column
            // itself.
            if (!string.IsNullOrEmpty(column.Id) && this.Count(c => c.Id == column.Id) <= 1) return;
            var baseId = column.BaseAttr?.Id ?? "Column";
            var id = baseId;
            // For example, with "Orders.Total" and "Orders.Total2" taken, a new column on that
            // attribute gets "Orders.Total3".
            for (int n = 2; this.Any(c => c != column && c.Id == id); n++) id = baseId + n;
            column.Id = id;
        }

        /// <summary>
        /// Parent and Model are set before the insert, so EnsureId and the change notification see
        /// them; ??= keeps a model the column already has.
        /// </summary>
        protected override void InsertItem(int index, QueryColumn item)
        {
            // No changing event is raised inside a batch.
            if (_updateCount == 0) Query.OnColumnsChanging(new QueryColumnChangingEventArgs(item, ColumnChangeType.Added));
            item.Parent = this;
            item.Model ??= Query.Model;
            base.InsertItem(index, item);
            EnsureId(item);
            NotifyChanged(item, ColumnChangeType.Added);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            // Parent is cleared only after removal; the Removed notification still carries the
            // column.
            if (_updateCount == 0) Query.OnColumnsChanging(new QueryColumnChangingEventArgs(item, ColumnChangeType.Removed));
            base.RemoveItem(index);
            item.Parent = null;
            NotifyChanged(item, ColumnChangeType.Removed);
        }

        /// <summary>
        /// Every column is detached and one Cleared is reported; inside a batch this only marks the
        /// batch as changed.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var c in this) c.Parent = null;
            base.ClearItems();
            NotifyChanged(null, ColumnChangeType.Cleared);
        }

        /// <summary>
        /// The replaced column is detached; no changing event is raised and the new column is
        /// reported as Changed.
        /// </summary>
        protected override void SetItem(int index, QueryColumn item)
        {
            this[index].Parent = null;
            item.Parent = this;
            base.SetItem(index, item);
            NotifyChanged(item);
        }

        #region JSON and XML
        public JArray ToJson() => new JArray(this.Select(c => c.ToJson()));

        /// <summary>
        /// Inside a batch, Clear and each Add only set the flag, so a load reports a single
        /// Reloaded.
        /// </summary>
        public void LoadFromJson(JArray array)
        {
            BeginUpdate();
            // EndUpdate runs in finally, so a bad element that throws after Clear still ends the
            // batch and reports Reloaded.
            try {
                Clear();
                foreach (JObject obj in array) {
                    // The model is set first because the column parses its expression against it.
                    var col = new QueryColumn { Model = Query.Model };
                    col.LoadFromJson(obj);
                    Add(col);
                }
            }
            finally { EndUpdate(); }
        }

        /// <summary>
        /// The whole array is built in memory before anything is written.
        /// </summary>
        public async Task WriteToJsonAsync(JsonWriter writer, CancellationToken ct = default)
            => await ToJson().WriteToAsync(writer, ct).ConfigureAwait(false);

        /// <summary>Reads the array the reader is on; the reader stays on its end.</summary>
        public async Task ReadFromJsonAsync(JsonReader reader, CancellationToken ct = default)
        {
            // The caller must position the reader on the array's start token.
            if (reader.TokenType != JsonToken.StartArray)
                throw new BadJsonFormatException(reader.Path);
            LoadFromJson((JArray)await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false));
        }

        /// <summary>Each column is an element holding its JSON form, so both formats carry the same data.</summary>
        public void SaveToXmlWriter(XmlWriter writer, string elementName)
        {
            writer.WriteStartElement(elementName);
            // The column's compact JSON becomes the element's text, which the writer escapes.
            foreach (var col in this)
                writer.WriteElementString("Column", col.ToJson().ToString(Newtonsoft.Json.Formatting.None));
            writer.WriteEndElement();
        }

        public void LoadFromXmlReader(XmlReader reader)
        {
            // The subtree reader keeps reading to the current element; only its "Column" children
            // are used, and the outer element's name is not checked.
            using var sub = reader.ReadSubtree();
            sub.MoveToContent();
            var el = XElement.Load(sub);
            LoadFromJson(new JArray(el.Elements("Column").Select(c => JObject.Parse(c.Value))));
        }
        #endregion
    }

    /// <summary>The columns that sort the result, in sort order.</summary>
    public class SortedColumnList : ObservableCollection<QueryColumn>
    {
        /// <summary>
        /// Nesting depth of BeginUpdate calls; the list is reordered only when it reaches zero.
        /// </summary>
        private int _updateCount;

        public SortedColumnList(Query query) { Query = query; }

        public Query Query { get; }

        public void BeginUpdate() => _updateCount++;

        /// <summary>Leaving update mode puts the list in the columns' sort order and renumbers it.</summary>
        public void EndUpdate()
        {
            // Unlike the column store's EndUpdate, this reorders even when nothing changed and
            // when the count is already zero.
            if (_updateCount > 0) _updateCount--;
            if (_updateCount > 0) return;
            // The ordering is stable: columns with equal indexes keep their present order. For
            // example, A(5), B(MaxValue) and C(1) become C, A, B, numbered 0, 1 and 2.
            var ordered = this.Select((c, i) => (c, i)).OrderBy(p => p.c._innerSortIndex).ThenBy(p => p.i).Select(p => p.c).ToList();
            for (int i = 0; i < ordered.Count; i++) {
                ordered[i]._innerSortIndex = i;
                int cur = IndexOf(ordered[i]);
                // base.MoveItem skips this class's override, so each step raises only the
                // collection's own Move notification and no sort-order event.
                if (cur != i) base.MoveItem(cur, i);
            }
        }

        /// <summary>A move past either end leaves the list as it is.</summary>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (newIndex < 0 || newIndex >= Count) return;
            base.MoveItem(oldIndex, newIndex);
            // After the move, indexes follow positions, so the sorted list and each column's
            // SortIndex agree.
            for (int i = 0; i < Count; i++) this[i]._innerSortIndex = i;
            // The event names the moved column at its new place.
            Query.InnerSortOrderChanged(new SortOrderChangedEventArgs(this[newIndex]));
        }
    }

    /// <summary>Drill-down sub-queries of a query.</summary>
    public class DrillDownStore : List<Query>
    {
        public DrillDownStore(Query query) { Query = query; }
        public Query Query { get; }

        /// <summary>
        /// Each drill-down query writes its own XML inside one DrillDowns element.
        /// </summary>
        public void SaveToXmlWriter(XmlWriter writer, BitOptions options)
        {
            writer.WriteStartElement("DrillDowns");
            foreach (var q in this) q.SaveToXmlWriter(writer, options);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The store is cleared before reading; only "Query" children are read, and the owning
        /// query's Model must be set.
        /// </summary>
        public void LoadFromXmlReader(XmlReader reader, BitOptions options)
        {
            Clear();
            using var sub = reader.ReadSubtree();
            sub.MoveToContent();
            var el = XElement.Load(sub);
            foreach (var qel in el.Elements("Query")) {
                // Each sub-query is made by the model with the owning query passed in, and is
                // flagged as a drill-down before it is loaded.
                var q = Query.Model.CreateQuery(Query);
                q.IsDrillDown = true;
                q.LoadFromXmlString(qel.ToString(), options);
                Add(q);
            }
        }

        /// <summary>
        /// Each query is streamed into the writer between the array's start and end tokens.
        /// </summary>
        public async Task WriteToJsonAsync(JsonWriter writer, BitOptions options, CancellationToken ct = default)
        {
            await writer.WriteStartArrayAsync(ct).ConfigureAwait(false);
            foreach (var q in this) await q.WriteToJsonAsync(writer, options, ct).ConfigureAwait(false);
            await writer.WriteEndArrayAsync(ct).ConfigureAwait(false);
        }

        public async Task ReadFromJsonAsync(JsonReader reader, BitOptions options, CancellationToken ct = default)
        {
            // The token is checked before Clear, so a reader on the wrong token leaves the present
            // drill-downs in place.
            if (reader.TokenType != JsonToken.StartArray)
                throw new BadJsonFormatException(reader.Path);
            Clear();
            var array = (JArray)await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false);
            foreach (JObject obj in array) {
                var q = Query.Model.CreateQuery(Query);
                q.IsDrillDown = true;
                await q.LoadFromJsonObjectAsync(obj, options, ct).ConfigureAwait(false);
                Add(q);
            }
        }
    }
}
