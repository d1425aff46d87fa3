/*
 * Turns a stream of already-sorted export rows into grouped output. Whenever a group key changes
 * it calls the callback with total rows for the groups that closed and header rows for the groups
 * that opened. Each group level, plus a grand level, keeps its own count and aggregate values, and
 * every data row feeds all of them. Callers must pass rows in group order and finish with a null
 * row, which flushes the last footers and the grand total. Each processed row has its group
 * columns nulled so the detail line does not repeat the key shown in the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using EasyData;
using EasyData.Aggregation;
using EasyData.Export;

namespace Korzh.EasyQuery.Services {
    public class ExportAggrContainer {
        /// <summary>
        /// A copy of the last processed row with its group values intact. Null means no row has
        /// been seen yet, which triggers the first headers and suppresses footers on an empty
        /// result.
        /// </summary>
        private EasyDataRow _prevRow = null;
        /// <summary>
        /// One accumulator per entry in _groups, with index 0 as the outermost group; change
        /// detection and footer order rely on this ordering.
        /// </summary>
        private readonly ExportAggrLevelData[] _levels;
        private readonly ExportAggrLevelData _grandLevel;
        private readonly List<DataGroup> _groups;
        /// <summary>
        /// Maps column id to its position in a row; ToDictionary throws if two data columns share
        /// an id.
        /// </summary>
        private readonly Dictionary<string, int> _colIdIndex;
        private readonly IDataExportSettings _settings;
        private readonly AggregationSettings _aggrSettings;
        private readonly IReadOnlyList<EasyDataCol> _dataCols;

        public ExportAggrContainer(Query query, IReadOnlyList<EasyDataCol> dataCols, IDataExportSettings settings)
        {
            _dataCols = dataCols;
            _colIdIndex = dataCols.ToDictionary(col => col.Id, col => col.Index);
            _settings = settings;
            _aggrSettings = _settings.Aggregation;
            _groups = _aggrSettings.Groups;

            _levels = new ExportAggrLevelData[_aggrSettings.Groups.Count];

            _grandLevel = new ExportAggrLevelData();

            if (_groups.Count > 0) {
                for (var i = 0; i < _groups.Count; i++) {
                    _levels[i] = new ExportAggrLevelData();
                    InitLevel(_levels[i]);
                }
            }
            // The grand level is set up even when there are no groups, so a grand total can still
            // be produced.
            InitLevel(_grandLevel);
        }

        private void InitLevel(ExportAggrLevelData level) {
            foreach (var dataAggregate in _aggrSettings.Aggregates) {
                // Throws KeyNotFoundException when an aggregate refers to a column id that is not
                // among the data columns.
                var dataCol = _dataCols[_colIdIndex[dataAggregate.ColId]];
                // Only columns of range data types get a slot starting at 0; aggregates on other
                // columns never get a value in total rows.
                if (DataTypeList.RangeDataTypes.Contains(dataCol.DataType)) {
                    level.Values.Add(dataAggregate.ColId, 0);
                }
            }
        }

        public async Task ProcessRowAsync(EasyDataRow row, BeforeRowAddedCallback beforeRowAddedCallback, CancellationToken ct) {
            // Without aggregation settings the container emits nothing and leaves the row
            // untouched.
            if (!_aggrSettings.HasAggregationData) {
                return;
            }

            //final total
            if (row == null) {
                // A null row marks the end of the data; if no row was ever processed, no footers
                // or grand total are produced.
                if (_prevRow != null) {
                    //footers of groups
                    for (var i = _groups.Count - 1; i >= 0; i--) {
                        var (pRow, options) = BuildTotalRow(i);
                        await beforeRowAddedCallback(pRow, options, ct);
                    }
                    //grand footer
                    if (_aggrSettings.HasGrandTotals && _aggrSettings.HasAggregates) {
                        var (pRow, pOptions) = BuildGrandTotalRow();
                        await beforeRowAddedCallback(pRow, pOptions, ct);
                    }
                }
                return;
            }

            // On the first row every level opens at once, so headers go out from the outermost
            // group inward.
            if (_prevRow == null) {
                for (var i = 0; i < _groups.Count; i++) {
                    var headerRow = BuildHeaderRow(row, i);
                    await beforeRowAddedCallback(headerRow, null, ct);
                }
            }
            else {
                // Finds the outermost level whose key columns differ from the previous row.
                // Example with groups [Country],[City]: (US, NY) then (US, Boston) gives level 1,
                // so the City total and a City header are emitted. (US, Boston) then (UK, Leeds)
                // gives level 0, so the City and Country totals are emitted, then Country and City
                // headers.
                var level = -1;
                for (var i = 0; i < _groups.Count; i++) {
                    foreach (var colId in _groups[i].Columns) {
                        var idx = _colIdIndex[colId];
                        var value1 = _prevRow[idx];
                        var value2 = row[idx];
                        if (!CompareValues(value1, value2)) {
                            level = i;
                            break;
                        }
                    }
                    if (level != -1) break;
                }
                if (level > -1) {
                    //total line for level groups
                    for (var i = _groups.Count - 1; i >= level; i--) {
                        var (pRow, options) = BuildTotalRow(i);
                        await beforeRowAddedCallback(pRow, options, ct);
                    }
                    //now header lines inside level groups

                    for (var i = level; i < _groups.Count; i++) {
                        var headerRow = BuildHeaderRow(row, i);
                        await beforeRowAddedCallback(headerRow, null, ct);
                    }
                }
            }
            // process current row
            CalculateAggrs(row);
            // The clone is taken before ClearRow, because ClearRow nulls the group values in the
            // caller's row and the next comparison needs them.
            _prevRow = CloneRow(row);
            ClearRow(row);
        }

        /// <summary>
        /// Strings are compared ignoring case only when both values are strings and
        /// CaseSensitiveGroups is off. Otherwise object.Equals is used, so two nulls match but a
        /// boxed int and a boxed long with the same number do not.
        /// </summary>
        protected virtual bool CompareValues(object value1, object value2) {
            if (value1 is string string1 && value2 is string string2 && !_aggrSettings.CaseSensitiveGroups) {
                return string.Compare(string1.ToString(), string2.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0;
            }
            else {
                return Equals(value1, value2);
            }
        }

        /// <summary>
        /// The label goes in the group's last column, using the previous row's value plus " Total",
        /// e.g. "Boston Total", with " (3)" appended when counts are on and the column has no
        /// footer template. Reading the level also resets its values and count, so the next group
        /// starts from zero.
        /// </summary>
        private (EasyDataRow row, Dictionary<string, object> options) BuildTotalRow(int level) {

            var totalRow = new EasyDataRow(new object[_dataCols.Count]);

            var footerColIdx = -1;

            foreach (var colId in _groups[level].Columns) {
                footerColIdx = _colIdIndex[colId];
                totalRow[footerColIdx] = _prevRow[footerColIdx];
            }

            totalRow[footerColIdx] = totalRow[footerColIdx]?.ToString() + " Total";

            // Aggregates without a slot in the level, such as those on non-range columns, stay
            // null in the total row.
            var aggrIds = _aggrSettings.Aggregates.Select(c => c.ColId).ToArray();

            var levelData = _levels[level].Values;

            foreach (var aggrId in aggrIds) {
                if (levelData.ContainsKey(aggrId)) {
                    var colIdx = _colIdIndex[aggrId];
                    totalRow[colIdx] = levelData[aggrId];
                    levelData[aggrId] = 0;
                }
            }

            var additionalOptions = new Dictionary<string, object>();

            if (_aggrSettings.HasRecordCount) {
                var cnt = _levels[level].Count;
                additionalOptions["GroupCount"] = cnt;
                if (footerColIdx != -1 && string.IsNullOrEmpty(_dataCols[footerColIdx].GroupFooterColumnTemplate)) {
                    totalRow[footerColIdx] = totalRow[footerColIdx] + " (" + cnt.ToString() + ")";
                }                
            }
            
            _levels[level].Count = 0;
            
            return (totalRow, additionalOptions);
        }

        /// <summary>
        /// Places "Total" in the first column of the outermost group, or in column 0 when there are
        /// no groups, e.g. "Total (120)" when record counts are enabled.
        /// </summary>
        private (EasyDataRow row, Dictionary<string, object> options) BuildGrandTotalRow() {
            var totalRow = new EasyDataRow(new object[_dataCols.Count]);

            var footerColIdx = 0;

            if (_groups.Count > 0) {
                var colIds = _groups[0].Columns;
                footerColIdx = _colIdIndex[colIds[0]];
            }
            totalRow[footerColIdx] = "Total";

            var aggrIds = _aggrSettings.Aggregates.Select(c => c.ColId).ToArray();

            var levelData = _grandLevel.Values;
            foreach (var aggrId in aggrIds) {
                if (levelData.ContainsKey(aggrId)) {
                    var colIdx = _colIdIndex[aggrId];
                    totalRow[colIdx] = levelData[aggrId];
                    levelData[aggrId] = 0;
                }
            }
            var additionalOptions = new Dictionary<string, object>();
            if (_aggrSettings.HasRecordCount) {
                var cnt = _grandLevel.Count;
                additionalOptions["GroupCount"] = cnt;
                if (footerColIdx != -1 && string.IsNullOrEmpty(_dataCols[footerColIdx].GroupFooterColumnTemplate)) {
                    totalRow[footerColIdx] = totalRow[footerColIdx] + " (" + cnt.ToString() + ")";
                }
            }
            return (totalRow, additionalOptions);
        }

        /// <summary>
        /// A header row carries only the values of this level's group columns; every other cell is
        /// null.
        /// </summary>
        private EasyDataRow BuildHeaderRow(EasyDataRow row, int level) {
            var headerRow = new EasyDataRow(new object[_dataCols.Count]);
            foreach (var colId in _groups[level].Columns) {
                var colIdx = _colIdIndex[colId];
                headerRow[colIdx] = row[colIdx];
            }
            return headerRow;
        }

        /// <summary>
        /// Every row increments the count of the grand level and of each group level, then updates
        /// each aggregate slot according to its function id.
        /// </summary>
        protected virtual void CalculateAggrs(EasyDataRow row) {


            void CalculateLevel(ExportAggrLevelData level) {
                level.Count++;
                foreach (var dataAggregate in _aggrSettings.Aggregates) {
                    _ = _dataCols[_colIdIndex[dataAggregate.ColId]];
                    if (!level.Values.ContainsKey(dataAggregate.ColId)) {
                        continue;
                    }
                    // Convert.ToDecimal turns a null cell into 0 and throws on text that is not
                    // numeric.
                    var colValue = row[_colIdIndex[dataAggregate.ColId]];
                    switch (dataAggregate.FuncId) {
                        case "COUNT":
                        case "CNTDST":
                            // COUNT and CNTDST both add one per row; neither skips nulls or
                            // duplicates.
                            level.Values[dataAggregate.ColId] = level.Values[dataAggregate.ColId] + 1;
                            break;

                        case "AVG": {
                                // This keeps a running mean from the previous mean and the new
                                // count. Example: mean 10 over 2 rows, then value 13, gives count
                                // 3 and (2*10+13)/3 = 11.
                                level.Values[dataAggregate.ColId] = ((decimal)(level.Count - 1) * level.Values[dataAggregate.ColId] + Convert.ToDecimal(colValue)) / level.Count;
                            }
                            break;

                        case "SUM": {
                                level.Values[dataAggregate.ColId] = level.Values[dataAggregate.ColId] + Convert.ToDecimal(colValue);
                            }
                            break;

                        case "MIN": {
                                var val = Convert.ToDecimal(colValue);
                                // While the level has seen only one row, the value is taken
                                // directly, replacing the initial 0. After that, it replaces the
                                // stored value only if it is smaller.
                                if (!(level.Count <= 1) && val >= level.Values[dataAggregate.ColId]) {
                                    break;
                                }
                                level.Values[dataAggregate.ColId] = val;
                            }
                            break;

                        case "MAX": {
                                var val = Convert.ToDecimal(colValue);
                                // This mirrors MIN: the first row's value is taken as is, and
                                // later values replace it only if they are larger.
                                if (!(level.Count <= 1) && val <= level.Values[dataAggregate.ColId]) {
                                    break;
                                }
                                level.Values[dataAggregate.ColId] = val;
                            }
                            break;
                    }
                }
            }

            CalculateLevel(_grandLevel);
            foreach (var groupAggrLevel in _levels) {
                CalculateLevel(groupAggrLevel);
            }
        }

        /// <summary>
        /// Nulls the group key cells in the caller's row, so the detail line shows only non-key
        /// data under its header.
        /// </summary>
        private void ClearRow(EasyDataRow row) {
            foreach (var group in _groups) {
                foreach (var colId in group.Columns) {
                    var colIdx = _colIdIndex[colId];
                    row[colIdx] = null;
                }
            }
        }

        /// <summary>
        /// A shallow copy: the cell references are shared, but the array is new, so ClearRow cannot
        /// alter the clone.
        /// </summary>
        private EasyDataRow CloneRow(EasyDataRow row) {
            var clone = new EasyDataRow(new object[row.Count]);
            for (var i = 0; i < row.Count; i++) {
                clone[i] = row[i];
            }
            return clone;
        }

        /// <summary>
        /// Currency and float columns get "{0:N}", which adds group separators and the culture's
        /// default decimals. Integer-like columns get "{0:N0}", and all other types get null.
        /// </summary>
        protected virtual string GetDefaultDisplayFormat(EasyDataCol col) {
            if (col.DataType == DataType.Currency || col.DataType == DataType.Float) {
                return "{0:N}";
            }
            else if (col.DataType == DataType.Int32 || col.DataType == DataType.Int64 || col.DataType == DataType.Byte || col.DataType == DataType.Word) {
                return "{0:N0}";
            }
            return null;
        }
    }

    /// <summary>
    /// Count holds the rows seen since the last reset. Values holds one decimal accumulator per
    /// aggregated column id.
    /// </summary>
    public class ExportAggrLevelData {
        public int Count { get; set; }

        public Dictionary<string, decimal> Values { get; } = new Dictionary<string, decimal>();
    }


}
