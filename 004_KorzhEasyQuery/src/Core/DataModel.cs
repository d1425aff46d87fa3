/*
 * The data model a query is built over: a tree of entities holding attributes, the operators and
 * value editors the attributes use, and the aggregate functions columns can apply. Factories are
 * virtual so a DB model can supply its own entity, attribute and query types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EasyData;

namespace Korzh.EasyQuery
{
    public partial class DataModel
    {
        public DataModel()
        {
            EntityRoot = CreateRootEntity();
            Operators = new OperatorList(this);
            Editors = new ValueEditorList();
            AggrFunctions = new AggrFunctionList(this);
            AddDefaultAggrFunctions();
        }

        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";

        /// <summary>The file the model was last loaded from or saved to.</summary>
        public string FilePath { get; protected set; }

        public Entity EntityRoot { get; protected set; }
        public OperatorList Operators { get; }
        public ValueEditorList Editors { get; }
        public AggrFunctionList AggrFunctions { get; }

        public event EventHandler ModelChanged;

        /// <summary>Tells the queries over this model that it changed.</summary>
        public void FireModelChanged() => ModelChanged?.Invoke(this, EventArgs.Empty);

        protected virtual Entity CreateRootEntity()
        {
            return new Entity(this, null) { Name = "Root" };
        }

        public virtual Entity CreateEntity(Entity parent = null)
        {
            return new Entity(this, parent ?? EntityRoot);
        }

        public virtual EntityAttr CreateEntityAttr(Entity entity)
        {
            return new EntityAttr(entity);
        }

        /// <summary>Stands in for an attribute id that the model lacks, so a query keeps it until
        /// Validate reports it or CleanUp removes it.</summary>
        public virtual EntityAttr CreateGhostAttribute(string attrId)
        {
            var attr = CreateEntityAttr(EntityRoot);
            attr.Id = attrId;
            attr.Caption = attrId;
            attr.IsGhost = true;
            return attr;
        }

        public virtual Query CreateQuery(Query parent = null) => new Query(this, parent);

        public EntityAttr FindEntityAttr(string attrId)
        {
            if (string.IsNullOrEmpty(attrId)) return null;
            return EntityRoot.FindAttributeById(attrId);
        }

        public void EnsureEditorExistance(ValueEditor editor)
        {
            if (editor != null && Editors.FindById(editor.Id) == null)
                Editors.Add(editor);
        }

        /// <summary>Default values are written with macros in the ${Name} form.</summary>
        public string FixDefaultValues(string value) => ToNewMacrosFormat(value);

        /// <summary>Turns the older macro forms $(Name) and ${{Name}} into ${Name}.</summary>
        public string ToNewMacrosFormat(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return Utils.MacroRegex.Replace(value, m => "${" + m.Groups[1].Value + "}");
        }

        public virtual void Clear()
        {
            EntityRoot.SubEntities.Clear();
            EntityRoot.Attributes.Clear();
            Operators.Clear();
            Editors.Clear();
        }

        #region Default operators and aggregate functions
        private static readonly DataType[] _stringTypes = { DataType.String, DataType.Memo, DataType.FixedChar };
        private static readonly DataType[] _orderedTypes = { DataType.Byte, DataType.Word, DataType.Int32, DataType.Int64,
            DataType.Float, DataType.Currency, DataType.BCD, DataType.Autoinc, DataType.Date, DataType.Time, DataType.DateTime, DataType.String };

        private Operator AddOperator(string id, string caption, string expr, int operandCount, DataKind kind = DataKind.Scalar,
            string constFormat = "{const}", params DataType[] appliesTo)
        {
            var op = Operators.FindById(id);
            if (op != null) return op;
            op = new Operator(this) { Id = id, Caption = caption, Expr = expr, ConstValueFormat = constFormat };
            op.DisplayFormat = "{expr1} [[" + caption + "]]" + (operandCount == 1 ? " {expr2}" : operandCount == 2 ? " {expr2} [[and]] {expr3}" : "");
            for (int i = 0; i < operandCount; i++)
                op.Operands.Add(new Operand(this, DataType.Unknown, kind, null));
            op.AppliesTo.AddRange(appliesTo);
            Operators.Add(op);
            return op;
        }

        /// <summary>Adds the standard comparison, range, list, text-match and null operators.</summary>
        public virtual void AddDefaultOperators()
        {
            AddOperator("Equal", "is equal to", "{expr1} = {expr2}", 1);
            AddOperator("NotEqual", "is not equal to", "{expr1} <> {expr2}", 1);
            AddOperator("LessThan", "is less than", "{expr1} < {expr2}", 1, DataKind.Scalar, "{const}", _orderedTypes);
            AddOperator("LessOrEqual", "is less than or equal to", "{expr1} <= {expr2}", 1, DataKind.Scalar, "{const}", _orderedTypes);
            AddOperator("GreaterThan", "is greater than", "{expr1} > {expr2}", 1, DataKind.Scalar, "{const}", _orderedTypes);
            AddOperator("GreaterOrEqual", "is greater than or equal to", "{expr1} >= {expr2}", 1, DataKind.Scalar, "{const}", _orderedTypes);
            AddOperator("Between", "is between", "{expr1} BETWEEN {expr2} AND {expr3}", 2, DataKind.Scalar, "{const}", _orderedTypes);
            AddOperator("NotBetween", "is not between", "NOT ({expr1} BETWEEN {expr2} AND {expr3})", 2, DataKind.Scalar, "{const}", _orderedTypes);
            AddOperator("StartsWith", "starts with", "{expr1} LIKE {expr2}", 1, DataKind.Scalar, "{const}{ws}", _stringTypes);
            AddOperator("NotStartsWith", "does not start with", "{expr1} NOT LIKE {expr2}", 1, DataKind.Scalar, "{const}{ws}", _stringTypes);
            AddOperator("Contains", "contains", "{expr1} LIKE {expr2}", 1, DataKind.Scalar, "{ws}{const}{ws}", _stringTypes);
            AddOperator("NotContains", "does not contain", "{expr1} NOT LIKE {expr2}", 1, DataKind.Scalar, "{ws}{const}{ws}", _stringTypes);
            AddOperator("InList", "is in list", "{expr1} IN ({expr2})", 1, DataKind.List);
            AddOperator("NotInList", "is not in list", "{expr1} NOT IN ({expr2})", 1, DataKind.List);
            AddOperator("IsNull", "is empty", "{expr1} IS NULL", 0);
            AddOperator("IsNotNull", "is not empty", "{expr1} IS NOT NULL", 0);
        }

        /// <summary>Count and unique count take any type, sum and average numbers, minimum and maximum
        /// anything ordered (numbers, dates, text).</summary>
        protected virtual void AddDefaultAggrFunctions()
        {
            var all = (DataType[])Enum.GetValues(typeof(DataType));
            var numbers = DataTypeList.RangeDataTypes.Where(t => t != DataType.Date && t != DataType.Time && t != DataType.DateTime).ToArray();
            var ordered = DataTypeList.RangeDataTypes.Concat(_stringTypes).ToArray();
            void Add(string id, string caption, string expr, DataType resultType, DataType[] appliedTo)
            {
                var func = new AggrFunction(id, caption, expr) { ResultType = resultType };
                func.AppliedTo.AddRange(appliedTo);
                AggrFunctions.Add(func);
            }
            Add("COUNT", "Count of", "COUNT({expr1})", DataType.Int64, all);
            Add("CNTD", "Count of unique", "COUNT(DISTINCT {expr1})", DataType.Int64, all);
            Add("SUM", "Sum of", "SUM({expr1})", DataType.Unknown, numbers);
            Add("AVG", "Average of", "AVG({expr1})", DataType.Float, numbers);
            Add("MIN", "Minimum of", "MIN({expr1})", DataType.Unknown, ordered);
            Add("MAX", "Maximum of", "MAX({expr1})", DataType.Unknown, ordered);
        }
        #endregion

        /// <summary>Thrown when the model can't serve a request (e.g. no path between tables).</summary>
        public class Error : Exception
        {
            public Error(string message) : base(message) { }
        }
    }

    public class Entity
    {
        public Entity(DataModel model, Entity parent)
        {
            Model = model;
            Parent = parent;
            Attributes = new EntityAttrList(this);
            SubEntities = new EntityList(this);
        }

        public DataModel Model { get; }
        public Entity Parent { get; internal set; }
        public string Id { get; set; }
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string DbSetName { get; set; }
        public Type ObjType { get; set; }
        public int Index { get; set; } = int.MaxValue;
        public bool UseInConditions { get; set; } = true;
        public bool UseInResult { get; set; } = true;
        public bool UseInSorting { get; set; } = true;
        public EntityAttrList Attributes { get; }
        public EntityList SubEntities { get; }

        /// <summary>True when neither this entity nor any sub-entity holds an attribute.</summary>
        public bool IsEmpty => Attributes.Count == 0 && SubEntities.All(e => e.IsEmpty);

        public EntityAttr FindAttributeById(string id) => FindAttribute(a => a.Id == id);

        /// <summary>First attribute, depth first (own attributes before sub-entities), that matches.</summary>
        public EntityAttr FindAttribute(Predicate<EntityAttr> predicate)
        {
            foreach (var attr in Attributes)
                if (predicate(attr)) return attr;
            foreach (var ent in SubEntities) {
                var attr = ent.FindAttribute(predicate);
                if (attr != null) return attr;
            }
            return null;
        }

        public EntityAttr GetFirstLeaf() => FindAttribute(a => true);

        /// <summary>Names from the top entity below the root down to this one, e.g. "Orders.Customer".</summary>
        public string GetFullName(string separator)
        {
            if (Parent == null) return "";
            var parentName = Parent.GetFullName(separator);
            return string.IsNullOrEmpty(parentName) ? Name : parentName + separator + Name;
        }

        public void Hide()
        {
            UseInConditions = false;
            UseInResult = false;
            UseInSorting = false;
        }

        /// <summary>Calls the actions for this entity's sub-entities and attributes; with deep, for the whole subtree.</summary>
        public void Scan(Action<Entity> entityAction, Action<EntityAttr> attrAction, bool deep)
        {
            if (attrAction != null)
                foreach (var attr in Attributes.ToList()) attrAction(attr);
            foreach (var ent in SubEntities.ToList()) {
                entityAction?.Invoke(ent);
                if (deep) ent.Scan(entityAction, attrAction, true);
            }
        }

        public override string ToString() => Name;
    }

    public class EntityList : List<Entity>
    {
        public EntityList(Entity owner) { Owner = owner; }
        public Entity Owner { get; }

        public new void Add(Entity entity) { entity.Parent = Owner; base.Add(entity); }
        public new void Insert(int index, Entity entity) { entity.Parent = Owner; base.Insert(index, entity); }

        /// <summary>Stable sort by Index; entities without an index keep their order at the end.</summary>
        public void Reorder()
        {
            var sorted = this.Select((e, i) => (e, i)).OrderBy(p => p.e.Index).ThenBy(p => p.i).Select(p => p.e).ToList();
            Clear(); AddRange(sorted);
            foreach (var e in sorted) { e.SubEntities.Reorder(); e.Attributes.Reorder(); }
        }

        public void SortByName() => Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCulture));
    }

    public class EntityAttrList : List<EntityAttr>
    {
        public EntityAttrList(Entity owner) { Owner = owner; }
        public Entity Owner { get; }

        public new void Add(EntityAttr attr) { attr.Entity = Owner; base.Add(attr); }
        public new void Insert(int index, EntityAttr attr) { attr.Entity = Owner; base.Insert(index, attr); }

        public void Reorder()
        {
            var sorted = this.Select((a, i) => (a, i)).OrderBy(p => p.a.Index).ThenBy(p => p.i).Select(p => p.a).ToList();
            Clear(); AddRange(sorted);
        }

        public void SortByCaption() => Sort((a, b) => string.Compare(a.Caption, b.Caption, StringComparison.CurrentCulture));

        public EntityAttr FindAttribute(Predicate<EntityAttr> predicate) => Find(predicate);
    }

    public partial class EntityAttr
    {
        public EntityAttr(Entity entity)
        {
            Entity = entity;
            Operations = new OperatorList(entity?.Model);
        }

        public Entity Entity { get; internal set; }
        public DataModel Model => Entity?.Model;
        public string Id { get; set; }
        public string Caption { get; set; } = "";
        public string Description { get; set; } = "";
        public EntityAttrKind Kind { get; set; } = EntityAttrKind.Data;
        public DataType DataType { get; set; } = DataType.Unknown;
        public int Size { get; set; }
        /// <summary>Position among the entity's attributes; int.MaxValue means not set.</summary>
        public int Index { get; set; } = int.MaxValue;
        public bool IsNullable { get; set; } = true;
        public bool IsQuoted { get; set; }
        public bool IsGhost { get; internal set; }
        public string DisplayFormat { get; set; } = "";
        public string PropName { get; set; }
        /// <summary>The expression the attribute stands for (for a DB model, a column or SQL expression).</summary>
        public string Expr { get; set; } = "";
        public bool UseInConditions { get; set; } = true;
        public bool UseInResult { get; set; } = true;
        public bool UseInSorting { get; set; } = true;
        public EntityAttr LookupAttr { get; set; }
        public OperatorList Operations { get; }

        private ValueEditor _defaultEditor;
        /// <summary>Setting an editor registers it in the model when no editor with its id is there.</summary>
        public ValueEditor DefaultEditor {
            get => _defaultEditor;
            set {
                Model?.EnsureEditorExistance(value);
                _defaultEditor = value;
            }
        }

        public void SetDefaultEditorWithoutChecking(ValueEditor editor) => _defaultEditor = editor;

        /// <summary>Adds each model operator that applies to this attribute's data type.</summary>
        public void FillOperatorsWithDefaults(DataModel model)
        {
            foreach (var op in model.Operators)
                if (op.AppliesTo.Count == 0 || op.AppliesTo.Contains(DataType))
                    if (!Operations.Contains(op)) Operations.Add(op);
        }

        /// <summary>The editor for value slot index of op: the operand's own editor when it has one,
        /// else the attribute's default editor, else a plain editor for the value's type (a date
        /// editor for dates and times, a text editor otherwise).</summary>
        public ValueEditor GetValueEditor(Operator op, int index)
        {
            var operand = op?.GetOperand(index);
            var editor = operand?.Editor ?? DefaultEditor;
            if (editor != null) return editor;
            var dataType = operand == null || operand.DataType == DataType.Unknown ? DataType : operand.DataType;
            return dataType == DataType.Date || dataType == DataType.Time || dataType == DataType.DateTime
                ? new DateValueEditor("DATE_" + dataType, dataType)
                : new TextValueEditor("TEXT");
        }

        /// <summary>The caption with the names of the entities above it, e.g. "Order Total".</summary>
        public string GetFullCaption(string separator = " ")
        {
            var entityName = Entity?.GetFullName(separator);
            return string.IsNullOrEmpty(entityName) ? Caption : entityName + separator + Caption;
        }

        public void Hide()
        {
            UseInConditions = false;
            UseInResult = false;
            UseInSorting = false;
        }

        public virtual void CopyFrom(EntityAttr source)
        {
            Id = source.Id;
            Caption = source.Caption;
            Description = source.Description;
            Kind = source.Kind;
            DataType = source.DataType;
            Size = source.Size;
            Index = source.Index;
            IsNullable = source.IsNullable;
            IsQuoted = source.IsQuoted;
            DisplayFormat = source.DisplayFormat;
            PropName = source.PropName;
            Expr = source.Expr;
            UseInConditions = source.UseInConditions;
            UseInResult = source.UseInResult;
            UseInSorting = source.UseInSorting;
            _defaultEditor = source._defaultEditor;
            LookupAttr = source.LookupAttr;
            Operations.CopyFrom(source.Operations);
        }

        public override string ToString() => Caption;
    }

    public class Operator
    {
        public Operator(DataModel model)
        {
            Model = model;
            Operands = new OperandList(model);
        }

        public DataModel Model { get; }
        public string Id { get; set; }
        public string Caption { get; set; } = "";
        /// <summary>SQL template: {expr1} is the attribute, {expr2}.. the values.</summary>
        public string Expr { get; set; } = "";
        /// <summary>How a constant is written, {const} the value and {ws} the any-wildcard (for LIKE).</summary>
        public string ConstValueFormat { get; set; } = "{const}";
        public string DisplayFormat { get; set; } = "";
        public bool CaseInsensitive { get; set; }
        public OperandList Operands { get; }
        /// <summary>Data types the operator is offered for by default; empty means all.</summary>
        public List<DataType> AppliesTo { get; } = new List<DataType>();

        /// <summary>The text in [[...]] of the display format, else the caption.</summary>
        public string MainText {
            get {
                int start = DisplayFormat?.IndexOf("[[") ?? -1;
                int end = start >= 0 ? DisplayFormat.IndexOf("]]", start) : -1;
                return end > start ? DisplayFormat.Substring(start + 2, end - start - 2) : Caption;
            }
        }

        public Operand DefaultOperand => Operands.Count > 0 ? Operands[0] : new Operand(Model);

        /// <summary>Operand for value slot index (1 is the first value); slots past the list get the last operand.</summary>
        public Operand GetOperand(int index)
        {
            if (Operands.Count == 0) return DefaultOperand;
            int i = Math.Max(0, Math.Min(index - 1, Operands.Count - 1));
            return Operands[i];
        }

        public override string ToString() => Caption;
    }

    public class OperatorList : List<Operator>
    {
        public OperatorList(DataModel model) { Model = model; }
        public DataModel Model { get; }

        public Operator FindById(string id) => Find(o => o.Id == id);

        private static IEnumerable<string> SplitIds(string ids)
            => (ids ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());

        /// <summary>Adds the model's operators named in a comma-separated list; unknown ids are skipped.</summary>
        public void AddByIDs(DataModel model, string ids)
        {
            foreach (var id in SplitIds(ids)) {
                var op = model.Operators.FindById(id);
                if (op != null && !Contains(op)) Add(op);
            }
        }

        public void RemoveByIDs(DataModel model, string ids)
        {
            foreach (var id in SplitIds(ids))
                RemoveAll(o => o.Id == id);
        }

        public void CopyFrom(IEnumerable<Operator> source)
        {
            var items = source.ToList();
            Clear();
            AddRange(items);
        }
    }

    public class ValueEditorList : List<ValueEditor>
    {
        /// <summary>Adds the editor unless this very editor is in the list already.</summary>
        public new void Add(ValueEditor editor)
        {
            if (!Contains(editor)) base.Add(editor);
        }

        public ValueEditor FindById(string id) => id == null ? null : Find(e => e.Id == id);

        public void Remove(Predicate<ValueEditor> predicate) => RemoveAll(predicate);
    }

    /// <summary>An editor whose values come from an SQL statement returning (value, text) rows.</summary>
    public class SqlListValueEditor : ListValueEditor
    {
        public SqlListValueEditor(string id) : base(id) { }
        public SqlListValueEditor(string id, string sql) : base(id) { SQL = sql; }
        public override string Tag => "SQLLIST";
        public override string XmlDefinition => new System.Xml.Linq.XElement("SqlList", new System.Xml.Linq.XElement("SQL", SQL ?? "")).ToString();
        public string SQL { get; set; }
    }

    public class AggrFunction
    {
        public AggrFunction(string id, string caption, string expr)
        {
            Id = id; Caption = caption; Expr = expr;
        }
        public string Id { get; set; }
        public string Caption { get; set; }
        /// <summary>SQL template with {expr1} for the argument.</summary>
        public string Expr { get; set; }
        /// <summary>Type of the result; Unknown means the argument's type.</summary>
        public DataType ResultType { get; set; } = DataType.Unknown;
        /// <summary>Data types of the arguments the function can take.</summary>
        public DataTypeList AppliedTo { get; } = new DataTypeList();
        public override string ToString() => Caption;
    }

    public class AggrFunctionList : List<AggrFunction>
    {
        public AggrFunctionList() { }
        public AggrFunctionList(DataModel model) { }
        public AggrFunction FindById(string id) => Find(f => f.Id == id);
    }
}
