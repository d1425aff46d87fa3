// Stand-in for the package EasyData.Core, which is not served here: the value types, sort and
// option flags, value editors, lists and helpers that the query builder calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace EasyData
{
    /// <summary>Data types of attributes and values. Stored in JSON as their numbers.</summary>
    public enum DataType
    {
        Unknown = 0, String = 1, Byte = 2, Word = 3, Int32 = 4, Int64 = 5, Bool = 6, Float = 7, Currency = 8,
        BCD = 9, Date = 10, Time = 11, DateTime = 12, Autoinc = 13, Memo = 14, Blob = 15, FixedChar = 16,
        Guid = 17, Multimedia = 18
    }

    public enum SortDirection { None = 0, Ascending = 1, Descending = 2 }

    public enum EntityAttrKind { Data = 0, Virtual = 1, Lookup = 2 }

    /// <summary>Read/write options: a set of bit flags.</summary>
    [Flags]
    public enum BitOptions : ulong
    {
        None = 0,
        /// <summary>Columns (2) and conditions (4): the parts needed to build SQL.</summary>
        LoadSQL = 6,
    }

    public interface IProgressIndicator
    {
        void SetMinMax(int min, int max);
        void SetPosition(int pos);
    }

    public class DataTypeList : List<DataType>
    {
        public DataTypeList(params DataType[] types) : base(types) { }

        /// <summary>Types that can be compared by range (numbers and dates).</summary>
        public static DataTypeList RangeDataTypes { get; } = new DataTypeList(DataType.Byte, DataType.Word, DataType.Int32,
            DataType.Int64, DataType.Float, DataType.Currency, DataType.BCD, DataType.Date, DataType.Time, DataType.DateTime, DataType.Autoinc);
    }

    #region Value editors
    public class ValueEditor
    {
        public ValueEditor() { }
        public ValueEditor(string id) { Id = id; }
        public string Id { get; set; }
        public virtual string Tag => "EDIT";
        public string DefaultValue { get; set; } = "";
        public virtual string DefaultText { get => DefaultValue; set => DefaultValue = value; }
        /// <summary>Values a list request passes on, by name (e.g. a filter taken from another attribute).</summary>
        public Dictionary<string, string> ExtraParams { get; } = new Dictionary<string, string>();
        /// <summary>XML that tells a UI which input element to show, the element named by its kind
        /// (EDIT a text box, List a list, DateTime a date picker).</summary>
        public virtual string XmlDefinition => new XElement("EDIT").ToString();
        public override string ToString() => Id;
    }

    public class DateValueEditor : ValueEditor
    {
        public DateValueEditor(string id, DataType subType = DataType.Date) : base(id) { SubType = subType; }
        public DataType SubType { get; set; }
        public override string Tag => "DATETIME";
        public override string XmlDefinition => new XElement("DateTime", new XAttribute("subType", SubType)).ToString();
    }

    public class TextValueEditor : ValueEditor
    {
        public TextValueEditor(string id) : base(id) { }
    }

    public class ListValueEditor : ValueEditor
    {
        public ListValueEditor() { }
        public ListValueEditor(string id) : base(id) { }
        public override string Tag => "LIST";
        public override string XmlDefinition => new XElement("List").ToString();
    }

    public class ConstValueItem
    {
        public ConstValueItem() { }
        public ConstValueItem(string id, string text) { Id = id; Text = text; }
        public string Id { get; set; }
        public string Text { get; set; }
    }

    public class ConstValueList : Collection<ConstValueItem>
    {
        public ConstValueItem Add(string id, string text)
        {
            var item = new ConstValueItem(id, text);
            Add(item);
            return item;
        }

        public ConstValueItem FindById(string id) => this.FirstOrDefault(i => i.Id == id);
    }

    public class ConstListValueEditor : ListValueEditor
    {
        public ConstListValueEditor(string id) : base(id) { }
        public override string Tag => "CONSTLIST";
        public override string XmlDefinition
            => new XElement("List", Values.Select(v => new XElement("item", new XAttribute("value", v.Id ?? ""), new XAttribute("text", v.Text ?? "")))).ToString();
        public ConstValueList Values { get; } = new ConstValueList();

        /// <summary>The text of the default value's item, if it has one.</summary>
        public override string DefaultText {
            get => Values.FindById(DefaultValue)?.Text ?? DefaultValue;
            set { }
        }
    }

    public class CustomListValueEditor : ListValueEditor
    {
        public CustomListValueEditor(string id, string listName, string listType = "LIST") : base(id)
        {
            ListName = listName;
            ListType = listType;
        }
        public override string Tag => "CUSTOMLIST";
        public override string XmlDefinition => new XElement("List", new XAttribute("listName", ListName ?? "")).ToString();
        public string ListName { get; set; }
        public string ListType { get; set; }
    }

    public class CustomValueEditor : ValueEditor
    {
        public CustomValueEditor(string id) : base(id) { }
        public override string Tag => "CUSTOM";
        public override string XmlDefinition => new XElement("Custom").ToString();
    }
    #endregion

    public static class DataUtils
    {
        public static DataType GetDataTypeBySystemType(Type systemType)
        {
            var type = Nullable.GetUnderlyingType(systemType) ?? systemType;
            if (type.IsEnum) return DataType.Int32;
            switch (Type.GetTypeCode(type)) {
                case TypeCode.String:
                case TypeCode.Char: return DataType.String;
                case TypeCode.Boolean: return DataType.Bool;
                case TypeCode.Byte:
                case TypeCode.SByte: return DataType.Byte;
                case TypeCode.Int16:
                case TypeCode.UInt16: return DataType.Word;
                case TypeCode.Int32:
                case TypeCode.UInt32: return DataType.Int32;
                case TypeCode.Int64:
                case TypeCode.UInt64: return DataType.Int64;
                case TypeCode.Single:
                case TypeCode.Double: return DataType.Float;
                case TypeCode.Decimal: return DataType.Currency;
                case TypeCode.DateTime: return DataType.DateTime;
            }
            if (type == typeof(TimeSpan)) return DataType.Time;
            if (type == typeof(DateTimeOffset)) return DataType.DateTime;
            if (type == typeof(Guid)) return DataType.Guid;
            if (type == typeof(byte[])) return DataType.Blob;
            return DataType.Unknown;
        }

        /// <summary>Builds a display format that shows each enum value by its name, e.g.
        /// "{0:S[0]=Red|1=Blue}".</summary>
        public static string ComposeDisplayFormatForEnum(Type enumType)
        {
            var sb = new StringBuilder("{0:S");
            bool first = true;
            foreach (var field in enumType.GetFields().Where(f => f.IsLiteral)) {
                sb.Append(first ? "[" : "|");
                sb.Append(Convert.ToInt64(field.GetRawConstantValue())).Append('=').Append(field.Name);
                first = false;
            }
            if (!first) sb.Append(']');
            return sb.Append('}').ToString();
        }

        /// <summary>Internal text form of date/time values: yyyy-MM-dd, HH:mm:ss or both.</summary>
        public static string DateTimeToInternalFormat(DateTime dt, DataType dataType)
        {
            switch (dataType) {
                case DataType.Date: return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case DataType.Time: return dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                default: return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }
    }
}

namespace EasyData.Services
{
    public class ModelLoaderException : Exception
    {
        public ModelLoaderException(string message) : base(message) { }
    }
}
