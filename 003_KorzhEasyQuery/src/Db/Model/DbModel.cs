/*
 * The DB side of the model and the query: a model with tables, links and macros whose attributes
 * map to columns or SQL expressions of tables; a query over such a model that knows which tables
 * it uses; and the SQL forms of expressions and column aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EasyData;
using Newtonsoft.Json.Linq;

namespace Korzh.EasyQuery.Db
{
    /// <summary>
    /// Gathers the values that DbModel.CreateEntityAttr(descriptor) copies onto a new DbEntityAttr;
    /// a default instance has Kind Data, DataType Unknown and an empty Tables list.
    /// </summary>
    public class DbEntityAttrDescriptor
    {
        public DbEntityAttrDescriptor() { }

        /// <summary>
        /// The tables parameter is a single table: when it is not null it becomes the only entry of
        /// Tables, otherwise Tables stays empty.
        /// </summary>
        public DbEntityAttrDescriptor(Entity parent, EntityAttrKind kind, string expression, Table tables = null)
        {
            Parent = parent;
            Kind = kind;
            Expression = expression;
            if (tables != null) Tables.Add(tables);
        }

        public Entity Parent { get; set; }
        public EntityAttrKind Kind { get; set; } = EntityAttrKind.Data;
        public string Expression { get; set; }
        public string Caption { get; set; }
        public DataType DataType { get; set; } = DataType.Unknown;
        public List<Table> Tables { get; set; } = new List<Table>();
    }

    public class DbEntityAttr : EntityAttr
    {
        public DbEntityAttr(Entity entity) : base(entity) { }

        /// <summary>
        /// The first table qualifies the column name in GetSqlName, while GetUsedTables adds every
        /// table listed here to a query's table set.
        /// </summary>
        public TableList Tables { get; } = new TableList();
        /// <summary>SQL template around the attribute's expression, {expr} standing for it.</summary>
        public string CustomFunc { get; set; }
        public bool UseCustomFuncInOrderBy { get; set; }
        /// <summary>A virtual attribute is an SQL expression; a data attribute a column of its first table.</summary>
        public bool IsVirtual => Kind == EntityAttrKind.Virtual;
        public bool IsAggregate { get; set; }

        /// <summary>The column name (quoted when the attribute is), qualified by its table when withTable is set.</summary>
        public string GetSqlName(SqlFormats formats, bool withTable)
        {
            // Expr is the column name for a data attribute; when the attribute is quoted it is
            // wrapped in the dialect's identifier quotes, so "Name" under MsSqlServer formats
            // becomes "[Name]".
            var name = IsQuoted ? formats.QuoteIdentifier(Expr) : Expr;
            // Only the first table is used as the prefix; with no tables the bare name is returned
            // even when withTable is set.
            if (withTable && Tables.Count > 0) name = Tables[0].GetSqlExpr(formats) + "." + name;
            return name;
        }

        /// <summary>
        /// Virtual attributes, and attributes with no table, give Expr verbatim; every other
        /// attribute gives its table-qualified column name.
        /// </summary>
        public string GetSqlExprWithoutCustomFunc(SqlFormats formats)
            => IsVirtual || Tables.Count == 0 ? Expr : GetSqlName(formats, true);

        public string GetSqlExpr(SqlFormats formats)
        {
            var expr = GetSqlExprWithoutCustomFunc(formats);
            // Every "{expr}" in the template is replaced, so the template "YEAR({expr})" with the
            // expression "Orders.[Date]" gives "YEAR(Orders.[Date])"; an empty template leaves the
            // expression as it is.
            return string.IsNullOrEmpty(CustomFunc) ? expr : CustomFunc.Replace("{expr}", expr);
        }

        public override void CopyFrom(EntityAttr source)
        {
            base.CopyFrom(source);
            // The database-specific fields are copied only from another DbEntityAttr; any other
            // source gets only the base copy.
            if (source is DbEntityAttr db) {
                Tables.Clear();
                // The same Table objects are added, not copies, so both attributes refer to the
                // model's tables.
                Tables.AddRange(db.Tables);
                CustomFunc = db.CustomFunc;
                UseCustomFuncInOrderBy = db.UseCustomFuncInOrderBy;
                IsAggregate = db.IsAggregate;
            }
        }

        protected override void WriteJsonProps(JObject obj)
        {
            // Tables are written by alias and resolved again by alias on reading, so each alias
            // has to match a table of the model.
            obj["tables"] = new JArray(Tables.Select(t => t.Alias));
            if (!string.IsNullOrEmpty(CustomFunc)) obj["customFunc"] = CustomFunc;
            if (IsAggregate) obj["aggr"] = true;
        }

        protected override void ReadJsonProps(JObject obj)
        {
            Tables.Clear();
            // The cast throws when the attribute belongs to a model that is not a DbModel.
            var model = (DbModel)Model;
            foreach (var alias in (obj["tables"] as JArray) ?? new JArray()) {
                var table = model.Tables.FindByAlias((string)alias);
                // Aliases with no matching table are skipped without an error, and a missing
                // "tables" array leaves Tables empty.
                if (table != null) Tables.Add(table);
            }
            CustomFunc = (string)obj["customFunc"];
            // A missing "aggr" flag reads as false, which matches the writer leaving it out when
            // false.
            IsAggregate = (bool?)obj["aggr"] ?? false;
        }
    }

    public class MacroValue
    {
        public MacroValue(string name, string value) { Name = name; Value = value; }
        public string Name { get; }
        public string Value { get; }
    }

    /// <summary>
    /// A data model whose attributes map onto the tables in Tables, joined through Links.
    /// </summary>
    public class DbModel : DataModel
    {
        public TableList Tables { get; } = new TableList();
        public TableLinkList Links { get; } = new TableLinkList();
        /// <summary>When set, this table (by name or alias) always opens the FROM clause.</summary>
        public string PrimaryTableName { get; set; } = "";
        /// <summary>Values of the ${Name} macros in conditions.</summary>
        public Dictionary<string, string> Macros { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// An unknown macro yields a MacroValue with an empty value rather than null, and lookup
        /// ignores case because of the Macros comparer.
        /// </summary>
        public MacroValue GetMacroValue(string name)
            => new MacroValue(name, Macros.TryGetValue(name, out var value) ? value : "");

        /// <summary>
        /// Every attribute the base model creates through this override is a DbEntityAttr, which
        /// the cast in the descriptor overload relies on.
        /// </summary>
        public override EntityAttr CreateEntityAttr(Entity entity) => new DbEntityAttr(entity);

        public DbEntityAttr CreateEntityAttr(DbEntityAttrDescriptor descriptor)
        {
            // A descriptor without a parent gets the root entity.
            var attr = (DbEntityAttr)CreateEntityAttr(descriptor.Parent ?? EntityRoot);
            attr.Kind = descriptor.Kind;
            // A null expression becomes an empty string, and the caption is changed only when the
            // descriptor gives one.
            attr.Expr = descriptor.Expression ?? "";
            if (descriptor.Caption != null) attr.Caption = descriptor.Caption;
            attr.DataType = descriptor.DataType;
            // A table listed twice in the descriptor is added only once.
            foreach (var t in descriptor.Tables) if (!attr.Tables.Contains(t)) attr.Tables.Add(t);
            return attr;
        }

        /// <summary>
        /// Queries made by the model are DbQuery instances, which accept this model in
        /// CheckModelObject.
        /// </summary>
        public override Query CreateQuery(Query parent = null) => new DbQuery(this, parent);

        /// <summary>Adds a copy of the table under another alias.</summary>
        public DbTable CreateTableAlias(DbTable table, string alias)
        {
            // The copy keeps the name, schema, database name, quoting, priority and extra
            // condition, but none of the links of the source table.
            var result = new DbTable {
                Name = table.Name, Alias = alias, SchemaName = table.SchemaName, DBName = table.DBName,
                IsQuoted = table.IsQuoted, Priority = table.Priority, ExtraCondition = table.ExtraCondition
            };
            // The new table is appended without checking whether the alias is already used.
            Tables.Add(result);
            return result;
        }

        /// <summary>Gives the attribute an id "Entity.Caption" (or its expression), made unique with a number.</summary>
        public void AssignEntityAttrID(EntityAttr attr)
        {
            // The caption is preferred over the expression, and all whitespace is removed, so the
            // caption "Order Date" gives the part "OrderDate".
            var entityName = attr.Entity?.Name ?? "";
            var name = !string.IsNullOrEmpty(attr.Caption) ? attr.Caption : attr.Expr;
            var baseId = Utils.ComposeKey(entityName, Regex.Replace(name ?? "", @"\s", ""));
            var id = baseId;
            // If another attribute already has the id, the suffixes 1, 2, … are tried in turn
            // ("X", then "X1", "X2"); an id that belongs to this same attribute is kept.
            for (int n = 1; FindEntityAttr(id) != null && FindEntityAttr(id) != attr; n++) id = baseId + n;
            attr.Id = id;
        }

        public override void Clear()
        {
            base.Clear();
            // Links are removed one at a time from a snapshot, so the removals do not disturb the
            // enumeration.
            foreach (var link in Links.ToList()) Links.Remove(link);
            Tables.Clear();
        }

        protected override void WriteJsonProps(JObject obj)
        {
            obj["primaryTable"] = PrimaryTableName;
            // "expr" is written only for a VirtualTable and is null for every other table;
            // ReadJsonProps uses it to choose which table type to create.
            obj["tables"] = new JArray(Tables.Select(t => new JObject {
                ["name"] = t.Name, ["alias"] = t.Alias, ["schema"] = t.SchemaName, ["extraCond"] = t.ExtraCondition,
                ["priority"] = t.Priority, ["quoted"] = t.IsQuoted, ["expr"] = (t as VirtualTable)?.Expr
            }));
            // Links refer to their tables by alias, so they are read back only after the tables.
            obj["links"] = new JArray(Links.Select(l => new JObject {
                ["t1"] = l.Table1.Alias, ["t2"] = l.Table2.Alias, ["type"] = (int)l.LinkType, ["condExpr"] = l.ConditionExpr,
                ["enabled"] = l.IsEnabled, ["oblig"] = l.IsObligatory, ["quote"] = l.QuoteFields,
                ["conds"] = new JArray(l.Conditions.Select(c => new JObject {
                    ["type"] = (int)c.CondType, ["e1"] = c.Expr1, ["e2"] = c.Expr2, ["op"] = c.Operator }))
            }));
        }

        protected override void ReadJsonProps(JObject obj)
        {
            PrimaryTableName = (string)obj["primaryTable"] ?? "";
            // Tables are added to the current list without clearing it first, and a missing
            // "tables" array adds nothing.
            foreach (JObject t in (obj["tables"] as JArray) ?? new JArray()) {
                // Only a string "expr" makes a VirtualTable; a JSON null or a missing value gives
                // a DbTable.
                Table table = t["expr"]?.Type == JTokenType.String ? new VirtualTable { Expr = (string)t["expr"] } : new DbTable();
                table.Name = (string)t["name"];
                table.Alias = (string)t["alias"];
                table.SchemaName = (string)t["schema"] ?? "";
                table.ExtraCondition = (string)t["extraCond"] ?? "";
                table.Priority = (int?)t["priority"] ?? 0;
                table.IsQuoted = (bool?)t["quoted"] ?? false;
                Tables.Add(table);
            }
            foreach (JObject l in (obj["links"] as JArray) ?? new JArray()) {
                // Aliases are looked up among the tables read just above; an unknown alias leaves
                // Table1 or Table2 null.
                var link = new TableLink {
                    Table1 = Tables.FindByAlias((string)l["t1"]), Table2 = Tables.FindByAlias((string)l["t2"]),
                    LinkType = (TableLinkType)((int?)l["type"] ?? 0), ConditionExpr = (string)l["condExpr"] ?? "",
                    IsEnabled = (bool?)l["enabled"] ?? true, IsObligatory = (bool?)l["oblig"] ?? false, QuoteFields = (bool?)l["quote"] ?? false
                };
                // A condition without an operator gets "=", and a missing type reads as 0.
                foreach (JObject c in (l["conds"] as JArray) ?? new JArray())
                    link.AddCondition((LinkCondType)((int?)c["type"] ?? 0), (string)c["e1"], (string)c["e2"], (string)c["op"] ?? "=");
                Links.Add(link);
            }
        }
    }

    /// <summary>What to do when two tables of a query have no path of links between them.</summary>
    public enum NoPathResolution { Error, ForceCrossJoins, Ignore }

    /// <summary>An expression written in SQL.</summary>
    public class CustomSqlExpr : EqExpression
    {
        /// <summary>
        /// Value holds the SQL text and Text the text shown to the user.
        /// </summary>
        public CustomSqlExpr(DataModel model) : base(model) { }
        public CustomSqlExpr(DataModel model, string sql, DataType dataType = DataType.Unknown) : base(model)
        {
            Value = sql;
            DataType = dataType;
        }

        /// <summary>
        /// The tag has to match the one DbExpressionsCreator checks, or stored expressions cannot
        /// be created again when read.
        /// </summary>
        public override string Tag => "SQL";

        protected override void WriteJsonProps(JObject obj)
        {
            obj["sql"] = Value;
            obj["dtype"] = (int)DataType;
            // "txt" is written only when it differs from the SQL, and on reading a missing "txt"
            // falls back to the SQL.
            if (Text != Value) obj["txt"] = Text;
        }

        protected override void ReadJsonProps(JObject obj)
        {
            Value = (string)obj["sql"] ?? "";
            // A missing "dtype" gives the enum value 0.
            DataType = (DataType)((int?)obj["dtype"] ?? 0);
            Text = (string)obj["txt"] ?? Value;
        }
    }

    public class DbExpressionsCreator : IExpressionCreator
    {
        /// <summary>
        /// Returns null for every tag other than "SQL".
        /// </summary>
        public EqExpression Create(DataModel model, string tag) => tag == "SQL" ? new CustomSqlExpr(model) : null;
    }

    public class DbQuery : Query
    {
        static DbQuery()
        {
            // Runs once, before the first DbQuery is created or any of its static members are
            // used, so that "SQL" expressions can be created after that.
            EqExpression.RegisterCreator(new DbExpressionsCreator());
        }

        public DbQuery(DataModel model) : base(model) { }

        public DbQuery(DataModel model, Query parent) : base(model, parent) { }


        public SqlExtras Options { get; } = new SqlExtras();

        /// <summary>
        /// By default, two tables with no path of links between them are treated as an error.
        /// </summary>
        public NoPathResolution NoPathResolution { get; set; } = NoPathResolution.Error;

        protected override void CheckModelObject(DataModel model)
        {
            // Throws this namespace's Error, not System.Exception, when the model is not a
            // DbModel.
            if (!(model is DbModel))
                throw new Error("DbQuery needs a DbModel");
        }

        /// <summary>
        /// The subquery shares the model and takes this query as its parent.
        /// </summary>
        public override Query CreateSubQuery() => new DbQuery(base.Model, this);

        /// <summary>Tables of the enabled columns, then of the sort-only columns, then of the
        /// enabled conditions (with extra conditions), each once, in that order.</summary>
        public TableList GetUsedTables()
        {
            var result = new TableList();
            // Disabled sort-only columns are skipped too, because the filter applies to the joined
            // sequence. For example, a column on Orders and a condition on Customers give [Orders,
            // Customers].
            foreach (var col in Columns.Concat(JustSortedColumns).Where(c => c.IsEnabled))
                AddAttrTables(col.Expr, result);
            // A disabled root adds nothing, because CollectUsedTables returns at once for a
            // disabled condition.
            Root.CollectUsedTables(result);
            ExtraConditions.CollectUsedTables(result);
            return result;
        }

        internal static void AddAttrTables(EqExpression expr, TableList tables)
        {
            // Expressions that are not attributes, or whose attribute is not a DbEntityAttr, add
            // no tables.
            if (expr?.Attribute is DbEntityAttr attr)
                foreach (var t in attr.Tables)
                    if (!tables.Contains(t)) tables.Add(t);
        }

        /// <summary>
        /// Unlike GetUsedTables, columns are taken whether they are enabled or not, and each entity
        /// is listed once in the order it is first met.
        /// </summary>
        public IEnumerable<Entity> GetUsedEntities()
        {
            var entities = new List<Entity>();
            void Add(EntityAttr attr) { if (attr?.Entity != null && !entities.Contains(attr.Entity)) entities.Add(attr.Entity); }
            foreach (var col in Columns.Concat(JustSortedColumns)) Add(col.BaseAttr);
            Root.Scan(c => { foreach (var e in c.Expressions) Add(e?.Attribute); }, true);
            return entities;
        }
    }

    public static class DbQueryExtensions
    {
        /// <summary>Adds the tables of the condition's attribute expressions (for a group, of its
        /// enabled conditions) to the list, each once.</summary>
        public static void CollectUsedTables(this Condition condition, TableList tables)
        {
            // A disabled group skips its whole subtree, including enabled conditions inside it.
            if (!condition.IsEnabled) return;
            if (condition.IsGroup) {
                foreach (var c in condition.Conditions) c.CollectUsedTables(tables);
            }
            else {
                foreach (var expr in condition.Expressions) DbQuery.AddAttrTables(expr, tables);
            }
        }

        /// <summary>The SQL of an expression: a column (or attribute expression), an aggregate
        /// function over its argument, custom SQL, or a constant literal.</summary>
        public static string GetSqlExpr(this EqExpression expr, SqlFormats formats, SqlExtras extras = null)
        {
            switch (expr) {
                case null:
                    return "";
                case EntityAttrExpr attrExpr:
                    // An attribute that is not a DbEntityAttr falls back to the expression's
                    // Value.
                    return attrExpr.Attribute is DbEntityAttr attr ? attr.GetSqlExpr(formats) : attrExpr.Value;
                case AggrFuncExpr aggr:
                    var arg = aggr.Argument.GetSqlExpr(formats, extras);
                    // Without a function definition the id wraps the argument, so "SUM" with
                    // "Orders.[Total]" gives "SUM(Orders.[Total])"; otherwise "{expr1}" in the
                    // function's template is replaced.
                    return aggr.Function != null ? aggr.Function.Expr.Replace("{expr1}", arg) : aggr.FuncId + "(" + arg + ")";
                case CustomSqlExpr custom:
                    return custom.Value;
                case ConstExpr c:
                    // Quoted types double any single quotes, so the string O'Brien becomes
                    // 'O''Brien'; numbers and other unquoted types are emitted as they are.
                    return formats.IsQuotedType(c.DataType) ? "'" + c.Value.Replace("'", "''") + "'" : c.Value;
                default:
                    return expr.Value;
            }
        }

        /// <summary>Whether the column gets an alias (AS ...) in SELECT.</summary>
        public static bool UseAlias(this QueryColumn column, SqlFormats formats)
        {
            switch (formats.UseColumnAliases) {
                case ColumnAliasesUsage.Always: return true;
                case ColumnAliasesUsage.Never: return false;
                // Under IfNeeded, a column whose expression is not an attribute always gets an
                // alias; an attribute column gets one only when its caption differs from its
                // expression text.
                default: return !(column.Expr is EntityAttrExpr) || column.Caption != column.Expr.Text;
            }
        }

        /// <summary>The column's caption as an alias: quoted, or with non-word characters replaced when not quoted.</summary>
        public static string GetAlias(this QueryColumn column, SqlFormats formats)
        {
            var caption = column.Caption;
            // When aliases are quoted, closing quote characters are first removed from the
            // caption, so "Sum [x]" under MsSqlServer becomes "[Sum [x]". When they are not
            // quoted, non-word characters become underscores, so "Order Total" becomes
            // "Order_Total".
            return formats.QuoteColumnAlias
                ? formats.QuoteIdentifier(caption.Replace(formats.IdentQuote2.ToString(), ""))
                : Regex.Replace(caption, @"\W", "_");
        }
    }
}
