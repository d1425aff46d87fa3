/*
 * The SQL statement a builder fills clause by clause, and the helpers the builder and the model
 * loaders use: a tokenizer for SQL text, SQL type mapping and parameter names, splitting of tables
 * referenced more than once into aliases, and name prettifying for generated models.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EasyData;

namespace Korzh.EasyQuery.Db
{
    public interface ISqlStatement : IQueryStatement
    {
        string SQL { get; }
        string CountSQL { get; }
        QueryParamList Params { get; }
    }

    public class SqlStatement : QueryStatement, ISqlStatement
    {
        private readonly SqlQueryBuilder _builder;

        public SqlStatement(SqlQueryBuilder builder) { _builder = builder; }

        public string SelectClause { get; set; } = "";
        public string FromClause { get; set; } = "";
        public string WhereClause { get; set; } = "";
        public string GroupClause { get; set; } = "";
        public string HavingClause { get; set; } = "";
        public string OrderClause { get; set; } = "";
        public ResultTableNode RootNode { get; set; }
        /// <summary>The SQL as it stood at the end of the last build.</summary>
        public string BuiltSQL { get; set; } = "";
        public string RowNumberAlias => _builder.Formats.RowNumberAlias;

        public void ClearAll()
        {
            SelectClause = FromClause = WhereClause = GroupClause = HavingClause = OrderClause = "";
            BuiltSQL = "";
        }

        public void AddToWhereClause(string text) => WhereClause += text;
        public void AddCondition(string text) => WhereClause += text;
        public void AddToHavingClause(string text) => HavingClause += text;
        public void AddHavingCondition(string text) => HavingClause += text;

        /// <summary>Puts a condition into the ON of the join that brings the table in (as an extra
        /// link to its parent); for the first table of FROM, which has no join, into WHERE.</summary>
        public void AddToAppropriateJoin(Table table, string condition)
        {
            var node = RootNode?.FindNode(table);
            if (node == null || node.LinksToParents.Count == 0) {
                if (!string.IsNullOrEmpty(WhereClause.Trim())) WhereClause += " AND ";
                WhereClause += condition;
                return;
            }
            var first = node.LinksToParents[0];
            var link = new TableLink { ConditionExpr = condition, LinkType = first.LinkType };
            link.SetTable1Silently(first.Table1);
            link.SetTable2Silently(first.Table2);
            node.LinksToParents.Add(link);
        }

        private string Assemble(bool withOrder)
        {
            var eol = _builder.Formats.GetEolSymbol();
            var sb = new StringBuilder("SELECT ");
            sb.Append(SelectClause).Append(eol).Append("FROM ").Append(FromClause);
            if (!string.IsNullOrEmpty(WhereClause.Trim())) sb.Append(eol).Append("WHERE ").Append(WhereClause);
            if (!string.IsNullOrEmpty(GroupClause)) sb.Append(eol).Append("GROUP BY ").Append(GroupClause);
            if (!string.IsNullOrEmpty(HavingClause.Trim())) sb.Append(eol).Append("HAVING ").Append(HavingClause);
            if (withOrder && !string.IsNullOrEmpty(OrderClause) && !_builder.Formats.LegacyPaging)
                sb.Append(eol).Append("ORDER BY ").Append(OrderClause);
            var sql = sb.ToString();
            var portion = _builder.Portion;
            if (withOrder && _builder.Formats.LegacyPaging && portion.Limit > 0)
                sql = $"SELECT * FROM ({sql}) pgd{eol}WHERE {RowNumberAlias} > {portion.Offset} AND {RowNumberAlias} <= {portion.Offset + portion.Limit}";
            return sql;
        }

        /// <summary>The statement assembled from the clauses.</summary>
        public string SQL => FromClause.Length == 0 ? "" : Assemble(true);

        /// <summary>Counts the rows of the statement without its ordering and paging.</summary>
        public string CountSQL => FromClause.Length == 0 ? "" : "SELECT COUNT(*) FROM (" + Assemble(false) + ") cnt";

        public override string Statement { get => SQL; protected set { } }

        public override string ToString() => SQL;
    }

    /// <summary>
    /// Splits SQL text into tokens. With the plain constructor, words (letters, digits, _, quotes and
    /// brackets) are tokens, "." is a token, and each other character is a break token. With a
    /// delimiter set, the text between delimiters (trimmed) and each delimiter are the tokens.
    /// </summary>
    public class StringTokenizer
    {
        public enum TokenType { Word, Break }

        private readonly string _text;
        private readonly string _delimiters;
        private readonly string _quotes;
        private int _pos;

        public StringTokenizer(string text) { _text = text ?? ""; }

        public StringTokenizer(StringBuilder text, string delimiters, string quotes)
        {
            _text = text.ToString();
            _delimiters = delimiters;
            _quotes = quotes ?? "";
        }

        public TokenType LastBreak { get; private set; } = TokenType.Word;

        public string FirstToken() { _pos = 0; return NextToken(); }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || "_\"[]`$@".IndexOf(c) >= 0;

        public string NextToken()
        {
            if (_pos >= _text.Length) return null;
            int start = _pos;
            if (_delimiters != null) {
                if (_delimiters.IndexOf(_text[_pos]) >= 0) { _pos++; LastBreak = TokenType.Break; return _text.Substring(start, 1); }
                char quote = '\0';
                while (_pos < _text.Length && (quote != '\0' || _delimiters.IndexOf(_text[_pos]) < 0)) {
                    char c = _text[_pos];
                    if (quote != '\0') { if (c == quote) quote = '\0'; }
                    else if (_quotes.IndexOf(c) >= 0) quote = c;
                    _pos++;
                }
                LastBreak = TokenType.Word;
                return _text.Substring(start, _pos - start).Trim();
            }
            if (IsWordChar(_text[_pos])) {
                while (_pos < _text.Length && IsWordChar(_text[_pos])) _pos++;
                LastBreak = TokenType.Word;
            }
            else {
                _pos++;
                LastBreak = _text[start] == '.' ? TokenType.Word : TokenType.Break;
            }
            return _text.Substring(start, _pos - start);
        }
    }

    public static class SqlUtils
    {
        private static readonly Regex _aggrRegex = new Regex(@"\b(COUNT|SUM|AVG|MIN|MAX)\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex _fieldRegex = new Regex(@"((?:""[^""]+""|\[[^\]]+\]|`[^`]+`|\w+))\.((?:""[^""]+""|\[[^\]]+\]|`[^`]+`|\w+))");

        /// <summary>The table-qualified fields of an expression that are outside aggregate
        /// functions, each once; these are what a GROUP BY needs for the expression.</summary>
        public static IEnumerable<string> ExcludeFieldsFromExpr(DbModel model, string expr)
        {
            var text = new StringBuilder(expr ?? "");
            Match m;
            while ((m = _aggrRegex.Match(text.ToString())).Success) {
                int depth = 0, i = m.Index + m.Length - 1;
                for (; i < text.Length; i++) {
                    if (text[i] == '(') depth++;
                    else if (text[i] == ')' && --depth == 0) break;
                }
                text.Remove(m.Index, Math.Min(i + 1, text.Length) - m.Index);
            }
            var result = new List<string>();
            foreach (Match f in _fieldRegex.Matches(text.ToString())) {
                var qualifier = f.Groups[1].Value.Trim('"', '[', ']', '`');
                if (model != null && model.Tables.FindByAlias(qualifier) == null && model.Tables.FindByName(qualifier) == null)
                    continue;
                if (!result.Contains(f.Value)) result.Add(f.Value);
            }
            return result;
        }

        public static string ToParameterName(string name) => Regex.Replace(name ?? "", @"\W", "_");

        public static DbType DataTypeToDbType(this DataType dataType)
        {
            switch (dataType) {
                case DataType.Bool: return DbType.Boolean;
                case DataType.Byte: return DbType.Byte;
                case DataType.Word: return DbType.Int16;
                case DataType.Int32: case DataType.Autoinc: return DbType.Int32;
                case DataType.Int64: return DbType.Int64;
                case DataType.Float: return DbType.Double;
                case DataType.Currency: case DataType.BCD: return DbType.Decimal;
                case DataType.Date: return DbType.Date;
                case DataType.Time: return DbType.Time;
                case DataType.DateTime: return DbType.DateTime;
                case DataType.Guid: return DbType.Guid;
                case DataType.Blob: return DbType.Binary;
                default: return DbType.String;
            }
        }
    }

    /// <summary>Where one table is linked to another by several links (several foreign keys), each
    /// link after the first gets its own alias of the referenced table.</summary>
    public class TableSplitter
    {
        private readonly DbModel _model;

        public TableSplitter(DbModel model) { _model = model; }

        public void SplitTablesIntoAliases()
        {
            var groups = _model.Links.GroupBy(l => (l.Table1, l.Table2)).Where(g => g.Count() > 1).ToList();
            foreach (var group in groups) {
                foreach (var link in group.Skip(1)) {
                    if (!(link.Table2 is DbTable target)) continue;
                    var field = link.Conditions.FirstOrDefault()?.Expr1 ?? "";
                    var baseAlias = target.Name + "_" + DbModelLoadingUtils.RemoveID(field);
                    var alias = baseAlias;
                    for (int n = 2; _model.Tables.FindByAlias(alias) != null; n++) alias = baseAlias + n;
                    link.Table2 = _model.CreateTableAlias(target, alias);
                }
            }
        }
    }

    public static class DbModelLoadingUtils
    {
        /// <summary>"customer_orders" or "CustomerOrders" becomes "Customer Orders".</summary>
        public static string PrettifyName(string name, FormatType formatType = FormatType.Standard)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var text = name.Replace('_', ' ').Trim();
            text = Regex.Replace(text, @"(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
            text = Regex.Replace(text, @"\s+", " ");
            var words = text.Split(' ').Select(w => w.Length > 0 ? char.ToUpper(w[0]) + w.Substring(1) : w);
            return string.Join(" ", words);
        }

        /// <summary>Removes a trailing ID (e.g. "CustomerID", "customer_id" give "Customer", "customer").</summary>
        public static string RemoveID(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var result = Regex.Replace(name, @"[_ ]?(ID|Id|id)$", "");
            return result.Length > 0 ? result : name;
        }

        /// <summary>A plural English noun made singular ("Categories" to "Category", "Orders" to "Order").</summary>
        public static string MakeSingle(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            if (name.EndsWith("ies", StringComparison.OrdinalIgnoreCase)) return name.Substring(0, name.Length - 3) + "y";
            if (Regex.IsMatch(name, "(ss|x|ch|sh)es$", RegexOptions.IgnoreCase)) return name.Substring(0, name.Length - 2);
            if (name.EndsWith("s", StringComparison.OrdinalIgnoreCase) && !name.EndsWith("ss", StringComparison.OrdinalIgnoreCase))
                return name.Substring(0, name.Length - 1);
            return name;
        }

        /// <summary>The field that best names a row of the table: Name, Title, a field containing
        /// "name", else the first one.</summary>
        public static string ChooseField(IList<string> fields, string tableName)
        {
            if (fields == null || fields.Count == 0) return null;
            return fields.FirstOrDefault(f => f.Equals("Name", StringComparison.OrdinalIgnoreCase))
                ?? fields.FirstOrDefault(f => f.Equals(MakeSingle(tableName) + "Name", StringComparison.OrdinalIgnoreCase))
                ?? fields.FirstOrDefault(f => f.Equals("Title", StringComparison.OrdinalIgnoreCase))
                ?? fields.FirstOrDefault(f => f.IndexOf("name", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? fields[0];
        }
    }
}
