/*
 * What a query builder produces: a statement text with its parameters, plus the builder contract
 * and its options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using EasyData;

namespace Korzh.EasyQuery
{
    public interface IQueryStatement
    {
        string Statement { get; }
    }

    public interface IQueryBuilder
    {
        Query Query { get; }
        IQueryStatement Result { get; }
        QueryBuilderOptions Options { get; set; }
        bool Build();
    }

    public class QueryBuilderOptions
    {
        public bool UseParams { get; set; }
        public bool UseTimezoneOffset { get; set; }
        public bool UseUtcTime { get; set; }
        public long Offset { get; set; }
        public long Limit { get; set; }
    }

    public class QueryStatement : IQueryStatement
    {
        public virtual string Statement { get; protected set; } = "";
        public QueryParamList Params { get; } = new QueryParamList();
        /// <summary>
        /// Each access returns a new instance, so a change made through one result never shows up
        /// in another.
        /// </summary>
        public static QueryStatement Empty => new QueryStatement();
        public override string ToString() => Statement;
    }

    public class QueryParam
    {
        /// <summary>
        /// IsGenerated can only be set here. ClearGeneratedParams uses it to decide which
        /// parameters to drop.
        /// </summary>
        public QueryParam(string id, DataType dataType, string value = null, bool isGenerated = false)
        {
            Id = id;
            DataType = dataType;
            Value = value;
            IsGenerated = isGenerated;
        }

        public string Id { get; set; }
        public string Caption { get; set; }
        public string EditorId { get; set; }
        public DataType DataType { get; set; }
        public string Value { get; set; }
        public bool IsGenerated { get; }

        /// <summary>The value converted to its data type (the text itself when it can't be converted).</summary>
        public object ValueAsObject {
            // Text is parsed with the invariant culture, and the text itself is returned when
            // parsing fails. For example, Float "3.5" gives the double 3.5, but "12,5" stays the
            // string "12,5", since NumberStyles.Float allows no group separators. Byte and Word
            // values are parsed as int.
            get {
                var v = Value;
                if (v == null) return null;
                var inv = CultureInfo.InvariantCulture;
                switch (DataType) {
                    case DataType.Byte:
                    case DataType.Word:
                    case DataType.Int32:
                    case DataType.Autoinc:
                        return int.TryParse(v, NumberStyles.Integer, inv, out var i) ? (object)i : v;
                    case DataType.Int64:
                        return long.TryParse(v, NumberStyles.Integer, inv, out var l) ? (object)l : v;
                    case DataType.Float:
                        return double.TryParse(v, NumberStyles.Float, inv, out var d) ? (object)d : v;
                    case DataType.Currency:
                    case DataType.BCD:
                        return decimal.TryParse(v, NumberStyles.Number, inv, out var m) ? (object)m : v;
                    case DataType.Bool:
                        return Utils.SafeParseBool(v);
                    case DataType.Date:
                    case DataType.DateTime:
                        return DateTime.TryParse(v, inv, DateTimeStyles.None, out var dt) ? (object)dt : v;
                    default:
                        return v;
                }
            }
        }

        public override string ToString() => Id;
    }

    public class QueryParamList : Collection<QueryParam>
    {
        /// <summary>
        /// Maps each cleaned base name to the last number handed out for it, so the next call
        /// continues from there.
        /// </summary>
        private readonly Dictionary<string, int> _counters = new Dictionary<string, int>();
        private static readonly Regex _paramRegex = new Regex(@"(?<![\w@])@(\w+)", RegexOptions.Compiled);

        /// <summary>
        /// Scans the list in order with exact, case-sensitive matching and returns the first hit.
        /// </summary>
        public QueryParam FindById(string id) => this.FirstOrDefault(p => p.Id == id);

        /// <summary>Copies the parameters of another list; with clearFirst the current ones go first.</summary>
        public void CopyFrom(QueryParamList source, bool clearFirst)
        {
            // Without clearFirst, a parameter whose id is already in the list keeps the existing
            // one. The added parameters are the same objects as in source, not copies.
            if (clearFirst) Clear();
            foreach (var p in source)
                if (FindById(p.Id) == null) Add(p);
        }

        /// <summary>Next free id for a base name: "p1", "p2"… for an empty base, else base, base2…;
        /// suffix is the number for captions (empty for the first of a name).</summary>
        public string GenNextParamId(string baseName, out string suffix)
        {
            // Non-word characters become underscores. For "Customer Name", the first call gives
            // "Customer_Name" with suffix "" and the second gives "Customer_Name2" with suffix "
            // 2". An empty base gives "p1", then "p2". The loop also skips any id already in the
            // list.
            var name = string.IsNullOrEmpty(baseName) ? "p" : Regex.Replace(baseName, @"\W", "_");
            _counters.TryGetValue(name, out var n);
            string id;
            do {
                n++;
                id = name == "p" || n > 1 ? name + n : name;
            } while (FindById(id) != null);
            _counters[name] = n;
            suffix = n > 1 ? " " + n : "";
            return id;
        }

        /// <summary>
        /// Numbering restarts from 1 after this, but GenNextParamId still skips ids that are
        /// already in use.
        /// </summary>
        public void ResetParamIdGenerator() => _counters.Clear();

        public void ClearGeneratedParams()
        {
            // ToList takes a snapshot first, so removing items does not change the sequence being
            // enumerated.
            foreach (var p in this.Where(p => p.IsGenerated).ToList()) Remove(p);
        }

        /// <summary>Adds a parameter for each @name in the text that the list lacks.</summary>
        public void ExtractFromExpr(string expr)
        {
            if (string.IsNullOrEmpty(expr)) return;
            // A name that appears more than once is added only once, because FindById sees the
            // parameter added on its first match. New parameters are typed String.
            foreach (Match m in _paramRegex.Matches(expr))
                if (FindById(m.Groups[1].Value) == null)
                    Add(new QueryParam(m.Groups[1].Value, DataType.String));
        }
    }
}
