/*
 * The SQL dialect settings the builder writes with: identifier quotes, join syntax and order,
 * paging template, literal formats, wildcards, parameter prefix and column alias rules, with
 * defaults per database type. Extra builder options (distinct, top, lazy joins) live in SqlExtras.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EasyData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Korzh.EasyQuery.EntityFramework")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Korzh.EasyQuery.Tests")]

namespace Korzh.EasyQuery.Db
{
    /// <summary>
    /// Selects the per-database defaults in SetDefaultFormats.
    /// </summary>
    public enum FormatType { Standard, MsSqlServer, MySql, PostgreSql, Oracle, Sqlite, MsAccess }

    /// <summary>MsSql9up: JOIN ... ON syntax (SQL-92); Sql1: comma-separated FROM with link predicates in WHERE.</summary>
    public enum SqlSyntax { MsSql9up, Sql1, EntitySql }

    public enum JoinsOrder { AsIs, LinksDirection, TablePriority }

    public enum OrderByStyles { Expressions, ColumnIndex, Aliases }

    /// <summary>IfNeeded: an alias is given when the column's caption differs from its expression's text.</summary>
    public enum ColumnAliasesUsage { Never, Always, IfNeeded }

    public class SqlFormats
    {
        public SqlFormats() { SetDefaultFormats(FormatType.Standard); }

        public SqlFormats(FormatType formatType) { SetDefaultFormats(formatType); }

        /// <summary>
        /// A single instance shared by every caller that uses it; its setters are public, so
        /// changing it affects all of them.
        /// </summary>
        public static SqlFormats Default { get; } = new SqlFormats();

        public FormatType FormatType { get; set; }
        public string DefaultSchemaName { get; set; } = "";
        public SqlSyntax SqlSyntax { get; set; }
        public JoinsOrder JoinsOrder { get; set; }
        public bool AutoOuterJoins { get; set; }
        public bool BracketJoins { get; set; }
        public bool SupportRightJoin { get; set; }
        public bool SupportHashJoin { get; set; }
        public bool SupportPaging { get; set; }
        public bool LegacyPaging { get; set; }
        /// <summary>Appended to ORDER BY for paging: {0} the limit, {1} the offset.</summary>
        public string LimitClauseTemplate { get; set; }
        public string RowNumberAlias { get; set; }
        public OrderByStyles OrderByStyle { get; set; }
        public ColumnAliasesUsage UseColumnAliases { get; set; }
        public bool QuoteColumnAlias { get; set; }
        public bool UseSchema { get; set; }
        public bool GroupByCalcColumns { get; set; }
        public bool PrefixUnicodeConsts { get; set; }
        public string ParameterPrefix { get; set; }
        public string LowerFuncName { get; set; }
        /// <summary>Function templates by name, with $1, $2 for the arguments.</summary>
        public Dictionary<string, string> SqlFunctions { get; set; } = new Dictionary<string, string>();
        public string DateFormat { get; set; }
        public string TimeFormat { get; set; }
        public string DateTimeFormat { get; set; }
        public string MoneySuffix { get; set; }
        public string TrueValue { get; set; }
        public string FalseValue { get; set; }
        public string EscapeSymbol { get; set; }
        public char WildcardAny { get; set; }
        public char WildcardSingle { get; set; }
        public char IdentQuote1 { get; set; }
        public char IdentQuote2 { get; set; }
        public string EOL { get; set; }

        /// <summary>
        /// Resets every setting except DefaultSchemaName to the values for the given database type,
        /// and the function map to a new empty dictionary.
        /// </summary>
        public void SetDefaultFormats(FormatType formatType)
        {
            FormatType = formatType;
            SqlSyntax = SqlSyntax.MsSql9up;
            JoinsOrder = JoinsOrder.LinksDirection;
            AutoOuterJoins = true;
            BracketJoins = formatType == FormatType.MsAccess;
            SupportRightJoin = formatType != FormatType.Sqlite;
            SupportHashJoin = formatType == FormatType.MsSqlServer;
            SupportPaging = formatType != FormatType.MsAccess;
            LegacyPaging = false;
            // SQL Server and Oracle use OFFSET/FETCH, and the others LIMIT/OFFSET. A limit of 20
            // and an offset of 40 give " OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY" or " LIMIT 20
            // OFFSET 40".
            LimitClauseTemplate = formatType == FormatType.MsSqlServer || formatType == FormatType.Oracle
                ? " OFFSET {1} ROWS FETCH NEXT {0} ROWS ONLY" : " LIMIT {0} OFFSET {1}";
            RowNumberAlias = "__rowNum";
            OrderByStyle = OrderByStyles.Aliases;
            UseColumnAliases = ColumnAliasesUsage.IfNeeded;
            QuoteColumnAlias = true;
            UseSchema = formatType != FormatType.Sqlite;
            GroupByCalcColumns = true;
            PrefixUnicodeConsts = formatType == FormatType.MsSqlServer;
            ParameterPrefix = formatType == FormatType.Oracle ? ":" : "@";
            LowerFuncName = "LOWER";
            SqlFunctions = new Dictionary<string, string>();
            DateFormat = "yyyy-MM-dd";
            TimeFormat = "HH:mm:ss";
            DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            MoneySuffix = "";
            // SQL Server, SQLite and Oracle write booleans as 1 and 0; all other types use TRUE
            // and FALSE.
            bool numericBools = formatType == FormatType.MsSqlServer || formatType == FormatType.Sqlite || formatType == FormatType.Oracle;
            TrueValue = numericBools ? "1" : "TRUE";
            FalseValue = numericBools ? "0" : "FALSE";
            EscapeSymbol = "\\";
            WildcardAny = '%';
            WildcardSingle = '_';
            // SQL Server and Access use square brackets, MySQL uses backticks, and every other
            // type uses double quotes.
            switch (formatType) {
                case FormatType.MsSqlServer:
                case FormatType.MsAccess:
                    IdentQuote1 = '['; IdentQuote2 = ']'; break;
                case FormatType.MySql:
                    IdentQuote1 = '`'; IdentQuote2 = '`'; break;
                default:
                    IdentQuote1 = '"'; IdentQuote2 = '"'; break;
            }
            EOL = "\n";
        }

        /// <summary>Copies every setting (the function map as a new dictionary).</summary>
        public void CopyFrom(SqlFormats source)
        {
            // Copies each public instance property that has both a getter and a setter; the static
            // Default is not an instance property, so it is not copied.
            foreach (var prop in typeof(SqlFormats).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite))
                prop.SetValue(this, prop.GetValue(source));
            // At this point SqlFunctions still refers to the source's dictionary, so it is
            // replaced with a copy and later edits to one object do not reach the other.
            SqlFunctions = new Dictionary<string, string>(source.SqlFunctions);
        }

        /// <summary>Reads settings from a JSON object, matching property names case-insensitively.</summary>
        public async Task ReadFromJsonAsync(JsonReader reader, CancellationToken ct = default)
        {
            // When the reader is at the start or on a property name, it moves to the value, so the
            // method works both on a bare object and on the value of a property.
            if (reader.TokenType == JsonToken.None || reader.TokenType == JsonToken.PropertyName)
                await reader.ReadAsync(ct).ConfigureAwait(false);
            // Throws if the value is not a JSON object.
            var obj = (JObject)await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false);
            foreach (var p in obj.Properties()) {
                var prop = typeof(SqlFormats).GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // Names that match no writable property are ignored, and properties missing from
                // the JSON keep their current values; for example, "identQuote1" sets IdentQuote1.
                if (prop != null && prop.CanWrite) prop.SetValue(this, p.Value.ToObject(prop.PropertyType));
            }
        }

        public string QuoteIdentifier(string name)
        {
            // Null or empty names, and names already wrapped in both quote characters, are
            // returned unchanged, so "[Order]" stays "[Order]" while "Order" becomes "[Order]".
            if (string.IsNullOrEmpty(name) || (name[0] == IdentQuote1 && name[name.Length - 1] == IdentQuote2))
                return name;
            return IdentQuote1 + name + IdentQuote2;
        }

        public bool IsQuotedType(DataType dataType)
        {
            switch (dataType) {
                case DataType.String:
                case DataType.Memo:
                case DataType.FixedChar:
                case DataType.Date:
                case DataType.Time:
                case DataType.DateTime:
                case DataType.Guid:
                // Unknown types are written as quoted literals, as GetSqlExpr does for constants.
                case DataType.Unknown:
                    return true;
                default:
                    return false;
            }
        }

        public string GetEolSymbol() => EOL;
    }

    public class SqlExtras
    {
        public bool IsParamMode { get; set; }
        public QueryParamList Parameters { get; set; }
        /// <summary>Put each join's ON after the joins nested in it.</summary>
        public bool LazyJoins { get; set; }
        public bool SelectDistinct { get; set; }
        public string SelectTop { get; set; }

        /// <summary>
        /// A null source changes nothing. Only the three builder options are copied; IsParamMode
        /// and Parameters keep their current values.
        /// </summary>
        public void CopyFrom(SqlExtras source)
        {
            if (source == null) return;
            LazyJoins = source.LazyJoins;
            SelectDistinct = source.SelectDistinct;
            SelectTop = source.SelectTop;
        }

        public async Task ReadFromJsonAsync(JsonReader reader, CancellationToken ct = default)
        {
            if (reader.TokenType == JsonToken.None || reader.TokenType == JsonToken.PropertyName)
                await reader.ReadAsync(ct).ConfigureAwait(false);
            var obj = (JObject)await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false);
            // Unlike SqlFormats, keys are matched exactly here, and a missing key keeps the
            // current value.
            LazyJoins = (bool?)obj["lazyJoins"] ?? LazyJoins;
            // "selectDistinct" takes precedence over the shorter key "distinct".
            SelectDistinct = (bool?)obj["selectDistinct"] ?? (bool?)obj["distinct"] ?? SelectDistinct;
            SelectTop = (string)obj["selectTop"] ?? SelectTop;
        }
    }

    public class ResultSetPortion
    {
        public long Offset { get; set; }
        public long Limit { get; set; }
    }

    /// <summary>
    /// The members are bit values, so options can be combined with OR.
    /// </summary>
    [Flags]
    public enum ScalarExprOptions
    {
        Empty = 0, Quoting = 1, Calculate = 2, LowerCase = 8, CaseInsensitive = 16,
        Condition = 32, Parameterized = 64, ProcessMacros = 128
    }

    public delegate void ConditionSqlGeneratedEventHandler(object sender, ConditionSqlGeneratedEventArgs e);

    public class Error : Exception
    {
        public Error(string message) : base(message) { }
    }

    /// <summary>
    /// Derives from Error, so a catch of Error also catches errors from the query builder and
    /// missing model information.
    /// </summary>
    public class QueryBuilderError : Error
    {
        public QueryBuilderError(string message) : base(message) { }
    }

    public class NotEnoughModelInfo : Error
    {
        public NotEnoughModelInfo(string message) : base(message) { }
    }
}
