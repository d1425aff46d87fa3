/*
 * Tables of a DB model and the links between them. A link registers itself in both of its tables'
 * link lists when its tables are set, which is what the path finder walks; removing it from the
 * model's list takes it out of them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Korzh.EasyQuery.Db
{
    public class Table
    {
        private string _alias;

        public string Name { get; set; } = "";
        /// <summary>The name the table goes by in the query; the table name when none is set.</summary>
        public string Alias { get => string.IsNullOrEmpty(_alias) ? Name : _alias; set => _alias = value; }
        public string SchemaName { get; set; } = "";
        /// <summary>SQL added to WHERE whenever the table is used.</summary>
        public string ExtraCondition { get; set; } = "";
        public int Priority { get; set; }
        public bool IsQuoted { get; set; }
        public List<TableLink> Links { get; } = new List<TableLink>();

        public string FullName => string.IsNullOrEmpty(SchemaName) ? Name : SchemaName + "." + Name;

        public string GetTableName() => Alias;

        /// <summary>Weight of the table as a step of a join path.</summary>
        public int GetWeight() => Priority;

        private string Quote(SqlFormats formats, string name) => IsQuoted ? formats.QuoteIdentifier(name) : name;

        /// <summary>The table's own name in SQL, with its schema when the dialect uses schemas.</summary>
        public virtual string GetSqlName(SqlFormats formats)
        {
            var name = Quote(formats, Name);
            if (formats.UseSchema && !string.IsNullOrEmpty(SchemaName))
                name = Quote(formats, SchemaName) + "." + name;
            return name;
        }

        /// <summary>How columns of the table are qualified: its alias, or its name when it has none.</summary>
        public virtual string GetSqlExpr(SqlFormats formats)
            => Alias != Name ? Quote(formats, Alias) : GetSqlName(formats);

        public string GetPrimalExpr(SqlFormats formats) => GetSqlExpr(formats);

        /// <summary>The table in the FROM clause: name plus alias when the alias differs.</summary>
        public virtual string GetFromExpr(SqlFormats formats)
            => Alias != Name ? GetSqlName(formats) + " " + Quote(formats, Alias) : GetSqlName(formats);

        public override string ToString() => Alias;
    }

    public class DbTable : Table
    {
        public string DBName { get; set; } = "";
    }

    /// <summary>A table given by an SQL expression (a sub-select).</summary>
    public class VirtualTable : Table
    {
        public string Expr { get; set; } = "";

        public override string GetSqlName(SqlFormats formats) => "(" + Expr + ")";
        public override string GetSqlExpr(SqlFormats formats) => IsQuoted ? formats.QuoteIdentifier(Alias) : Alias;
        public override string GetFromExpr(SqlFormats formats) => "(" + Expr + ") " + GetSqlExpr(formats);
    }

    public class TableList : List<Table>
    {
        public Table FindByName(string name) => Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        public Table FindByAlias(string alias) => Find(t => string.Equals(t.Alias, alias, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Simple: a column of Table1 compared with a column of Table2. Constant: a column of Table1
    /// compared with a constant value.
    /// </summary>
    public enum LinkCondType { Simple, Constant }

    /// <summary>
    /// Inner, Left (outer, Table1 kept) and Right (outer, Table2 kept), Full, Cross and CrossApply
    /// are join kinds; One, Multi and Master tell the kind of the relation and join as INNER.
    /// </summary>
    public enum TableLinkType { Inner, Left, Right, Full, Cross, CrossApply, One, Multi, Master }

    public class TableLink
    {
        public class Condition
        {
            public Condition(TableLink link) { Link = link; }
            public TableLink Link { get; }
            public LinkCondType CondType { get; set; } = LinkCondType.Simple;
            public string Expr1 { get; set; }
            public string Expr2 { get; set; }
            public string Operator { get; set; } = "=";

            public string GetSqlExpr(SqlFormats formats)
            {
                var left = Link.Table1.GetSqlExpr(formats) + "." + Link.QuoteField(formats, Expr1);
                var right = CondType == LinkCondType.Constant ? Expr2 : Link.Table2.GetSqlExpr(formats) + "." + Link.QuoteField(formats, Expr2);
                return left + " " + Operator + " " + right;
            }

            public override string ToString() => Expr1 + Operator + Expr2;
        }

        private Table _table1, _table2;

        public Table Table1 {
            get => _table1;
            set { _table1?.Links.Remove(this); _table1 = value; if (value != null && !value.Links.Contains(this)) value.Links.Add(this); }
        }

        public Table Table2 {
            get => _table2;
            set { _table2?.Links.Remove(this); _table2 = value; if (value != null && !value.Links.Contains(this)) value.Links.Add(this); }
        }

        /// <summary>Sets the table without registering the link in the table's links.</summary>
        public void SetTable1Silently(Table table) => _table1 = table;
        public void SetTable2Silently(Table table) => _table2 = table;

        public TableLinkType LinkType { get; set; } = TableLinkType.Inner;
        public List<Condition> Conditions { get; } = new List<Condition>();
        /// <summary>A join expression written by hand; when set it is used instead of the conditions.</summary>
        public string ConditionExpr { get; set; } = "";
        public bool IsEnabled { get; set; } = true;
        public bool IsObligatory { get; set; }
        public bool UseHash { get; set; }
        public bool QuoteFields { get; set; }

        internal string QuoteField(SqlFormats formats, string field) => QuoteFields ? formats.QuoteIdentifier(field) : field;

        public Condition AddCondition(LinkCondType condType, string expr1, string expr2, string op)
        {
            var cond = new Condition(this) { CondType = condType, Expr1 = expr1, Expr2 = expr2, Operator = op };
            Conditions.Add(cond);
            return cond;
        }

        public string GetSqlExpr(SqlFormats formats)
        {
            if (!string.IsNullOrEmpty(ConditionExpr)) return ConditionExpr;
            return string.Join(" AND ", Conditions.Select(c => c.GetSqlExpr(formats)));
        }

        public override string ToString()
            => $"{_table1?.Alias}-{_table2?.Alias}:" + string.Join(",", Conditions.Select(c => c.ToString()));
    }

    public class TableLinkList : List<TableLink>
    {
        /// <summary>Links between the two tables, in either direction.</summary>
        public IEnumerable<TableLink> FindByTables(Table table1, Table table2)
            => this.Where(l => (l.Table1 == table1 && l.Table2 == table2) || (l.Table1 == table2 && l.Table2 == table1));

        public TableLink FindForeignKeyLink(Table table1, Table table2, string column1, string column2)
            => this.FirstOrDefault(l => l.Table1 == table1 && l.Table2 == table2 && l.Conditions.Any(c => c.Expr1 == column1 && c.Expr2 == column2));

        public new bool Remove(TableLink link)
        {
            link.Table1?.Links.Remove(link);
            link.Table2?.Links.Remove(link);
            return base.Remove(link);
        }
    }

    public class ResultTableNode
    {
        public ResultTableNode(Table table) { Table = table; }
        public Table Table { get; }
        public List<ResultTableNode> ChildNodes { get; } = new List<ResultTableNode>();
        public List<ResultTableNodeLink> Links { get; } = new List<ResultTableNodeLink>();
        public List<TableLink> LinksToParents { get; } = new List<TableLink>();
        public bool IsProcessed { get; set; }

        public ResultTableNode FindNode(Table table)
        {
            if (Table == table) return this;
            foreach (var child in ChildNodes) {
                var found = child.FindNode(table);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class ResultTableNodeLink
    {
        public ResultTableNodeLink(ResultTableNode node1, ResultTableNode node2, TableLink link)
        {
            Node1 = node1; Node2 = node2; TableLink = link;
        }
        public ResultTableNode Node1 { get; }
        public ResultTableNode Node2 { get; }
        public TableLink TableLink { get; }
    }

    public partial class TablePathFinder
    {
        /// <summary>A chain of tables joined by links, with its weight for choosing among paths.</summary>
        public class Path : List<Table>
        {
            public Path() { }
            public Path(Path source) : base(source) { Weight = source.Weight; }
            public Table EndPoint => Count > 0 ? this[Count - 1] : null;
            public int Weight { get; set; }
        }

        public class PathList : List<Path> { }
    }
}
