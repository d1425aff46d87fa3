// Stand-in for Syncfusion.XlsIO (package not served: paid licence). Only the members the app calls;
// the workbooks are real: each one is a ClosedXML workbook, saved as .xlsx or as CSV.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using Syncfusion.XlsIO.Interfaces;

namespace Syncfusion.XlsIO.Interfaces
{
    public interface IOptimizedUpdate
    {
        void BeginUpdate();
        void EndUpdate();
    }
}

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel97to2003, Excel2007, Excel2010, Excel2013, Excel2016, Xlsx }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new ExcelApplication();
        public void Dispose()
        {
            foreach (var book in Excel.Workbooks.ToList()) book.Close();
        }
    }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks : IEnumerable<IWorkbook>
    {
        int Count { get; }
        IWorkbook this[int index] { get; }
        IWorkbook Create(int sheetCount);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        IStyles Styles { get; }
        ExcelVersion Version { get; set; }
        void SaveAs(string fileName);
        /// <summary>Saves the first worksheet's used range as text, fields split by <paramref name="separator"/>.</summary>
        void SaveAs(string fileName, string separator);
        void Close();
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
        IWorksheet Create();
    }

    public interface IStyles
    {
        IStyle Add(string name);
    }

    public interface IStyle
    {
        string Name { get; }
        Color Color { get; set; }
        bool IncludeAlignment { get; set; }
        bool IncludeBorder { get; set; }
        bool IncludeFont { get; set; }
        bool IncludeNumberFormat { get; set; }
        bool IncludePatterns { get; set; }
        bool IncludeProtection { get; set; }
    }

    public interface IWorksheet
    {
        string Name { get; set; }
        IRange this[int row, int column] { get; }
        IRange UsedRange { get; }
        IRange[] Rows { get; }
        void SetDefaultRowStyle(int rowIndex, IStyle style);
        int ImportDataTable(DataTable dataTable, bool isFieldNameShown, int firstRow, int firstColumn, bool preserveTypes);
    }

    public interface IRange
    {
        int Row { get; }
        int Column { get; }
        string Text { get; set; }
        object Value2 { get; set; }
        double RowHeight { get; set; }
        void AutofitColumns();
        void AutofitRows();
    }

    internal class ExcelApplication : IApplication, IWorkbooks
    {
        readonly List<ExcelWorkbook> _books = new List<ExcelWorkbook>();
        public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel2013;
        public IWorkbooks Workbooks => this;
        public int Count => _books.Count;
        public IWorkbook this[int index] => _books[index];

        public IWorkbook Create(int sheetCount)
        {
            var book = new ExcelWorkbook(this) { Version = DefaultVersion };
            for (int i = 0; i < sheetCount; i++) book.Create();
            _books.Add(book);
            return book;
        }

        internal void Remove(ExcelWorkbook book) => _books.Remove(book);
        public IEnumerator<IWorkbook> GetEnumerator() => _books.Cast<IWorkbook>().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class ExcelWorkbook : IWorkbook, IWorksheets, IStyles
    {
        readonly ExcelApplication _app;
        readonly List<ExcelWorksheet> _sheets = new List<ExcelWorksheet>();
        internal readonly XLWorkbook Book = new XLWorkbook();

        public ExcelWorkbook(ExcelApplication app) { _app = app; }

        public IWorksheets Worksheets => this;
        public IStyles Styles => this;
        public ExcelVersion Version { get; set; }
        public int Count => _sheets.Count;
        public IWorksheet this[int index] => _sheets[index];

        public IWorksheet Create()
        {
            var sheet = new ExcelWorksheet(Book.Worksheets.Add("Sheet" + (_sheets.Count + 1)));
            _sheets.Add(sheet);
            return sheet;
        }

        /// <summary>
        /// The new style is only returned, not kept by the workbook, so the same name can be added
        /// twice; the style takes effect only through SetDefaultRowStyle, unlike the library, which
        /// registers it among the workbook's styles.
        /// </summary>
        public IStyle Add(string name) => new ExcelStyle(name);

        public void SaveAs(string fileName)
        {
            // ClosedXML writes only the Open XML format; an Excel97to2003 workbook is written in it too.
            // The package writer may close the stream it is given (it does under Mono), and ClosedXML
            // then rewinds it: the bytes go to a stream that stays open until written out.
            using (var stream = new KeptOpenStream())
            {
                Book.SaveAs(stream);
                File.WriteAllBytes(fileName, stream.ToArray());
            }
        }

        public void SaveAs(string fileName, string separator)
        {
            var text = new StringBuilder();
            if (_sheets.Count > 0)
            {
                var used = _sheets[0].Sheet.RangeUsed();
                if (used != null)
                {
                    foreach (var row in used.Rows())
                        text.AppendLine(string.Join(separator, row.Cells().Select(c => Quote(c.GetFormattedString(), separator))));
                }
            }
            File.WriteAllText(fileName, text.ToString(), Encoding.UTF8);
        }

        static string Quote(string value, string separator)
        {
            if (value.Contains(separator) || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }

        public void Close()
        {
            _app.Remove(this);
            Book.Dispose();
        }

        public IEnumerator<IWorksheet> GetEnumerator() => _sheets.Cast<IWorksheet>().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class KeptOpenStream : MemoryStream
    {
        protected override void Dispose(bool disposing) { }
        public override void Close() { }
    }

    internal class ExcelStyle : IStyle, IOptimizedUpdate
    {
        public ExcelStyle(string name) { Name = name; }
        public string Name { get; }
        public Color Color { get; set; }
        public bool IncludeAlignment { get; set; } = true;
        public bool IncludeBorder { get; set; } = true;
        public bool IncludeFont { get; set; } = true;
        public bool IncludeNumberFormat { get; set; } = true;
        public bool IncludePatterns { get; set; } = true;
        public bool IncludeProtection { get; set; } = true;
        /// <summary>
        /// Both calls do nothing here, since the style's properties are plain stored values that
        /// are read only when the style is applied.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    internal class ExcelWorksheet : IWorksheet
    {
        internal readonly IXLWorksheet Sheet;
        public ExcelWorksheet(IXLWorksheet sheet) { Sheet = sheet; }

        public string Name { get => Sheet.Name; set => Sheet.Name = value; }
        public IRange this[int row, int column] => new ExcelRange(Sheet.Range(row, column, row, column));

        public IRange UsedRange
        {
            get
            {
                var used = Sheet.RangeUsed();
                return new ExcelRange(used ?? Sheet.Range(1, 1, 1, 1));
            }
        }

        public IRange[] Rows
        {
            get
            {
                var used = Sheet.RangeUsed();
                if (used == null) return new IRange[0];
                return used.Rows().Select(r => (IRange)new ExcelRange(r.AsRange())).ToArray();
            }
        }

        public void SetDefaultRowStyle(int rowIndex, IStyle style)
        {
            // Only the parts the style includes are applied; the app's styles carry a fill colour.
            if (style.IncludePatterns)
                Sheet.Row(rowIndex).Style.Fill.BackgroundColor = XLColor.FromColor(style.Color);
        }

        public int ImportDataTable(DataTable dataTable, bool isFieldNameShown, int firstRow, int firstColumn, bool preserveTypes)
        {
            int row = firstRow;
            if (isFieldNameShown)
            {
                for (int c = 0; c < dataTable.Columns.Count; c++)
                    Sheet.Cell(row, firstColumn + c).Value = dataTable.Columns[c].ColumnName;
                row++;
            }
            foreach (DataRow dataRow in dataTable.Rows)
            {
                for (int c = 0; c < dataTable.Columns.Count; c++)
                {
                    var value = dataRow[c];
                    Sheet.Cell(row, firstColumn + c).Value = preserveTypes ? ExcelRange.ToCellValue(value) : (value == DBNull.Value ? "" : Convert.ToString(value));
                }
                row++;
            }
            return dataTable.Rows.Count;
        }
    }

    internal class ExcelRange : IRange
    {
        readonly IXLRange _range;
        public ExcelRange(IXLRange range) { _range = range; }

        IXLCell First => _range.FirstCell();
        public int Row => First.Address.RowNumber;
        public int Column => First.Address.ColumnNumber;

        public string Text
        {
            get => First.GetFormattedString();
            set { foreach (var c in _range.Cells()) c.Value = value; }
        }

        public object Value2
        {
            // Gives the first cell's value as a string (a cell holding the number 3 gives "3"), or
            // null when the cell is blank, whereas the library's Value2 gives typed values such as
            // a double, DateTime or bool.
            get { var v = First.Value; return v.IsBlank ? null : v.ToString(); }
            set { foreach (var c in _range.Cells()) c.Value = ToCellValue(value); }
        }

        public double RowHeight
        {
            get => _range.Worksheet.Row(Row).Height;
            set { foreach (var row in _range.Rows()) _range.Worksheet.Row(row.RowNumber()).Height = value; }
        }

        public void AutofitColumns() => _range.Worksheet.Columns(Column, _range.LastColumn().ColumnNumber()).AdjustToContents();
        public void AutofitRows() => _range.Worksheet.Rows(Row, _range.LastRow().RowNumber()).AdjustToContents();

        internal static XLCellValue ToCellValue(object value)
        {
            switch (value)
            {
                case null: return Blank.Value;
                case DBNull _: return Blank.Value;
                case string s: return s;
                case bool b: return b;
                case DateTime d: return d;
                case TimeSpan t: return t;
                case Enum e: return e.ToString();
                case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Decimal: return Convert.ToDouble(n);
                default: return value.ToString();
            }
        }
    }
}
