/*
 * Holds one query over a data model. Its parts are a root condition group created on first use, a
 * store of result columns, a second store of columns used only for sorting, a derived list of
 * sorted columns, silent extra conditions, aggregation settings read from the inner data bag, and
 * drill-down sub-queries. Factory methods build columns, conditions and expressions from attribute
 * and operator ids looked up in the model, and subclasses can override each of them. Changes from
 * the column stores, the conditions and the model come back through the On… methods, which raise
 * events through a captured synchronization context and pass condition changes up to a parent
 * query. XML and JSON loading wraps the affected stores in BeginUpdate/EndUpdate, clears them and
 * then reads element by element or property by property; the synchronous JSON methods block on
 * their async counterparts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Korzh.EasyQuery
{
    /// <summary>
    /// A query is tied to one DataModel at a time. Assigning a different model clears the columns
    /// and conditions and moves the ModelChanged subscription to the new model.
    /// </summary>
    public class Query
    {
        /// <summary>
        /// Stays null until Root is first read, which creates it through CreateRootCondition. Code
        /// in this class reads Root, not this field, so the group always exists when used.
        /// </summary>
        protected Condition _rootGroup = null;
        /// <summary>
        /// Assigned only inside SetModel. The Model setter unsubscribes from the previous model
        /// before calling SetModel, so only one model's ModelChanged points at this query.
        /// </summary>
        private DataModel _model = null;
        /// <summary>
        /// If this holds XML when a model is set, SetModel loads it with all read options and then
        /// resets it to null. Query XML can therefore wait until a model is available to resolve
        /// its attributes.
        /// </summary>
        protected string serializationQueryXml = null;

        /// <summary>
        /// Filled in the constructor from TextResources.GetTexts(null). CheckDataModel uses it to
        /// build its error message from the "errDataModel" key.
        /// </summary>
        public readonly Korzh.Utils.TextStorage Texts = null;

        /// <summary>
        /// Cache behind the Aggregation property. It is built on first read and never reset in this
        /// class.
        /// </summary>
        private EasyData.Aggregation.AggregationSettings _aggregateSettings = null;

        /// <summary>
        /// Created on first read of ExtraConditions as a silent group. Clear and the loaders leave
        /// it untouched, except for the "extraConds" JSON property.
        /// </summary>
        private Condition _extraConditions = null;
        /// <summary>
        /// Copied from the model in SetModel. The "modelId" JSON property overwrites it before the
        /// model is resolved, so when no ModelResolver is set it can differ from Model.Id.
        /// </summary>
        private string _modelId;

        /// <summary>
        /// A single converter shared by all instances. JsonStringToDynamic passes it so that nested
        /// JSON objects in the data bags come back as ExpandoObject instances.
        /// </summary>
        private static Newtonsoft.Json.JsonConverter _expandoObjectConverter = new Newtonsoft.Json.Converters.ExpandoObjectConverter();

        /// <summary>
        /// Sub-queries added by AddDrillDown. They are written to XML and to JSON ("dds") only when
        /// the store is not empty.
        /// </summary>
        public readonly DrillDownStore DrillDowns;

        /// <summary>
        /// Runs once per process, before the first Query is created or a static member is used. It
        /// registers the basic expression creator with EqExpression so that expressions can be
        /// built from ids before any query loads.
        /// </summary>
        static Query()
        {
            EqExpression.RegisterCreator(new BasicExpressionsCreator());
        }

        /// <summary>
        /// Chains to the main constructor with no parent. The query is top level and IsDrillDown
        /// stays false.
        /// </summary>
        public Query(DataModel model)
            : this(model, null) { }

        /// <summary>
        /// A free-form bag. XML stores it as JSON text inside an ExtraData element and JSON stores
        /// it as an object under "extraData"; loading replaces the whole object rather than merging
        /// into it.
        /// </summary>
        public dynamic ExtraData { get; private set; } = new ExpandoObject();
        /// <summary>
        /// Stored the same way as ExtraData, under "InnerData"/"innerData". Its "aggr" member is
        /// the source of the Aggregation settings.
        /// </summary>
        public dynamic InnerData { get; private set; } = new ExpandoObject();

        /// <summary>
        /// Semicolon-separated list (string) of special column names (such as WKT for SQLGeography) to be fetched along with others 
        /// </summary>
        public string ExtraColumns { get; set; } = "";

        /// <summary>
        /// Starts empty to match the DefaultValue attribute. Both savers write it every time, even
        /// when empty.
        /// </summary>
        [DefaultValue("")]
        public string Name { get; set; } = "";

        /// <summary>
        /// Set from the "locale" JSON property when loading.
        /// </summary>
        public string LocaleId { get; set; } = "en-US";

        /// <summary>
        /// Used by every load overload that takes no options argument.
        /// </summary>
        protected EasyData.BitOptions DefaultReadOptions = QueryReadWriteOptions.All;
        /// <summary>
        /// Used by every save overload that takes no options argument. The raw mask is cast to
        /// BitOptions, so the QueryReadWriteOptions flag values decide which parts it selects.
        /// </summary>
        protected EasyData.BitOptions DefaultWriteOptions = (EasyData.BitOptions)7ul;

        /// <summary>
        /// Captured from the thread that constructs the query. When it is not null, every event is
        /// posted to it and runs later on that context instead of inside the triggering call. When
        /// it is null, for example when the query is built on a thread-pool thread, events fire
        /// synchronously.
        /// </summary>
        internal SynchronizationContext MainSyncContext { get; set; } = SynchronizationContext.Current;

        /// <summary>
        /// SetModel runs first, before the column stores exist, which is why SetModel uses
        /// null-conditional calls on them. SetModel is virtual, so a subclass override runs before
        /// that subclass's own constructor body. Id gets a fresh GUID string, so a new query always
        /// has a non-empty id until a load overwrites it.
        /// </summary>
        public Query(DataModel model, Query parentQuery)
        {
            SetModel(model);
            Texts = TextResources.GetTexts(null);
            Parent = parentQuery;
            Id = Guid.NewGuid().ToString();
            SortedColumns = new SortedColumnList(this);
            // Columns and JustSortedColumns differ here only in the flag passed; both are owned by
            // this query.
            Columns = new QueryColumnStore(this, false);
            JustSortedColumns = new QueryColumnStore(this, true);
            DrillDowns = new DrillDownStore(this);
        }

        /// <summary>
        /// If true, order of sorting columns will be changed based on order of columns in Columns collection. (default is 'false')
        /// </summary>
        public bool SyncColSortOrder { get; set; }

        /// <summary>
        /// Normally is called from SortedColumnList
        /// </summary>
        internal void InnerSortOrderChanged(SortOrderChangedEventArgs e) {
            // Passes the sort change to the virtual hook so that subclasses can react before or
            // instead of the event.
            OnSortOrderChanged(e);
        }
        protected virtual void OnSortOrderChanged(SortOrderChangedEventArgs e) {
            // SortedColumnList triggers this path. The event carries the query as sender.
            TryRunWithMainSyncContext(() => SortOrderChanged?.Invoke(this, e));
        }

        public event SortOrderChangedEventHandler SortOrderChanged;
        public event ColumnsChangingEventHandler ColumnsChanging;

        //this method is to be called from QueryColumnStore class
        protected internal void OnColumnsChanging(QueryColumnChangingEventArgs e) {
            // The outer null check avoids posting an empty callback when nobody listens. The inner
            // ?. repeats the check because a handler can be removed before a posted action runs.
            if (ColumnsChanging != null)
                TryRunWithMainSyncContext(() => ColumnsChanging?.Invoke(this, e));
        }

        public event ColumnsChangedEventHandler ColumnsChanged;

        //this method is to be called from QueryColumnStore class
        protected internal void OnColumnsChanged(QueryColumnsChangeEventArgs e) {
            // Unlike the other events, the sender here is the Columns store, not the query.
            if (ColumnsChanged != null)
                TryRunWithMainSyncContext(() => ColumnsChanged?.Invoke(Columns, e));
        }

        /// <summary>
        /// List of sorted columns - this list is for the internal use of the query.
        /// </summary>
        public SortedColumnList SortedColumns { get; protected set; }

        /// <summary>
        /// Holds columns that take part in sorting without being result columns. ResyncSortingList
        /// places them ahead of the sorted result columns.
        /// </summary>
        public QueryColumnStore JustSortedColumns { get; protected set; }

        /// <summary>
        /// The result columns. Adding or removing through this store raises
        /// ColumnsChanging/ColumnsChanged via the methods above.
        /// </summary>
        public QueryColumnStore Columns { get; protected set; }


        /// <summary>
        /// Set once in the constructor. It is non-null for sub-queries and drill-downs, and
        /// OnConditionsChanged reports to it.
        /// </summary>
        public Query Parent { get; private set; }

        public virtual Entity GetParentQueryRootEntity()
        {
            // The parent query's root entity; an empty entity when there is no parent.
            return Parent?.Model?.EntityRoot ?? new Entity(Model, null);
        }

        [Obsolete("Use CreateColumn(ColumnDescriptor desc) version")]
        public virtual QueryColumn CreateColumn(EqExpression expr = null, string caption = null, EasyData.SortDirection sortDirection = EasyData.SortDirection.None)
        {
            // Obsolete path. Caption is assigned only when given, so the default caption set by
            // CreateColumnCore stays otherwise; expr may be null, which leaves a column with no
            // expression.
            var result = CreateColumnCore();
            result.Model = Model;
            result.Expr = expr;
            if (caption != null) result.Caption = caption;
            result.Sorting = sortDirection;
            return result;
        }

        /// <summary>
        /// Builds a column without adding it to any store. Expr wins over AttrId, and when both are
        /// empty the column has no expression. For AttrId a with FuncId f, the result is an
        /// aggregate expression f applied to an attribute expression for a; with AttrId a alone it
        /// is the plain attribute expression.
        /// </summary>
        public virtual QueryColumn CreateColumn(in IColumnDescriptor desc)
        {
            var result = CreateColumnCore();
            result.Model = Model;

            if (desc.Expr != null)
            {
                result.Expr = desc.Expr;
            }
            else if (!string.IsNullOrEmpty(desc.AttrId))
            {
                // An unknown attribute id throws Query.Error here. CreateEntityAttrExpr(string)
                // behaves differently and substitutes a ghost attribute.
                var attr = Model.FindEntityAttr(desc.AttrId) ?? throw new Error($"Can't find attribute '{desc.AttrId}'");
                EntityAttrExpr attrExpr = CreateEntityAttrExpr(attr);

                if (!String.IsNullOrEmpty(desc.FuncId))
                    result.Expr = CreateAggrFuncExpr(desc.FuncId, attrExpr);
                else
                    result.Expr = attrExpr;
            }

            // A null or empty caption keeps the column's own default caption.
            if (!String.IsNullOrEmpty(desc.Caption)) result.Caption = desc.Caption;
            result.Sorting = desc.Sorting;
            return result;
        }

        [Obsolete("Use Aggregation instead")]
        public EasyData.Aggregation.AggregationSettings AggregateSettings => Aggregation;

        public EasyData.Aggregation.AggregationSettings Aggregation
        {
            get
            {
                // On first read, InnerData is converted to a JObject and its exact "aggr" key is
                // deserialized; without that key, empty settings are created. The result is
                // cached, so a later load that replaces InnerData does not change settings already
                // returned.
                if (_aggregateSettings == null)
                {
                    if(((JObject)JObject.FromObject(InnerData)).TryGetValue("aggr", out var aggrData))
                    {
                        _aggregateSettings = aggrData.ToObject<EasyData.Aggregation.AggregationSettings>();
                    }
                    else
                    {
                        _aggregateSettings = new EasyData.Aggregation.AggregationSettings();
                    }
                }
                return _aggregateSettings;
            }
        }

        /// <summary>
        /// Every CreateColumn overload obtains its instance here, so a subclass returning its own
        /// column type affects all column factories.
        /// </summary>
        protected virtual QueryColumn CreateColumnCore()
        {
            return new QueryColumn();
        }

        /// <summary>
        /// Creates new simple column
        /// </summary>
        public virtual QueryColumn CreateSimpleColumn(EntityAttr attr, string caption = null, EasyData.SortDirection sorting = EasyData.SortDirection.None)
        {
            // Goes through CreateColumn(desc), so the descriptor rules apply. A null caption
            // leaves the default caption.
            var attrExpr = CreateEntityAttrExpr(attr);
            return CreateColumn(new ColumnDescriptor(attrExpr) { Caption = caption, Sorting = sorting });
        }

        /// <summary>
        /// Creates new simple column
        /// </summary>
        /// <param name="attrId">Attribute Id</param>
        /// <param name="caption">Caption (optional)</param>
        /// <param name="sorting">Sorting direction of the column</param>
        /// <returns></returns>
        public virtual QueryColumn CreateSimpleColumn(string attrId, string caption = null, EasyData.SortDirection sorting = EasyData.SortDirection.None)
        {
            // An unknown id throws Query.Error instead of creating a ghost column.
            var attr = Model.FindEntityAttr(attrId) ?? throw new Error($"Can't find attribute '{attrId}'");
            return CreateSimpleColumn(attr, caption, sorting);
        }

        public virtual QueryColumn CreateAggregateColumn(string attrId, string funcId, string caption = null, EasyData.SortDirection sorting = EasyData.SortDirection.None)
        {
            // The attribute must exist. funcId is passed to the aggregate expression unchecked.
            var attr = Model.FindEntityAttr(attrId) ?? throw new Error($"Can't find attribute '{attrId}'");
            var aggrFunc = CreateAggrFuncExpr(funcId, CreateEntityAttrExpr(attr));
            return CreateColumn(new ColumnDescriptor(aggrFunc) { Caption = caption, Sorting = sorting});
        }


        /// <summary>
        /// Creates new conditions group
        /// </summary>
        /// <returns></returns>
        public virtual Condition CreateConditionGroup()
        {
            // The new group belongs to this query but is not attached to any parent.
            // AddConditionGroup does the attaching.
            return new Condition(this, ConditionTag.Group);
        }

        public Condition CreateSilentConditionGroup() {
            // Used for ExtraConditions; the silent flag is set after the normal group factory
            // runs, so subclass overrides of CreateConditionGroup still apply.
            var result = CreateConditionGroup();
            result._isSilent = true;
            return result;
        }

        protected virtual Condition CreateRootCondition()
        {
            // Called only from the Root getter, once per query unless _rootGroup is reset.
            var result = CreateConditionGroup();
            result._isRoot = true;
            return result;
        }

        public bool UseDefaultNumericValues { get; set; }

        /// <summary>
        /// Create an empty simple condition
        /// </summary>
        public virtual Condition CreateSimpleCondition()
        {
            // Returns a condition with no attribute, operator or values. The other overloads fill
            // these in.
            return new Condition(this, ConditionTag.Simple);
        }

        /// <summary>
        /// Creates simple condition
        /// </summary>
        /// <param name="attrId">Attribute ID for condition</param>
        /// <param name="operatorId">Operator ID</param>
        /// <param name="values">Values of the arguments of the operator</param>
        /// <returns></returns>
        public Condition CreateSimpleCondition(string attrId, string operatorId = null, params string[] values)
        {
            // Without an operatorId, the attribute's first operation is used; if the attribute has
            // none, the error shows the empty operator id. Value i goes to value slot i, counting
            // from 1. Example: a Date attribute and values "x","y" for an operator whose two
            // operands have Unknown type give two constants of Date type in slots 1 and 2.
            var condition = CreateSimpleCondition();
            var attr = Model.FindEntityAttr(attrId);
            if (attr == null)
                throw new Error($"Can't find attribute '{attrId}'");
            // Operator ids are looked up in the model's operator list, not in the attribute's own
            // operations.
            var op = !String.IsNullOrEmpty(operatorId) ? Model.Operators.FindById(operatorId) : attr.Operations.FirstOrDefault();
            if (op == null)
                throw new Error($"Can't find operator '{operatorId}'");
            condition.BaseExpr = CreateEntityAttrExpr(attr);
            condition.Operator = op;
            int index = 1;
            if (values.Length > 0)
            {
                foreach (var value in values)
                {
                    var operand = op.GetOperand(index);
                    var dataType = operand.DataType;
                    // An operand with no declared type takes the attribute's type, so the string
                    // is parsed as that type.
                    if (dataType == EasyData.DataType.Unknown)
                        dataType = attr.DataType;
                    ConstExpr constExpr = new ConstExpr(Model, dataType, operand.Kind, value);

                    condition.SetValueExpr(index, constExpr);
                    index++;
                }
            }
            return condition;
        }

        /// <summary>
        /// Same binding rules as the id-based overload, but there is no lookup that could fail, so
        /// null arguments throw ArgumentNullException instead of Query.Error.
        /// </summary>
        public Condition CreateSimpleCondition(EntityAttr attr, Operator op, params string[] values) {
            if (attr == null)
                throw new ArgumentNullException(nameof(attr));
            if (op == null)
                throw new ArgumentNullException(nameof(op));
            var condition = CreateSimpleCondition();
            condition.BaseExpr = CreateEntityAttrExpr(attr);
            condition.Operator = op;
            int index = 1;
            if (values.Length > 0) {
                foreach (var value in values) {
                    var operand = op.GetOperand(index);
                    var dataType = operand.DataType;
                    if (dataType == EasyData.DataType.Unknown)
                        dataType = attr.DataType;
                    ConstExpr constExpr = new ConstExpr(Model, dataType, operand.Kind, value);

                    condition.SetValueExpr(index, constExpr);
                    index++;
                }
            }
            return condition;
        }

        /// <summary>
        /// There is no fallback operator here; operatorId must name an operator in the model.
        /// Expressions are placed in slots 1..n as given, with no type conversion.
        /// </summary>
        public Condition CreateSimpleCondition(string attrId, string operatorId, params EqExpression[] values)
        {
            var condition = CreateSimpleCondition();
            var attr = Model.FindEntityAttr(attrId);
            if (attr == null)
                throw new Error($"Can't find attribute '{attrId}'");
            var op = Model.Operators.FindById(operatorId);
            if (op == null)
                throw new Error($"Can't find operator '{operatorId}'");
            condition.BaseExpr = CreateEntityAttrExpr(attr);
            condition.Operator = op;
            int index = 1;
            foreach (var valueExpr in values)
            {
                condition.SetValueExpr(index, valueExpr);
                index++;
            }
            return condition;
        }

        public Condition CreateSimpleCondition(EntityAttr attr, Operator op, params EqExpression[] exprs) {
            // Performs no null checks. Expressions fill slots 1..n in order.
            var condition = CreateSimpleCondition();
            condition.BaseExpr = CreateEntityAttrExpr(attr);
            condition.Operator = op;
            int index = 1;
            foreach (var valueExpr in exprs) {
                condition.SetValueExpr(index, valueExpr);
                index++;
            }
            return condition;
        }

        /// <summary>
        /// Creates a new instance of EntityAttrExpr class.
        /// You can override it in subclasses of Query
        /// </summary>
        public virtual EntityAttrExpr CreateEntityAttrExpr(EntityAttr attr){
            // All column and condition factories in this class go through this hook, so overriding
            // it changes every attribute reference the query builds.
            return new EntityAttrExpr(Model, attr);
        }

        public ParentColumnExpr CreateParentColumnExpr(QueryColumn column, string name = "") {
            // Resolves the parent column by its Id and delegates to the string overload.
            return CreateParentColumnExpr(column.Id, name);
        }

        public ParentColumnExpr CreateParentColumnExpr(string columnId, string name = "")
        {
            // Allowed only on queries marked as drill-downs. The column id must exist in the
            // parent's Columns; JustSortedColumns is not searched.
            if (!IsDrillDown)
                throw new QueryException("Current query is not drill-down");

            if (Parent == null || Parent.Columns.FindById(columnId) == null)
                throw new QueryException($"Column with id '{columnId}' does not exist in parent query");
            
            return new ParentColumnExpr(Model, columnId) { Name = name };
        }

        /// <summary>
        /// Creates EntityAttrExpr by id. If there is no attribute with such id, a "ghost attribute" is used
        /// </summary>
        public EntityAttrExpr CreateEntityAttrExpr(string attrId){
            // Requires a model. Searches from the model's root entity. A missing id produces a
            // ghost attribute instead of an error, so the query keeps unknown attributes, which
            // Validate reports and CleanUp removes.
            var attr = _model.EntityRoot.FindAttributeById(attrId);
            if (attr == null)
                attr = _model.CreateGhostAttribute(attrId);
            return CreateEntityAttrExpr(attr);
        }

        public virtual EntityAttrExpr CreateParentEntityAttrExpr(EntityAttr attr)
        {
            // The base query returns null; subclasses can supply parent-entity expressions.
            return null;
        }

        public virtual AggrFuncExpr CreateAggrFuncExpr(string funcID, EqExpression argumentExpr)
        {
            // Hook for subclasses that need their own aggregate expression type.
            return new AggrFuncExpr(Model, funcID, argumentExpr);
        }

        public virtual EqExpression CreateQueryExpr()
        {
            // The base query cannot build sub-query expressions; subclasses are expected to
            // override this.
            throw new System.NotImplementedException("Can't create a sub query expression in this class (Query). Try to use DbQuery class instead");
        }

        public virtual Query CreateSubQuery() {
            // The sub-query shares this model and has this query as Parent, so its condition
            // changes raise SubQueryConditionsChanged here. Unlike AddDrillDown, it is not marked
            // as a drill-down or stored.
            return new Query(Model, this);
        }

        /// <summary>
        /// Root condition in this query
        /// </summary>
        public virtual Condition Root
        {
            get
            {
                // Reading Root is enough to create the group, so it is never null for callers.
                if (_rootGroup == null)
                {
                    _rootGroup = CreateRootCondition();
                }
                return _rootGroup;
            }
        }

        /// <summary>
        /// Conditions which are defined in some query's frontend (e.g. in Dragsters for ASP.NET MVC) and are always applied additionally to the query when it's converted into SQL
        /// </summary>
        public Condition ExtraConditions {
            get {
                // Created on first read, like Root, but as a silent group.
                if (_extraConditions == null) {
                    _extraConditions = CreateSilentConditionGroup();
                }
                return _extraConditions;
            }
        }

        /// <summary>
        /// True - if the entire query is empty. There are no any conditions or columns
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Only result columns and Root are checked. JustSortedColumns, ExtraConditions and
                // drill-downs do not affect the result, and reading Root here creates it if
                // missing.
                return Columns.Count == 0 && Root.IsEmpty;
            }
        }

        /// <summary>
        /// Called by the Model setter before anything changes. Throwing here keeps the old model
        /// and the current query content.
        /// </summary>
        protected virtual void CheckModelObject(DataModel model) {
            // Use this method in the descendant classes for checking whether 
            // a model object is compatible with a certain query object (e.g. in EasyQuery.DB for SQLQuery).
        }

        public string ModelId {
            get {
                // Reflects the last model set or the last "modelId" read from JSON, whichever came
                // last.
                return _modelId;
            }
        }

        /// <summary>
        /// Underlying data model (object)
        /// </summary>
        public virtual DataModel Model
        {
            get { return _model; }
            set
            {
                // Assigning the same instance does nothing. A new model, or null, first passes
                // CheckModelObject, then the query is cleared, because its columns and conditions
                // refer to the old model. The old subscription is removed before SetModel adds the
                // new one, and listeners are notified last.
                if (_model != value)
                {
                    if (value != null)
                        CheckModelObject(value);

                    Clear();

                    if (_model != null)
                        _model.ModelChanged -= Model_Changed;

                    SetModel(value);
                    NotifyModelChanged();
                }
            }
        }

        /// <summary>
        /// Does not unsubscribe from a previous model; callers do that first. Pending XML is loaded
        /// after _model is assigned so its attributes resolve against the new model, and the column
        /// stores are refreshed at the end, skipped while they are still null during construction.
        /// </summary>
        protected virtual void SetModel(DataModel newModel) {
            _model = newModel;
            if (_model != null) {
                _modelId = _model.Id;
                if (serializationQueryXml != null) {
                    LoadFromXmlString(serializationQueryXml, QueryReadWriteOptions.All);
                    serializationQueryXml = null;
                }
                _model.ModelChanged += Model_Changed;
            }

            Columns?.UpdateModel();
            JustSortedColumns?.UpdateModel();
        }

        public event EventHandler ModelChanged;

        /// <summary>
        /// Forwards any change of the current model to this query's own listeners.
        /// </summary>
        private void Model_Changed(object sender, EventArgs e)
        {
            NotifyModelChanged();
        }

        private void NotifyModelChanged()
        {

            // ModelChanged fires first. Conditions-changed listeners are then told with default
            // args, because condition texts depend on the model; a parent query is reached through
            // OnConditionsChanged.
            TryRunWithMainSyncContext(() => ModelChanged?.Invoke(this, new EventArgs()));

            OnConditionsChanged(ConditionsChangeEventArgs.Default);
        }


        /// <summary>
        /// Generate a string representation of query conditions
        /// </summary>
        /// <param name="formats">Output formats</param>
        /// <returns></returns>
        public string GetConditionsText(QueryTextFormats formats)
        {
            // Delegates to Root, so ExtraConditions never appear in this text.
            return Root.GetText(formats);
        }

        /// <summary>
        /// Add a child group to the query
        /// </summary>
        /// <param name="parent">Parent group to add to. Null if not specified</param>
        /// <param name="index">An index in parent's Conditions collection</param>
        /// <returns>If index is not specified (or if it's negative) - a new condition group is added to the end of parent's conditions collection </returns>
        public Condition AddConditionGroup(Condition parent = null, int index = -1)
        {
            // Requires a model; a null parent means Root. A parent linked with All gives the new
            // group And, and any other parent linking gives Or. A negative index appends; any
            // other index inserts at that position in the parent's list.
            CheckDataModel();
            if (parent == null)
                parent = Root;
            var result = CreateConditionGroup();
            result.Linking = parent.Linking == Condition.LinkType.All ? Condition.LinkType.And : Condition.LinkType.Or;
            if (index < 0)
                parent.Conditions.Add(result);
            else
                parent.Conditions.Insert(index, result);
            return result;
        }

        public QueryColumn AddColumn(in IColumnDescriptor desc)
        {
            // Builds through the overridable factory and then adds to Columns, so change events
            // fire.
            var result = CreateColumn(desc);
            Columns.Add(result);
            return result;
        }

        public QueryColumn AddSimpleColumn(string attrId, string caption = null, EasyData.SortDirection sorting = EasyData.SortDirection.None)
        {
            // An unknown attribute id throws before anything is added.
            var result = CreateSimpleColumn(attrId, caption, sorting);
            Columns.Add(result);
            return result;
        }

        /// <summary>
        /// Add an aggregated column based on some attribute
        /// </summary>
        /// <param name="attrId">Attribute Id</param>
        /// <param name="funcId">Identifier of aggregation function</param>
        /// <param name="caption">Column caption</param>
        /// <param name="sorting">Sorting direction of the column</param>
        /// <returns></returns>
        public QueryColumn AddAggregateColumn(string attrId, string funcId, string caption = null, EasyData.SortDirection sorting = EasyData.SortDirection.None)
        {
            // Same flow as AddSimpleColumn, with an aggregate expression around the attribute.
            var result = CreateAggregateColumn(attrId, funcId, caption, sorting);
            Columns.Add(result);
            return result;
        }

        /// <summary>
        /// Returns a condition's value (one only) for the attribute
        /// </summary>
        /// <param name="attr">An Attribute</param>
        /// <returns>Attribute's value of <c>null</c> if no such attribute exists in the conditions</returns>
        public string GetOneValueForAttr(EntityAttr attr)
        {
            // Returns a value only when the condition found is simple and its operator id is
            // exactly "Equal". The value is read from slot 1, the first value slot in the 1-based
            // numbering used by SetValueExpr.
            var condition = Root.FindCondByAttr(attr);
            if ((condition != null) && !condition.IsGroup && (condition.Operator.Id == "Equal"))
            {
                return condition.Expressions[1].Value;
            }
            return null;
        }

        /// <summary>
        /// Query name
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Query name (obsolete). Use Id property instead
        /// </summary>
        [Obsolete("Use Id property instead", false)]
        public string ID { get { return Id; } set { Id = value; } }

        /// <summary>
        /// Brief description of the query
        /// </summary>
        [DefaultValue("")]
        public string Description { get; set; }

        /// <summary>
        /// Flag that indicates should a path to the data model should be stored while serialization
        /// </summary>
        [DefaultValue(false)]
        public bool StoreModelPath { get; set; }

        /// <summary>
        /// Flag that indicates whether to store internal query options while serialization
        /// </summary>
        [DefaultValue(false)]
        public bool StoreOptions { get; set; }

        /// <summary>
        /// Path to XML file that this query is saved to
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Timezone difference in minutes between the sever and the client. Used for correct conversion of datetime literals when this query is converted to an SQL statement
        /// </summary>
        public int TimezoneOffset { get; set; }

        protected virtual void CoreClear() {
            // Reading Root creates it if missing. Only its child conditions are removed;
            // ExtraConditions, drill-downs, the data bags, Id and Name are untouched.
            if (Root != null) {
                Root.Conditions.Clear();
            }
            // Empty stores are skipped and not cleared again.
            if (SortedColumns != null && SortedColumns.Count > 0)
                SortedColumns.Clear();
            if (Columns != null && Columns.Count > 0) {
                Columns.Clear();
            }
            if (JustSortedColumns != null && JustSortedColumns.Count > 0)
                JustSortedColumns.Clear();
        }

        /// <summary>
        /// Clears the query
        /// </summary>
        public void Clear()
        {
            // Delegates to the virtual CoreClear so subclasses can clear their own parts as well.
            CoreClear();
        }

        /// <summary>
        /// Begins to update the query
        /// </summary>
        public void BeginUpdate()
        {
            // Must be paired with EndUpdate. EndUpdate closes Root before Columns, the reverse of
            // this order, so the calls nest like brackets.
            Columns.BeginUpdate();
            Root.BeginUpdate();
        }

        /// <summary>
        /// Finishes update of the query 
        /// </summary>
        public void EndUpdate()
        {
            Root.EndUpdate();
            Columns.EndUpdate();
        }

        /// <summary>
        /// Rebuilds SortedColumns from scratch: sort-only columns first, then result columns, each
        /// in store order, skipping those with no sort direction. With changeInnerIndex, their
        /// inner sort index is renumbered 0..n-1. Example: JustSortedColumns [A ascending] and
        /// Columns [B none, C descending] give [A, C] with indexes 0 and 1.
        /// </summary>
        protected internal void ResyncSortingList(bool changeInnerIndex) {
            SortedColumns.BeginUpdate();
            try {
                int curIndex = 0;
                SortedColumns.Clear();
                foreach (var col in JustSortedColumns)
                {
                    if (col.Sorting != EasyData.SortDirection.None)
                    {
                        if (changeInnerIndex) col._innerSortIndex = curIndex;
                        SortedColumns.Add(col);
                        curIndex++;
                    }
                }

                foreach (var col in Columns) {
                    if (col.Sorting != EasyData.SortDirection.None) {
                        if (changeInnerIndex) col._innerSortIndex = curIndex;
                        SortedColumns.Add(col);
                        curIndex++;
                    }
                }
            } finally {
                // Runs in finally so the list leaves update mode even if adding throws.
                SortedColumns.EndUpdate();
            }
        }

        protected internal virtual void OnConditionsChanged(ConditionsChangeEventArgs e) {
            // Raises this query's own event, then tells the parent. The parent raises
            // SubQueryConditionsChanged with itself as sender, and forwarding stops there because
            // the base OnSubQueryConditionsChanged does not call its own parent.
            if (ConditionsChanged != null)
                TryRunWithMainSyncContext(() => ConditionsChanged?.Invoke(this, e));
            if (Parent != null) {
                Parent.OnSubQueryConditionsChanged(e);
            }
        }

        protected virtual void OnSubQueryConditionsChanged(ConditionsChangeEventArgs e) {
            // Raised on the parent, so the sender is the parent query, not the sub-query that
            // changed.
            if (SubQueryConditionsChanged != null) {
                TryRunWithMainSyncContext(() => SubQueryConditionsChanged?.Invoke(this, e));
            }
        }

        /// <summary>
        /// Occurs on changing of Conditions collection
        /// </summary>
        public event ConditionsChangedEventHandler ConditionsChanged;
        /// <summary>
        /// Raised when a sub-query or drill-down whose Parent is this query changes its conditions.
        /// </summary>
        public event ConditionsChangedEventHandler SubQueryConditionsChanged;


        /// <summary>
        /// Checks whether the data model is assigned
        /// </summary>
        /// <exception cref="Error" />
        public void CheckDataModel() {
            // The message comes from Texts under the "errDataModel" key.
            if (Model == null)
                throw new Error(Texts.Get("errDataModel"));

        }

        /// <summary>
        /// Checks whether all the columns and attributes in conditions are present in the data model and belong to it.
        /// Raises an exception on failure (e.g. if at least one ghost is found in the query)
        /// </summary>
        /// <exception cref="Error" />
        public void Validate()
        {
            // Reports only the first ghost found. A column error names its base attribute id or
            // "<custom>". A condition with a missing or ghost attribute is reported as an
            // unrecognized attribute, and any other ghost condition as an unrecognized operator.
            CheckDataModel();
            if (Columns.ContainsGhosts(out var column))
                throw new Error($"Unrecognized attribute '{(column.BaseAttr != null ? column.BaseAttr.Id : "<custom>")}' in column '{column.Caption}'");

            if (Root.ContainsGhosts(out var condition)) {
                if (condition.BaseAttr == null || condition.BaseAttr.IsGhost) {
                    throw new Error($"Unrecognized attribute '{(condition.BaseAttr != null ? condition.BaseAttr.Id : "<custom>")}' in conditions");
                } else {
                    throw new Error("Unrecognized operator in conditions");
                }
            }
        }

        /// <summary>
        /// Deletes all the columns/attributes that are not present in the model (i.e. deletes ghost – unrecognized - ones).
        /// </summary>
        public void CleanUp()
        {
            CheckDataModel();
            // Each pass finds one ghost and removes it, until none remain. Conditions are removed
            // from their own parent group, so nested ghosts go too. The loops end only because
            // Remove takes the found item out.
            while (Columns.ContainsGhosts(out var column)) {
                    Columns.Remove(column);
            }
            while (Root.ContainsGhosts(out var condition)) {
                     condition.Parent.Conditions.Remove(condition);
            }
        }

        /// <summary>
        /// Loads this Query object from Xml file
        /// </summary>
        /// <param name="path">a path to the file containing serialized Query object</param>
        public void LoadFromXmlFile(string path)
        {
            // Uses DefaultReadOptions, which selects the parts to replace.
            LoadFromXmlFile(path, DefaultReadOptions);
        }

        /// <summary>
        /// Loads this Query object from Xml file
        /// </summary>
        /// <param name="path">a path to the file containing serialized Query object</param>
        public void LoadFromXmlFile(string path, EasyData.BitOptions options)
        {
            // The using declaration disposes the reader when the method ends, closing the file.
            using var reader = System.Xml.XmlReader.Create(path);
            LoadFromXmlReader(reader, options);
        }

        public virtual DataModel NewModel()
        {
            // Factory hook; the base creates a plain DataModel.
            return new DataModel();
        }

        /// <summary>
        /// Called when the query wants to resolve current data model instance with a new one usually by it's Id.
        /// If this callback is defined the query will call it while loading (e.g. when a model id is read from JSON or XML)
        /// </summary>
        public Func<string, System.Threading.CancellationToken, Task<DataModel>> ModelResolver {
            // When set, loaders call it with a model id read from XML or JSON and assign the
            // result to Model.
            get; set;
        }

        protected async Task ResolveDataModelAsync(string modelId, CancellationToken ct) {
            // Nothing happens when the ids already match or no resolver is set. Otherwise the
            // result goes through the Model setter, which clears the query, so a "modelId" read
            // after "cols" or "root" wipes what was loaded. A resolver returning null leaves the
            // query without a model, and later CheckDataModel calls throw.
            if (Model?.Id != modelId && ModelResolver != null) {
                var newModel = await ModelResolver(modelId, ct).ConfigureAwait(false);
                Model = newModel;
            }
        }


        /// <summary>
        /// Loads this Query object from XML stream
        /// </summary>
        /// <param name="stream">Any Stream object (stream to read from)</param>
        public void LoadFromXmlStream(Stream stream)
        {
            // Uses DefaultReadOptions.
            LoadFromXmlStream(stream, DefaultReadOptions);
        }

        /// <summary>
        /// Loads this Query object from XML stream
        /// </summary>
        /// <param name="stream">Any Stream object (stream to read from)</param>
        /// <param name="options">loading options</param>
        public void LoadFromXmlStream(Stream stream, EasyData.BitOptions options)
        {
            // The reader is disposed at method end. With default reader settings the caller's
            // stream is left open.
            using var reader = System.Xml.XmlReader.Create(stream);
            LoadFromXmlReader(reader, options);
        }

        /// <summary>
        /// Loads Query object from XML-serialized string
        /// </summary>
        /// <param name="xml">string with serialized Query object</param>
        public void LoadFromXmlString(string xml)
        {
            // Uses DefaultReadOptions.
            LoadFromXmlString(xml, DefaultReadOptions);
        }

        /// <summary>
        /// Loads Query object from XML-serialized string
        /// </summary>
        /// <param name="xml">string with serialized Query object</param>
        /// <param name="options">Loading options</param>
        public void LoadFromXmlString(string xml, EasyData.BitOptions options)
        {
            // Reads the string through a StringReader; the same reader path as files and streams.
            using var reader = System.Xml.XmlReader.Create(new StringReader(xml));
            LoadFromXmlReader(reader, options);
        }

        /// <summary>
        /// Loads Query object from Xml serialized string with the default options
        /// </summary>
        /// <param name="reader"></param>
        public void LoadFromXmlReader(System.Xml.XmlReader reader)
        {
            // Uses DefaultReadOptions.
            LoadFromXmlReader(reader, DefaultReadOptions);
        }

        /// <summary>
        /// Loads Query object from Xml serialized string
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="options"></param>
        public void LoadFromXmlReader(System.Xml.XmlReader reader, EasyData.BitOptions options)
        {
            // Only the parts selected in options enter update mode and are cleared; the others
            // keep their current content. Every element is visited: the Query element supplies id
            // and name attributes, and all other elements go to LoadNode. Any exception stops
            // reading and reaches the caller; the finally block still ends update mode.
            if (options.Contains(QueryReadWriteOptions.Conditions))
                Root.BeginUpdate();
            if (options.Contains(QueryReadWriteOptions.Columns)) {
                Columns.BeginUpdate();
                JustSortedColumns.BeginUpdate();
            }

            try {
                if (options.Contains(QueryReadWriteOptions.Conditions))
                    Root.Conditions.Clear();

                if (options.Contains(QueryReadWriteOptions.Columns)) {
                    JustSortedColumns.Clear();
                    Columns.Clear();
                }

                while (reader.Read()) {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element) {
                        if (Utils.TextEq(reader.Name, "Query")) {
                            while (reader.MoveToNextAttribute()) {
                                if (Utils.TextEq(reader.Name, "id"))
                                    Id = reader.Value;
                                else if (Utils.TextEq(reader.Name, "name"))
                                    Name = reader.Value;
                            }
                        }
                        else {
                            // The DrillDowns element is handed to the drill-down store first and
                            // is then also passed to LoadNode, where the base query has no
                            // matching branch.
                            if (Utils.TextEq(reader.Name, "DrillDowns")) {
                                DrillDowns.LoadFromXmlReader(reader, options);
                            }

                           

                            // Nested elements also arrive here because reader.Read visits every
                            // element. LoadNode matches them by name only.
                            LoadNode(reader, options);
                        }
                    }
                }
            }
            finally {
                if (options.Contains(QueryReadWriteOptions.Conditions))
                    Root.EndUpdate();
                if (options.Contains(QueryReadWriteOptions.Columns)) {
                    Columns.EndUpdate();
                    JustSortedColumns.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Processes additional tags while loading Query from xml string 
        /// </summary>
        /// <param name="reader">Xml reader positioned on the current node</param>
        /// <param name="rwOptions">Loading options</param>
        protected virtual void LoadNode(System.Xml.XmlReader reader, EasyData.BitOptions rwOptions)
        {
            // Description is read only with the Description option, and a DataModel element only when
            // StoreModelPath is set. ExtraData and InnerData are always read, whatever the
            // options, and are parsed from their JSON text.
            if (Utils.TextEq(reader.Name, "Description") && rwOptions.Contains(QueryReadWriteOptions.Description)) {
                Description = Utils.GetElementContentAsString(reader);
            }
            else if (Utils.TextEq(reader.Name, "DataModel") && StoreModelPath) {
                LoadModelFromXmlReader(reader);
            }
            else if (Utils.TextEq(reader.Name, "Columns") && rwOptions.Contains(QueryReadWriteOptions.Columns)) {
                Columns.LoadFromXmlReader(reader);
            }
            else if (Utils.TextEq(reader.Name, "JustSortedColumns") && rwOptions.Contains(QueryReadWriteOptions.Columns)) {
                JustSortedColumns.LoadFromXmlReader(reader);
            }
            else if (Utils.TextEq(reader.Name, "Conditions") && rwOptions.Contains(QueryReadWriteOptions.Conditions)) {
                Root.LoadFromXmlReader(reader);
            }
            else if (Utils.TextEq(reader.Name, "ExtraData")) {
                var strData = Utils.GetElementContentAsString(reader);
                ExtraData = JsonStringToDynamic(strData);
            }
            else if (Utils.TextEq(reader.Name, "InnerData")) {
                var strData = Utils.GetElementContentAsString(reader);
                InnerData = JsonStringToDynamic(strData);
            }
        }

        /// <summary>
        /// An id attribute resolves the model through ModelResolver, blocking until the task ends.
        /// After that a model must exist. A non-empty path attribute then loads model content from
        /// that file into the current model; a model without a file is written with an empty path.
        /// </summary>
        private void LoadModelFromXmlReader(System.Xml.XmlReader reader) {
            //Attributes Ids = "id" and "path" are case-sencitive
            var modelId = reader.GetAttribute("id");
            if (modelId != null) {
                ResolveDataModelAsync(modelId, CancellationToken.None).GetAwaiter().GetResult();
            }
            CheckDataModel();
            var modelPath = reader.GetAttribute("path");
            if (!string.IsNullOrEmpty(modelPath)) {
                Model.LoadFromXmlFile(modelPath);
            }
        }

        public void SaveToXmlWriter(System.Xml.XmlWriter writer) {
            // Uses DefaultWriteOptions.
            SaveToXmlWriter(writer, DefaultWriteOptions);
        }

        /// <summary>
        /// Serializes the query into an XML writer
        /// </summary>
        public void SaveToXmlWriter(System.Xml.XmlWriter writer, EasyData.BitOptions rwOptions) {
            // Writes a Query element in this order: id (only if non-empty) and name attributes,
            // Description, the model reference, subclass nodes, both column stores, conditions,
            // the two data bags, and drill-downs last. The XML loader identifies elements by name,
            // not by their order.
            writer.WriteStartElement("Query");
            if (!string.IsNullOrEmpty(Id))
                writer.WriteAttributeString("id", Id);
            writer.WriteAttributeString("name", Name);
            if (rwOptions.Contains(QueryReadWriteOptions.Description))
                writer.WriteElementString("Description", Description);
            if (StoreModelPath && (Model != null)) {
                writer.WriteStartElement("DataModel");
                writer.WriteAttributeString("id", Model.Id);
                writer.WriteAttributeString("path", Model.FilePath);
                writer.WriteEndElement();
            }

            // SaveNodes is an empty hook here. Subclasses write their own elements at this point,
            // after the model reference and before the columns.
            SaveNodes(writer, rwOptions);

            if (rwOptions.Contains(QueryReadWriteOptions.Columns)) {
                Columns.SaveToXmlWriter(writer, "Columns");
                JustSortedColumns.SaveToXmlWriter(writer, "JustSortedColumns");
            }
            if (rwOptions.Contains(QueryReadWriteOptions.Conditions)) {
                Root.SaveToXmlWriter(writer);
            }
            // The data bags are written as JSON text inside the element, and LoadNode parses them
            // back with JsonStringToDynamic.
            if (ExtraData != null) {
                writer.WriteStartElement("ExtraData");
                writer.WriteValue(DynamicToJsonString(ExtraData));
                writer.WriteEndElement();
            }
            if (InnerData != null) {
                writer.WriteStartElement("InnerData");
                writer.WriteValue(DynamicToJsonString(InnerData));
                writer.WriteEndElement();
            }

            // Skipped when there are no drill-downs, so XML for a plain query has no drill-down
            // element.
            if (DrillDowns.Any()) {
                DrillDowns.SaveToXmlWriter(writer, rwOptions);
            }


            writer.WriteEndElement();
        }

        private string DynamicToJsonString(dynamic obj) {
            // The call is dynamically bound because obj is dynamic, so the result is cast back to
            // string.
            return (string)Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        private dynamic JsonStringToDynamic(string jsonStr) {
            // Returns an ExpandoObject whose nested objects are also ExpandoObject instances,
            // because of the shared converter.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ExpandoObject>(jsonStr, _expandoObjectConverter);
        }

        /// <summary>
        /// Saves custom Xml nodes while saving the query
        /// </summary>
        /// <param name="writer">Xml writer</param>
        /// <param name="rwOptions">Saving options</param>
        protected virtual void SaveNodes(System.Xml.XmlWriter writer, EasyData.BitOptions rwOptions)
        {
        }


        /// <summary>
        /// Saves the query into an xml stream
        /// </summary>
        public void SaveToXmlStream(Stream stream)
        {
            // Uses DefaultWriteOptions.
            SaveToXmlStream(stream, DefaultWriteOptions);
        }

        /// <summary>
        /// Saves the query into an xml stream
        /// </summary>
        /// <param name="options">Save options</param>
        public void SaveToXmlStream(Stream stream, EasyData.BitOptions options)
        {
            // Uses default writer settings. Disposing the writer at method end flushes it and,
            // with those settings, leaves the caller's stream open.
            using var writer = System.Xml.XmlWriter.Create(stream);
            SaveToXmlWriter(writer, options);
        }

        /// <summary>
        /// Saves the query as an xml string
        /// </summary>
        /// <returns>Serialized string</returns>
        public string SaveToXmlString()
        {
            // Uses DefaultWriteOptions.
            return SaveToXmlString(DefaultWriteOptions);
        }

        /// <summary>
        /// Saves the query into an xml string
        /// </summary>
        /// <param name="options">Save options</param>
        /// <returns>Serialized string</returns>
        public string SaveToXmlString(EasyData.BitOptions options)
        {

            // Writes an indented fragment without an XML declaration. CloseOutput lets the
            // XmlWriter close the StringWriter on disposal.
            var settings = new System.Xml.XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                OmitXmlDeclaration = true,
                Indent = true,
                ConformanceLevel = System.Xml.ConformanceLevel.Fragment,
                CloseOutput = true
            };

            using (var stringWriter = new StringWriter())
            using (var xmlWriter = System.Xml.XmlWriter.Create(stringWriter, settings))
            {
                // The XmlWriter buffers, so Flush is needed before the StringWriter is read. The
                // return value is taken before either writer is disposed.
                SaveToXmlWriter(xmlWriter, options);
                xmlWriter.Flush();
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Saves the query into an XML file
        /// </summary>
        /// <param name="path"></param>
        public void SaveToXmlFile(string path)
        {
            // Uses DefaultWriteOptions.
            SaveToXmlFile(path, DefaultWriteOptions);
        }

        /// <summary>
        /// Saves the query into an XML file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="options"></param>
        public void SaveToXmlFile(string path, EasyData.BitOptions options)
        {
            // FilePath is recorded before the file is opened, so it changes even if writing then
            // fails. FileMode.Create replaces an existing file.
            FilePath = path;
            var settings = new System.Xml.XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                OmitXmlDeclaration = true,
                Indent = true,
                ConformanceLevel = System.Xml.ConformanceLevel.Fragment,
                CloseOutput = true
            };
            // The writer is declared after the stream and is disposed first, so it flushes before
            // the file closes.
            using var stream = new FileStream(path, FileMode.Create);
            using var writer = System.Xml.XmlWriter.Create(stream, settings);

            SaveToXmlWriter(writer, options);
        }

        /// <summary>
        /// Serializes Query object into JSON file
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveToJsonFile(string filePath) {
            // Uses DefaultWriteOptions.
            SaveToJsonFile(filePath, DefaultWriteOptions);
        }

        public void SaveToJsonFile(string filePath, EasyData.BitOptions rwOptions) {
            // Blocks the calling thread on the async version. GetResult rethrows the original
            // exception, not an AggregateException.
            SaveToJsonFileAsync(filePath, rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Serializes Query into JSON file (async version)
        /// </summary>
        /// <param name="filePath"></param>
        public async Task SaveToJsonFileAsync(string filePath, CancellationToken ct = default(CancellationToken)) {
            // Uses DefaultWriteOptions.
            await SaveToJsonFileAsync(filePath, DefaultWriteOptions, ct).ConfigureAwait(false);
        }

        public async Task SaveToJsonFileAsync(string filePath, EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            // Opens an exclusive file for asynchronous writing with a 4096-byte buffer, truncating
            // any existing content.
            using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);
            await SaveToJsonStreamAsync(stream, rwOptions, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Serializes Query into JSON stream
        /// </summary>
        /// <param name="stream"></param>
        public void SaveToJsonStream(Stream stream) {
            // Uses DefaultWriteOptions.
            SaveToJsonStream(stream, DefaultWriteOptions);
        }

        public void SaveToJsonStream(Stream stream, EasyData.BitOptions rwOptions) {
            // Blocks on the async version.
            SaveToJsonStreamAsync(stream, rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Serializes Query into JSON stream (async version)
        /// </summary>
        /// <param name="stream"></param>
        public async Task SaveToJsonStreamAsync(Stream stream, CancellationToken ct = default(CancellationToken)) {
            // Uses DefaultWriteOptions.
            await SaveToJsonStreamAsync(stream, DefaultWriteOptions, ct).ConfigureAwait(false);
        }

        public async Task SaveToJsonStreamAsync(Stream stream, EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            // Encoding.UTF8 writes a byte-order mark first. Disposing the StreamWriter at method
            // end also closes the given stream.
            using var swriter = new StreamWriter(stream, System.Text.Encoding.UTF8);
            using var jsonWriter = new Newtonsoft.Json.JsonTextWriter(swriter);
            await WriteToJsonAsync(jsonWriter, rwOptions, ct).ConfigureAwait(false);
            // With CloseOutput off, Close ends the JSON writer without closing the StreamWriter.
            // The StreamWriter is flushed and closed afterwards by its own disposal.
            jsonWriter.CloseOutput = false;
            await jsonWriter.FlushAsync(ct).ConfigureAwait(false);
            jsonWriter.Close();
        }


        /// <summary>
        /// Returns Query serialized in JSON format into JObject
        /// </summary>
        public Newtonsoft.Json.Linq.JObject SaveToJsonObject() {
            // Uses DefaultWriteOptions.
            return SaveToJsonObject(DefaultWriteOptions);
        }

        public Newtonsoft.Json.Linq.JObject SaveToJsonObject(EasyData.BitOptions rwOptions) {
            // Blocks on the async version.
            return SaveToJsonObjectAsync(rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns Query serialized in JSON format into JObject/Async
        /// </summary>
        public async Task<Newtonsoft.Json.Linq.JObject> SaveToJsonObjectAsync(CancellationToken ct = default(CancellationToken)) {
            // Uses DefaultWriteOptions.
            return await SaveToJsonObjectAsync(DefaultWriteOptions, ct).ConfigureAwait(false);
        }

        public async Task<Newtonsoft.Json.Linq.JObject> SaveToJsonObjectAsync(EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            // The writer created from result fills that same JObject, so the object written by
            // WriteToJsonAsync becomes its content.
            var result = new Newtonsoft.Json.Linq.JObject();
            using (var jsonWriter = result.CreateWriter()) {
                await WriteToJsonAsync(jsonWriter, rwOptions, ct).ConfigureAwait(false);
            }
            return result;
        }

        /// <summary>
        /// Returns Query serialized in JSON format into a string
        /// </summary>
        public string SaveToJsonString() {
            // Uses DefaultWriteOptions.
            return SaveToJsonString(DefaultWriteOptions);
        }

        public string SaveToJsonString(EasyData.BitOptions rwOptions) {
            // Blocks on the async version.
            return SaveToJsonStringAsync(rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns Query serialized in JSON format iinto a string (async version)
        /// </summary>
        public async Task<string> SaveToJsonStringAsync(CancellationToken ct = default(CancellationToken)) {
            return await SaveToJsonStringAsync(DefaultWriteOptions).ConfigureAwait(false);
        }

        public async Task<string> SaveToJsonStringAsync(EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            // 1000 is only an initial capacity; the builder grows as needed.
            var result = new System.Text.StringBuilder(1000);
            using (var textWriter = new StringWriter(result))
            using (var jsonWriter = new Newtonsoft.Json.JsonTextWriter(textWriter)) {
                await WriteToJsonAsync(jsonWriter, rwOptions, ct).ConfigureAwait(false);
            }
            return result.ToString();
        }

        /// <summary>
        /// Writes current state of the query into JSON text wirter. Use this method for saving 
        /// additional query properties in descendant classes for DB, MongoDB etc.
        /// </summary>
        /// <param name="writer">Newtonsoft.Json.JsonTextWriter instance</param>
        public void WriteToJson(Newtonsoft.Json.JsonWriter writer) {
            // Uses DefaultWriteOptions.
            WriteToJson(writer, DefaultWriteOptions);
        }

        public void WriteToJson(Newtonsoft.Json.JsonWriter writer, EasyData.BitOptions rwOptions) {
            // Blocks on the async version.
            WriteToJsonAsync(writer, rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Writes current state of the query into JSON text wirter (async version). Use this method for saving 
        /// additional query properties in descendant classes for DB, MongoDB etc.
        /// </summary>
        /// <param name="writer">Newtonsoft.Json.JsonTextWriter instance</param>
        public async Task WriteToJsonAsync(Newtonsoft.Json.JsonWriter writer, CancellationToken ct = default(CancellationToken)) {
            // Uses DefaultWriteOptions.
            await WriteToJsonAsync(writer, DefaultWriteOptions, ct).ConfigureAwait(false);
        }

        public async Task WriteToJsonAsync(Newtonsoft.Json.JsonWriter writer, EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            // Wraps the properties in one JSON object. Subclasses extend the content by overriding
            // WritePropertiesToJsonAsync, not this method.
            await writer.WriteStartObjectAsync(ct).ConfigureAwait(false);
            await WritePropertiesToJsonAsync(writer, rwOptions, ct).ConfigureAwait(false);
            await writer.WriteEndObjectAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Write Query properties
        /// </summary>
        /// <param name="writer"></param>
        protected virtual async Task WritePropertiesToJsonAsync(Newtonsoft.Json.JsonWriter writer, EasyData.BitOptions rwOptions, CancellationToken ct) {
            // "modelId" is written before "cols" and "root" so that a loader resolves the model
            // before reading columns and conditions; resolving to another model clears the query.
            // Optional parts are left out when empty or unselected, and "name" is always written.
            if (!String.IsNullOrEmpty(Id)) {
                await writer.WritePropertyNameAsync("id", ct).ConfigureAwait(false);
                await writer.WriteValueAsync(Id, ct).ConfigureAwait(false);
            }

            if (Model != null) {
                await writer.WritePropertyNameAsync("modelId", ct).ConfigureAwait(false);
                await writer.WriteValueAsync(Model.Id, ct).ConfigureAwait(false);
            }

            await writer.WritePropertyNameAsync("name", ct).ConfigureAwait(false);
            await writer.WriteValueAsync(Name, ct).ConfigureAwait(false);

            if (rwOptions.Contains(QueryReadWriteOptions.Description) && !String.IsNullOrEmpty(Description)) {
                await writer.WritePropertyNameAsync("desc", ct).ConfigureAwait(false);
                await writer.WriteValueAsync(Description, ct).ConfigureAwait(false);
            }

            // Writes only the model's file path. The JSON loader reads it back into the current
            // model when StoreModelPath is set.
            if (StoreModelPath && (Model != null)) {
                await writer.WritePropertyNameAsync("dm", ct).ConfigureAwait(false);
                await writer.WriteStartObjectAsync(ct).ConfigureAwait(false);
                await writer.WritePropertyNameAsync("path", ct).ConfigureAwait(false);
                await writer.WriteValueAsync(Model.FilePath, ct).ConfigureAwait(false);
                await writer.WriteEndObjectAsync(ct).ConfigureAwait(false);
            }

            // Both column stores are written under one option. The loader reads "cols" and
            // "justsortcols" under the same option.
            if (rwOptions.Contains(QueryReadWriteOptions.Columns)) {
                await writer.WritePropertyNameAsync("cols", ct).ConfigureAwait(false);
                await Columns.WriteToJsonAsync(writer, ct).ConfigureAwait(false);
                await writer.WritePropertyNameAsync("justsortcols", ct).ConfigureAwait(false);
                await JustSortedColumns.WriteToJsonAsync(writer, ct).ConfigureAwait(false);
            }

            if (rwOptions.Contains(QueryReadWriteOptions.Conditions)) {
                await writer.WritePropertyNameAsync("root", ct).ConfigureAwait(false);
                await Root.WriteToJsonAsync(writer, ct).ConfigureAwait(false);
            }

            if (ExtraData != null) {
                await writer.WritePropertyNameAsync("extraData", ct).ConfigureAwait(false);
                // The dynamic bag is converted to a JObject so it is written as a nested object,
                // not as JSON text as in XML.
                var jEData = JObject.FromObject(ExtraData);
                await jEData.WriteToAsync(writer, ct).ConfigureAwait(false);
            }

            if (InnerData != null) {
                await writer.WritePropertyNameAsync("innerData", ct).ConfigureAwait(false);
                var jIData = JObject.FromObject(InnerData);
                await jIData.WriteToAsync(writer, ct).ConfigureAwait(false);
            }

            // Left out when there are no drill-downs, as in XML.
            if (DrillDowns.Any()) {
                await writer.WritePropertyNameAsync("dds", ct).ConfigureAwait(false);
                await DrillDowns.WriteToJsonAsync(writer, rwOptions, ct).ConfigureAwait(false);
            }
        }

        internal void TryRunWithMainSyncContext(Action action) {
            // Post queues the action and returns at once, so handlers run after the method that
            // raised the event has finished. Without a context, the action runs inline on the
            // current thread.
            if (MainSyncContext != null) {
                MainSyncContext.Post(_ => action.Invoke(), null);
            } else {
                action.Invoke();
            }
        }


        /// <summary>
        /// Loads Query object from JSON file
        /// </summary>
        /// <param name="filePath"></param>
        public void LoadFromJsonFile(string filePath) {
            // Uses DefaultReadOptions.
            LoadFromJsonFile(filePath, DefaultReadOptions);
        }

        public void LoadFromJsonFile(string filePath, EasyData.BitOptions rwOptions) {
            // Blocks on the async version.
            LoadFromJsonFileAsync(filePath, rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads Query object from JSON file (async version)
        /// </summary>
        /// <param name="fileName"></param>
        public async Task LoadFromJsonFileAsync(string fileName, CancellationToken ct = default(CancellationToken)) {
            // Uses DefaultReadOptions.
            await LoadFromJsonFileAsync(fileName, DefaultReadOptions, ct).ConfigureAwait(false);
        }

        public async Task LoadFromJsonFileAsync(string fileName, EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            // Opens the file for asynchronous reading, allowing other readers.
            using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true);
            await LoadFromJsonStreamAsync(stream, rwOptions, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads Query object from JSON stream
        /// </summary>
        /// <param name="stream"></param>
        public void LoadFromJsonStream(Stream stream) {
            // Uses DefaultReadOptions.
            LoadFromJsonStream(stream, DefaultReadOptions);
        }

        public void LoadFromJsonStream(Stream stream, EasyData.BitOptions rwOptions) {
            // Blocks on the async version.
            LoadFromJsonStreamAsync(stream, rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads Query object from JSON stream (async version)
        /// </summary>
        /// <param name="stream"></param>
        public async Task LoadFromJsonStreamAsync(Stream stream, CancellationToken ct = default(CancellationToken)) {
            // Uses DefaultReadOptions.
            await LoadFromJsonStreamAsync(stream, DefaultReadOptions, ct).ConfigureAwait(false);
        }

        public async Task LoadFromJsonStreamAsync(Stream stream, EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            using var sreader = new StreamReader(stream, System.Text.Encoding.UTF8);
            using var jsonReader = new Newtonsoft.Json.JsonTextReader(sreader);
            // The first read places the reader on the opening StartObject, which ReadFromJsonAsync
            // requires.
            await jsonReader.ReadAsync().ConfigureAwait(false);
            await ReadFromJsonAsync(jsonReader, rwOptions).ConfigureAwait(false);
            // With CloseInput set, Close also closes the StreamReader and the given stream.
            jsonReader.CloseInput = true;
            jsonReader.Close();
        }

        /// <summary>
        /// Loads Query object from JSON JObject
        /// </summary>
        /// <param name="jObject">Newtonsoft.Json.Linq.JObject instance</param>
        public void LoadFromJsonObject(Newtonsoft.Json.Linq.JObject jObject) {
            // Uses DefaultReadOptions.
            LoadFromJsonObject(jObject, DefaultReadOptions);
        }

        public void LoadFromJsonObject(Newtonsoft.Json.Linq.JObject jObject, EasyData.BitOptions rwOptions) {
            // Blocks on the async version.
            LoadFromJsonObjectAsync(jObject, rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads Query object from JSON JObject (async version)
        /// </summary>
        /// <param name="jObject">Newtonsoft.Json.Linq.JObject instance</param>
        public async Task LoadFromJsonObjectAsync(Newtonsoft.Json.Linq.JObject jObject, CancellationToken ct = default(CancellationToken)) {
            // Uses DefaultReadOptions.
            await LoadFromJsonObjectAsync(jObject, DefaultReadOptions, ct).ConfigureAwait(false);
        }

        public async Task LoadFromJsonObjectAsync(Newtonsoft.Json.Linq.JObject jObject, EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            using var jsonReader = jObject.CreateReader();
            // Moves the token reader onto the object's start, as ReadFromJsonAsync requires.
            await jsonReader.ReadAsync(ct).ConfigureAwait(false);
            await ReadFromJsonAsync(jsonReader, rwOptions, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads Query object from JSON-serialized string
        /// </summary>
        /// <param name="json"></param>
        public void LoadFromJsonString(string json) {
            // Uses DefaultReadOptions.
            LoadFromJsonString(json, DefaultReadOptions);
        }

        public void LoadFromJsonString(string json, EasyData.BitOptions rwOptions) {
            // Blocks on the async version.
            LoadFromJsonStringAsync(json, rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads Query object from JSON-serialized string (async version)
        /// </summary>
        /// <param name="json"></param>
        public async Task LoadFromJsonStringAsync(string json, CancellationToken ct = default(CancellationToken)) {
            // Uses DefaultReadOptions.
            await LoadFromJsonStringAsync(json, DefaultReadOptions, ct).ConfigureAwait(false);
        }

        public async Task LoadFromJsonStringAsync(string json, EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            using var textReader = new StringReader(json);
            using var jsonReader = new Newtonsoft.Json.JsonTextReader(textReader);
            // Positions the reader on the opening StartObject.
            await jsonReader.ReadAsync().ConfigureAwait(false);
            await ReadFromJsonAsync(jsonReader, rwOptions).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads current state of the query from the given JSON text reader.
        /// </summary>
        /// <param name="reader">Newtonsoft.Json.JsonReader instance</param>
        public void ReadFromJson(Newtonsoft.Json.JsonReader reader) {
            // Uses DefaultReadOptions.
            ReadFromJson(reader, DefaultReadOptions);
        }

        public void ReadFromJson(Newtonsoft.Json.JsonReader reader, EasyData.BitOptions rwOptions) {
            // Blocks on the async version.
            ReadFromJsonAsync(reader, rwOptions).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads current state of the query from the given JSON text reader (async version).
        /// </summary>
        /// <param name="reader">Newtonsoft.Json.JsonReader instance</param>
        public async Task ReadFromJsonAsync(Newtonsoft.Json.JsonReader reader, CancellationToken ct = default(CancellationToken)) {
            // Uses DefaultReadOptions.
            await ReadFromJsonAsync(reader, DefaultReadOptions, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// The reader must already be on a StartObject. The selected parts enter update mode and
        /// are cleared before reading, and the others keep their content. Each pass reads one
        /// property name and lets ReadOnePropFromJsonAsync consume its value, leaving the reader on
        /// the value's last token so that the next read lands on the next name or the closing
        /// EndObject.
        /// </summary>
        public async Task ReadFromJsonAsync(Newtonsoft.Json.JsonReader reader, EasyData.BitOptions rwOptions, CancellationToken ct = default(CancellationToken)) {
            bool isColumnsLoading = rwOptions.Contains(QueryReadWriteOptions.Columns);
            bool isConditionsLoading = rwOptions.Contains(QueryReadWriteOptions.Conditions);

            if (isColumnsLoading) {
                Columns.BeginUpdate();
                JustSortedColumns.BeginUpdate();
            }
            if (isConditionsLoading)
                Root.BeginUpdate();

            try {
                if (isColumnsLoading) {
                    Columns.Clear();
                    JustSortedColumns.Clear();
                }

                if (isConditionsLoading)
                    Root.Conditions.Clear();

                // Any other starting token throws BadImageFormatException carrying the reader
                // path.
                if (reader.TokenType != Newtonsoft.Json.JsonToken.StartObject)
                    throw new BadImageFormatException(reader.Path);
                while (await reader.ReadAsync(ct).ConfigureAwait(false) && (reader.TokenType != Newtonsoft.Json.JsonToken.EndObject)) {
                    // After the previous value, the next token is a property name, so Value holds
                    // that name.
                    string propName = reader.Value.ToString();
                    await ReadOnePropFromJsonAsync(reader, propName, rwOptions, ct).ConfigureAwait(false);
                }
            } finally {
                // Update mode ends in finally, in the reverse order of entry, even when a property
                // fails to load.
                if (isColumnsLoading) {
                    JustSortedColumns.EndUpdate();
                    Columns.EndUpdate();
                }
                if (isConditionsLoading)
                    Root.EndUpdate();
            }
        }

        /// <summary>
        /// Reads one property of the query from the given JSON text reader (async version).
        /// Used internannaly for loading queries from JSON.
        /// </summary>
        /// <param name="reader">Newtonsoft.Json.JsonReader instance</param>
        protected virtual async Task ReadOnePropFromJsonAsync(Newtonsoft.Json.JsonReader reader, string propName, EasyData.BitOptions rwOptions, CancellationToken ct) {
            // Receives the reader on a property name and must consume exactly that property's
            // value. Subclasses handle their own names and call this for the rest. Unknown names
            // are skipped, so unknown properties in the JSON are ignored.
            switch (propName) {
                case "id":
                    Id = await reader.ReadAsStringAsync(ct).ConfigureAwait(false);
                    break;
                case "name":
                    Name = await reader.ReadAsStringAsync(ct).ConfigureAwait(false);
                    break;
                case "modelId":
                    // The id is stored first and then resolved. A resolved model different from
                    // the current one clears columns and conditions already read, so "modelId"
                    // must come before "cols" and "root".
                    _modelId = await reader.ReadAsStringAsync(ct).ConfigureAwait(false);
                    await ResolveDataModelAsync(_modelId, ct).ConfigureAwait(false);
                    break;
                case "desc":
                    if (rwOptions.Contains(QueryReadWriteOptions.Description))
                        Description = await reader.ReadAsStringAsync(ct).ConfigureAwait(false);
                    else
                        await reader.SkipAsync(ct).ConfigureAwait(false);
                    break;
                case "dm":
                    // Moves onto the value, which must be an object; anything else throws
                    // BadJsonFormatException.
                    await reader.ReadAsync(ct).ConfigureAwait(false);
                    if (reader.TokenType != Newtonsoft.Json.JsonToken.StartObject) 
                        throw new BadJsonFormatException(reader.Path);
                    while (await reader.ReadAsync(ct).ConfigureAwait(false) && (reader.TokenType != Newtonsoft.Json.JsonToken.EndObject)) {
                        // A "path" entry is used only when StoreModelPath is set, and it needs a
                        // current model because the file loads into that model. A path to a file
                        // that does not exist is ignored. Other entries are skipped.
                        if (reader.Value.ToString() == "path" && StoreModelPath) {
                            CheckDataModel();
                            var path = await reader.ReadAsStringAsync(ct).ConfigureAwait(false);
                            if (path != null) {
                                if (File.Exists(path)) {
                                    using var fstream = new FileStream(path, FileMode.Open);
                                    await _model.LoadFromJsonStreamAsync(fstream, ct).ConfigureAwait(false);
                                }
                            }
                        } else {
                            await reader.SkipAsync(ct).ConfigureAwait(false);
                        }
                    }
                    break;
                case "timezoneOffset":
                    // A JSON null becomes 0.
                    TimezoneOffset = await reader.ReadAsInt32Async(ct).ConfigureAwait(false) ?? 0;
                    break;
                case "locale":
                    LocaleId = await reader.ReadAsStringAsync(ct).ConfigureAwait(false);
                    break;
                case "cols":
                    // Requires a model because columns resolve attributes. The extra read moves
                    // onto the value's first token before the store reads it.
                    if (rwOptions.Contains(QueryReadWriteOptions.Columns)) {
                        CheckDataModel();
                        await reader.ReadAsync(ct).ConfigureAwait(false);
                        await Columns.ReadFromJsonAsync(reader, ct).ConfigureAwait(false);
                    } else {
                        await reader.SkipAsync(ct).ConfigureAwait(false);
                    }
                    break;
                case "justsortcols":
                    // Same rules as "cols", for the sort-only store.
                    if (rwOptions.Contains(QueryReadWriteOptions.Columns)) {
                        CheckDataModel();
                        await reader.ReadAsync(ct).ConfigureAwait(false);
                        await JustSortedColumns.ReadFromJsonAsync(reader, ct).ConfigureAwait(false);
                    } else {
                        await reader.SkipAsync(ct).ConfigureAwait(false);
                    }
                    break;
                case "root":
                    // Requires a model. The conditions are read into Root, which was cleared at
                    // the start of the load.
                    if (rwOptions.Contains(QueryReadWriteOptions.Conditions)) {
                        CheckDataModel();
                        await reader.ReadAsync(ct).ConfigureAwait(false);
                        await Root.ReadFromJsonAsync(reader, ct).ConfigureAwait(false);
                    } else {
                        await reader.SkipAsync(ct).ConfigureAwait(false);
                    }
                    break;
                case "extraConds":
                    // Read only when rwOptions.Contains accepts the raw mask cast here; otherwise
                    // the value is skipped.
                    if (rwOptions.Contains((EasyData.BitOptions)39ul)) {
                        await reader.ReadAsync(ct).ConfigureAwait(false);
                        await ExtraConditions.ReadFromJsonAsync(reader, ct).ConfigureAwait(false);
                    } else {
                        await reader.SkipAsync(ct).ConfigureAwait(false);
                    }
                    break;
                case "extraData":
                    // Moves onto the value. ReadFromAsync then reads the whole value, leaving the
                    // reader on its last token, and the result replaces the previous bag.
                    await reader.ReadAsync(ct).ConfigureAwait(false);
                    var eData = await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false);
                    ExtraData = eData.ToObject<ExpandoObject>();
                    break;
                case "innerData":
                    // Same as "extraData", for the inner bag that Aggregation reads from.
                    await reader.ReadAsync(ct).ConfigureAwait(false);
                    var iData = await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false);
                    InnerData = iData.ToObject<ExpandoObject>();
                    break;
                case "dds":
                    // Moves onto the value and lets the drill-down store read it with the same
                    // options.
                    await reader.ReadAsync(ct).ConfigureAwait(false);
                    await DrillDowns.ReadFromJsonAsync(reader, rwOptions, ct).ConfigureAwait(false);
                    break;
                default:
                    await reader.SkipAsync(ct).ConfigureAwait(false);
                    break;
            }
        }



        /// <summary>
        /// Set by AddDrillDown. CreateParentColumnExpr requires it.
        /// </summary>
        public bool IsDrillDown { get; internal set; }


        /// <summary>
        /// Thrown by the attribute and operator lookups, CheckDataModel and Validate.
        /// </summary>
        public class Error : Exception
        {
            public Error(string msg) : base(msg) { }
        }


        /// <summary>
        /// The model's CreateQuery builds the child with this query as parent, so a model can
        /// supply its own query type. The child is marked as a drill-down before it joins the
        /// store, and it is written out with this query.
        /// </summary>
        public Query AddDrillDown() {
            Query result = Model.CreateQuery(this);
            result.IsDrillDown = true;
            DrillDowns.Add(result);
            return result;
        }

        /// <summary>
        /// Identity in the base query. Subclasses can rewrite expressions here.
        /// </summary>
        protected internal virtual EqExpression PostProcessExpr(EqExpression expr) {
            return expr;
        }
    }
}
