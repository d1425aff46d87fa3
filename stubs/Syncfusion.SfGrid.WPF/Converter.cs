// Stand-in for Syncfusion's grid-to-Excel converter (Syncfusion.SfGridConverter.WPF, not served: paid
// licence). It does the real work: the grid's shown columns and records are written to an XlsIO
// workbook (itself handed on to ClosedXML), header row first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Data;
using Syncfusion.XlsIO;

namespace Syncfusion.UI.Xaml.Grid.Converter
{
    public enum ExportMode { Value, Text }

    public class ExcelExportingOptions
    {
        public ExportMode ExportMode { get; set; } = ExportMode.Value;
        public List<string> ExcludeColumns { get; set; } = new List<string>();
        public bool AllowOutlining { get; set; } = true;
        public ExcelVersion ExcelVersion { get; set; } = ExcelVersion.Excel2013;
    }

    public static class GridExcelExportExtension
    {
        /// <summary>Writes every record of <paramref name="view"/>.</summary>
        public static ExcelEngine ExportToExcel(this SfDataGrid grid, ICollectionViewAdv view, ExcelExportingOptions options) =>
            Export(grid, view?.Records.Select(r => r.Data) ?? Enumerable.Empty<object>(), options);

        /// <summary>Writes the given records (e.g. the selected items), in the order given.</summary>
        public static ExcelEngine ExportToExcel(this SfDataGrid grid, IEnumerable records, ExcelExportingOptions options) =>
            Export(grid, (records ?? new object[0]).Cast<object>(), options);

        static ExcelEngine Export(SfDataGrid grid, IEnumerable<object> records, ExcelExportingOptions options)
        {
            options = options ?? new ExcelExportingOptions();
            var engine = new ExcelEngine();
            engine.Excel.DefaultVersion = options.ExcelVersion;
            var sheet = engine.Excel.Workbooks.Create(1).Worksheets[0];
            var columns = grid.Columns.Where(c => !c.IsHidden && !options.ExcludeColumns.Contains(c.MappingName)).ToList();
            for (int c = 0; c < columns.Count; c++)
                sheet[1, c + 1].Text = columns[c].HeaderText ?? columns[c].MappingName;
            int row = 2;
            foreach (var record in records)
            {
                for (int c = 0; c < columns.Count; c++)
                {
                    var value = PropertyValueReader.GetValue(record, columns[c].MappingName);
                    if (options.ExportMode == ExportMode.Text)
                        sheet[row, c + 1].Text = Convert.ToString(value) ?? "";
                    else
                        sheet[row, c + 1].Value2 = value;
                }
                row++;
            }
            return engine;
        }
    }
}
