/*
 * Shared helpers of the query core: read/write option flags, the text resources the core reads its
 * messages from, string/XML/date helpers used by the query, the SQL builders and the model
 * loaders, the licence state and the product number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using EasyData;
using Korzh.Utils;

[assembly: InternalsVisibleTo("Korzh.EasyQuery.Db")]
[assembly: InternalsVisibleTo("Korzh.EasyQuery.EntityFramework")]
[assembly: InternalsVisibleTo("Korzh.EasyQuery.Wpf")]
[assembly: InternalsVisibleTo("Korzh.EasyQuery.Tests")]

namespace Korzh.EasyQuery
{
    /// <summary>
    /// Parts of a query to read or write. Description 1, Columns 2, Conditions 4 (so the default
    /// write mask 7 holds all three), ExtraConditions 32 (the "extraConds" mask 39 adds it).
    /// </summary>
    public static class QueryReadWriteOptions
    {
        public static readonly BitOptions Description = (BitOptions)1ul;
        public static readonly BitOptions Columns = (BitOptions)2ul;
        public static readonly BitOptions Conditions = (BitOptions)4ul;
        public static readonly BitOptions ExtraConditions = (BitOptions)32ul;
        public static readonly BitOptions All = (BitOptions)ulong.MaxValue;
    }

    /// <summary>Kind of a value: one value, a list of values, or one or several values picked from a list.</summary>
    public enum DataKind { Scalar = 0, List = 1, Single = 2, Array = 3 }

    public static class BitOptionsExtensions
    {
        /// <summary>True when every bit of <paramref name="flags"/> is set in <paramref name="options"/>.</summary>
        public static bool Contains(this BitOptions options, BitOptions flags) => (options & flags) == flags;
    }

    public class BadJsonFormatException : Exception
    {
        public BadJsonFormatException(string path) : base("Bad JSON format at: " + path) { }
    }

    /// <summary>One value of a value list: the value and the text shown for it.</summary>
    public class ListItem
    {
        public ListItem(string value, string text) { Id = value; Text = text; }
        public string Id { get; set; }
        public string Text { get; set; }
    }

    public class QueryException : Exception
    {
        public QueryException(string message) : base(message) { }
    }

    [Flags]
    public enum QueryTextFormats { Default = 0, Html = 1, ShowIds = 2 }

    /// <summary>Messages of the query core, one storage per language id.</summary>
    public static class TextResources
    {
        private static readonly TextStorageMap _storages = new TextStorageMap("Korzh.EasyQuery.EQMessages", typeof(TextResources).Assembly);

        public static TextStorage GetTexts(string storageId = null) => _storages.GetStorage(storageId);

        public static string Get(string code) => GetTexts().Get(code);

        public static void Put(string code, string value) => GetTexts().Put(code, value);
    }

    /// <summary>
    /// Licence state. No key format is known, so no key is ever accepted: the licence stays
    /// invalid and in trial state whatever IntKey holds.
    /// </summary>
    public static class License
    {
        public static string IntKey { get; set; }
        public static bool IsValid => false;
        public static bool IsTrial => true;
        public static bool IsExpired => false;
        public static bool IsStart => false;
    }

    public static class EqVersionInfo
    {
        internal static int _productNum;
        public static int ProductNum => _productNum;
    }

    public static class Utils
    {
        /// <summary>Function calls in expressions: {fn:Name(arg1,arg2)}; group 1 the name, group 2 the arguments.</summary>
        public static readonly Regex FunctionRegex = new Regex(@"\{fn:(\w+)\(([^)]*)\)\}", RegexOptions.Compiled);

        /// <summary>Macros: ${Name}, ${{Name}} or $(Name); group 1 is the name.</summary>
        public static readonly Regex MacroRegex = new Regex(@"\$[\{\(]\{?(\w+)\}?[\}\)]", RegexOptions.Compiled);

        public static bool TextEq(string s1, string s2) => string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);

        /// <summary>Text content of the current element. Leaves the reader on its end tag (or on the
        /// empty element), so a caller's Read loop goes on with the next node.</summary>
        public static string GetElementContentAsString(XmlReader reader)
        {
            if (reader.IsEmptyElement) return "";
            var sb = new StringBuilder();
            int depth = reader.Depth;
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth) break;
                if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA
                    || reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.SignificantWhitespace)
                    sb.Append(reader.Value);
            }
            return sb.ToString();
        }

        public static string ComposeKey(string prefix, string name) => string.IsNullOrEmpty(prefix) ? name : prefix + "." + name;

        public static bool SafeParseBool(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            value = value.Trim();
            return value == "1" || TextEq(value, "true") || TextEq(value, "yes") || TextEq(value, "on");
        }

        public static bool ContainsNonAscii(string value) => value != null && value.Any(c => c > 127);

        private static readonly DataType[] _numberTypes = { DataType.Byte, DataType.Word, DataType.Int32, DataType.Int64,
            DataType.Float, DataType.Currency, DataType.BCD, DataType.Autoinc };
        private static readonly DataType[] _dateTypes = { DataType.Date, DataType.Time, DataType.DateTime };
        private static readonly DataType[] _stringTypes = { DataType.String, DataType.Memo, DataType.FixedChar };

        public static bool HasTheSameTypeGroup(DataType type1, DataType type2)
        {
            if (type1 == type2) return true;
            foreach (var group in new[] { _numberTypes, _dateTypes, _stringTypes })
                if (group.Contains(type1) && group.Contains(type2)) return true;
            return false;
        }

        /// <summary>
        /// Values of the special date macros (Today, Yesterday, Tomorrow, Now, FirstDayOfWeek/Month/Year
        /// and the Prev/Next month and year variants). Now turns the type into DateTime; the other
        /// names give a date, kept as DateTime when the value is DateTime.
        /// </summary>
        public static bool TryGetSpecialDate(string name, bool useUtc, out DateTime date, ref DataType dataType, out string text)
        {
            var now = useUtc ? DateTime.UtcNow : DateTime.Now;
            var today = now.Date;
            text = name;
            switch (name.ToLowerInvariant()) {
                case "now": date = now; dataType = DataType.DateTime; return true;
                case "today": date = today; break;
                case "yesterday": date = today.AddDays(-1); break;
                case "tomorrow": date = today.AddDays(1); break;
                case "firstdayofweek": date = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)); break;
                case "firstdayofmonth": date = new DateTime(today.Year, today.Month, 1); break;
                case "firstdayofprevmonth": date = new DateTime(today.Year, today.Month, 1).AddMonths(-1); break;
                case "firstdayofnextmonth": date = new DateTime(today.Year, today.Month, 1).AddMonths(1); break;
                case "firstdayofyear": date = new DateTime(today.Year, 1, 1); break;
                case "firstdayofprevyear": date = new DateTime(today.Year - 1, 1, 1); break;
                case "firstdayofnextyear": date = new DateTime(today.Year + 1, 1, 1); break;
                default: date = DateTime.MinValue; return false;
            }
            if (dataType != DataType.DateTime) dataType = DataType.Date;
            return true;
        }

        private static readonly string[] _internalFormats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "HH:mm:ss", "HH:mm",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss.FFFFFFF" };

        /// <summary>
        /// Turns a value in the internal format (yyyy-MM-dd, HH:mm:ss or both) into the given .NET
        /// format, shifted by offsetMin minutes. Text that is no such value comes back unchanged.
        /// </summary>
        public static string FormatDateTimeValue(string value, string format, DataType dataType, int offsetMin = 0)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(format)) return value;
            if (!DateTime.TryParseExact(value.Trim(), _internalFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                return value;
            if (offsetMin != 0 && dataType == DataType.DateTime) dt = dt.AddMinutes(offsetMin);
            return dt.ToString(format, CultureInfo.InvariantCulture);
        }
    }

    public static class StringExtensions
    {
        public static string RemoveSymbols(this string s, params char[] symbols)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return new string(s.Where(c => Array.IndexOf(symbols, c) < 0).ToArray());
        }

        public static int CompareToCI(this string s, string other) => string.Compare(s, other, StringComparison.OrdinalIgnoreCase);

        /// <summary>Maps an EDMX (CSDL) primitive type name to a data type.</summary>
        public static DataType EdmxTypeToDataType(this string edmxType)
        {
            var name = edmxType ?? "";
            int pos = name.LastIndexOf('.');
            if (pos >= 0) name = name.Substring(pos + 1);
            switch (name) {
                case "String": return DataType.String;
                case "Boolean": return DataType.Bool;
                case "Byte": case "SByte": return DataType.Byte;
                case "Int16": return DataType.Word;
                case "Int32": return DataType.Int32;
                case "Int64": return DataType.Int64;
                case "Single": case "Double": return DataType.Float;
                case "Decimal": return DataType.Currency;
                case "DateTime": case "DateTimeOffset": return DataType.DateTime;
                case "Time": return DataType.Time;
                case "Guid": return DataType.Guid;
                case "Binary": return DataType.Blob;
                default: return DataType.Unknown;
            }
        }
    }

    public static class XElementExtensions
    {
        public static XElement ElementLocal(this XContainer element, string localName)
            => element.Elements().FirstOrDefault(e => e.Name.LocalName == localName);

        public static IEnumerable<XElement> ElementsLocal(this XContainer element, string localName)
            => element.Elements().Where(e => e.Name.LocalName == localName);
    }
}

namespace EasyData.Services
{
    using Korzh.EasyQuery;

    public interface IModelLoader
    {
        Task<bool> LoadModelAsync(DataModel model, string modelId, CancellationToken ct = default);
    }
}
