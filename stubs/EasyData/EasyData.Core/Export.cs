// Stand-in for the package EasyData.Core, which is not served here: result-set rows and columns
// and the contracts of data exporters and their settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EasyData.Aggregation;

namespace EasyData
{
    public class EasyDataCol
    {
        public string Id { get; set; }
        public int Index { get; set; }
        public string Label { get; set; }
        public DataType DataType { get; set; }
        public string GroupFooterColumnTemplate { get; set; } = "";
    }

    public class EasyDataRow : List<object>
    {
        public EasyDataRow(IEnumerable<object> values) : base(values) { }
    }

    public interface IEasyDataResultSet
    {
        IReadOnlyList<EasyDataCol> Cols { get; }
        IReadOnlyList<EasyDataRow> Rows { get; }
    }
}

namespace EasyData.Export
{
    public delegate Task BeforeRowAddedCallback(EasyDataRow row, Dictionary<string, object> extraData, CancellationToken ct);

    public interface IDataExportSettings
    {
        string Title { get; set; }
        string Description { get; set; }
        CultureInfo Culture { get; set; }
        AggregationSettings Aggregation { get; set; }
        Func<EasyDataRow, BeforeRowAddedCallback, CancellationToken, Task> BeforeRowAdded { get; set; }
    }

    public class BasicDataExportSettings : IDataExportSettings
    {
        public BasicDataExportSettings() : this(CultureInfo.InvariantCulture) { }
        public BasicDataExportSettings(CultureInfo culture) { Culture = (CultureInfo)culture.Clone(); }
        public string Title { get; set; }
        public string Description { get; set; }
        public CultureInfo Culture { get; set; }
        public AggregationSettings Aggregation { get; set; }
        public Func<EasyDataRow, BeforeRowAddedCallback, CancellationToken, Task> BeforeRowAdded { get; set; }
    }

    public interface IDataExporter
    {
        Task ExportAsync(IEasyDataResultSet data, Stream stream, IDataExportSettings settings, CancellationToken ct = default);
        string GetContentType();
        IDataExportSettings GetDefaultSettings(CultureInfo culture = null);
    }
}
