/*
 * Turns a project's inventory items, with their works, pathogens and group species, into export
 * DataSets, work-order report DataSets and chart tables. Each public entry point builds an EF
 * query for inventory items, covering either the whole project or the chosen levels, and narrows
 * it with filters. It runs that query through database.Queries, then trims the returned rows by
 * selected or filtered Guid sets. Export paths convert the rows to InventoryItemTableDto through
 * FromDataSet and write them back into typed DataTables through FillDataSet and the GetColumnValue
 * overloads, while chart paths count grouped values and hand them to CreateChartResultDataTable.
 * Shared display helpers turn drop-down keys, booleans, dates and level Guids into readable text,
 * and the only shared state is the read-only natural-sort comparer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Charts;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using NaturalSort.Extension;
using CalroNia.Wpf.Extensions;
using static iSiMAN5.App.Controls.TableColumn;
using EnumerableEx = System.Linq.EnumerableEx;

namespace iSiMAN5.App.ExportImport {
    /// <summary>
    /// All members are static; apart from _comparer no state is kept between calls, and each
    /// querying method opens its own repository in a using scope.
    /// </summary>
    internal static class DataExport {
        /// <summary>
        /// Compares with the current culture and orders embedded numbers by value, so "Tree 2"
        /// sorts before "Tree 10". It sorts multi-value cell text and chart rows by primary-axis
        /// label.
        /// </summary>
        private static readonly System.Collections.Generic.IComparer<string> _comparer =
            System.StringComparer.CurrentCulture.WithNaturalSort();

        /// <summary>
        /// Chooses the starting item set and the narrowing that applies. Project takes every item
        /// of the project, while the other three start from the items on levelsFilter. Selected
        /// adds the selectedData Guid sets, Filtered adds the filter and the filteredData sets, and
        /// Levels applies nothing beyond the level list.
        /// </summary>
        public enum ExportOptions {
            Project = 0,
            Levels = 1,
            Filtered = 2,
            Selected = 3
        }

        /// <summary>
        /// Produces the export DataSet: GetExportDto supplies the item DTOs, then one DataTable is
        /// created per table name from GetDsTableName and one typed column per result column, named
        /// by its Id. When joined is true everything lands in a single InventoryItem table;
        /// otherwise works, pathogens and group species each get their own table.
        /// </summary>
        public static async Task<System.Data.DataSet> GetExportData(IDatabase database, ExportOptions option,
            ProjectDto project, System.Collections.Generic.List<System.Guid> levelsFilter,
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Guid>> selectedData,
            Model.Filter filter, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Guid>> filteredData,
            System.Collections.Generic.List<IDataItem> resultColumns, System.Collections.Generic.List<IDataItem> queryColumns, bool joined,
            Model.Filter fixedFilter = null) {
            var result =
                await GetExportDto(database, option, project, levelsFilter, selectedData, filter, filteredData, resultColumns,
                    queryColumns, joined, fixedFilter);
            var ds = new System.Data.DataSet();
            // Distinct here is the keyed overload from System.Interactive, giving one column per
            // DatabaseTable. Several DatabaseTable values still map to the InventoryItem name, so
            // the Contains check is needed, because adding a table name twice throws.
            foreach (var column in resultColumns.Distinct(x => x.DatabaseTable)) {
                string tableName = GetDsTableName(column, joined);

                if (!ds.Tables.Contains(tableName)) {
                    ds.Tables.Add(tableName);
                }
            }

            // With no result columns no table exists and an empty DataSet is returned. Column Ids
            // must be unique within one table, as DataColumnCollection.Add rejects a repeated
            // name.
            if (ds.Tables.Count > 0) {
                foreach (var column in resultColumns) {
                    ds.Tables[GetDsTableName(column, joined)].Columns.Add(column.Id, GetColumnType(column));
                }

                // All columns exist before the first row is written, because FillDataSet assigns
                // every cell of a row by column Id.
                foreach (var d in result) {
                    FillDataSet(ds, d, resultColumns, joined);
                }
            }

            return ds;
        }

        /// <summary>
        /// Runs the item query with all narrowing applied and returns the DTOs that FromDataSet
        /// builds for the chosen joined layout. Narrowing happens in two stages: conditions that
        /// fit into SQL go into the EF queries and queryFilter. Large item Guid sets and every
        /// work, pathogen and group-species Guid set are applied afterwards by removing rows from
        /// the returned tables.
        /// </summary>
        public static async Task<List<InventoryItemTableDto>> GetExportDto(IDatabase database, ExportOptions option,
            ProjectDto project, System.Collections.Generic.List<System.Guid> levelsFilter,
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Guid>> selectedData,
            Model.Filter filter, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Guid>> filteredData,
            System.Collections.Generic.List<IDataItem> resultColumns, System.Collections.Generic.List<IDataItem> queryColumns, bool joined,
            Model.Filter fixedFilter = null) {
            using var repo = database.GetRepository();
            IQueryable<InventoryItem> inventoryItemQuery;

            // Project ignores levelsFilter. Every other option starts from levelsFilter, so items
            // outside those levels are never exported.
            if (option == ExportOptions.Project) {
                inventoryItemQuery = repo.GetQueryable<InventoryItem>().Where(x => x.ProjectGuid == project.Guid);
            }
            else {
                inventoryItemQuery = repo.GetQueryable<InventoryItem>().Where(x => levelsFilter.Contains(x.LevelGuid));
            }

            IQueryable<Work> workFilterQuery = null;
            HashSet<System.Guid> inventoryItemFilter = null;
            HashSet<System.Guid> workFilter = null;
            HashSet<System.Guid> pathogenFilter = null;
            HashSet<System.Guid> groupSpeciesFilter = null;
            (string sql, System.Collections.Generic.List<(string, object)> parameters)? queryFilter = null;

            // Selected reads selectedData, which must be non-null for this option. Keys other than
            // the four entity names are ignored, and a missing key leaves its set null, which
            // means no narrowing for that entity.
            if (option == ExportOptions.Selected) {
                foreach (string key in selectedData.Keys) {
                    switch (key) {
                        case nameof(InventoryItem):
                            inventoryItemFilter = new HashSet<System.Guid>(selectedData[key]);

                            break;
                        case nameof(Work):
                            workFilter = new HashSet<System.Guid>(selectedData[key]);

                            break;
                        case nameof(TreePathogen):
                            pathogenFilter = new HashSet<System.Guid>(selectedData[key]);

                            break;
                        case nameof(InventoryItemGroupSpecies):
                            groupSpeciesFilter = new HashSet<System.Guid>(selectedData[key]);

                            break;
                    }
                }
            }
            else if (option == ExportOptions.Filtered) {
                // For Filtered, the filter narrows items and works in the EF queries and also
                // yields a SQL fragment with parameters that GetInventoryItemTableData receives.
                // filteredData then adds Guid sets the same way Selected does, and either part may
                // be null.
                if (filter != null) {
                    inventoryItemQuery = filter.ApplyFilter(inventoryItemQuery);
                    workFilterQuery = filter.ApplyWorkFilter(repo.GetQueryable<Work>());
                    queryFilter = filter.GetQueryFilter();
                }

                if (filteredData != null) {
                    foreach (string key in filteredData.Keys) {
                        switch (key) {
                            case nameof(InventoryItem):
                                inventoryItemFilter = new HashSet<System.Guid>(filteredData[key]);

                                break;
                            case nameof(Work):
                                workFilter = new HashSet<System.Guid>(filteredData[key]);

                                break;
                            case nameof(TreePathogen):
                                pathogenFilter = new HashSet<System.Guid>(filteredData[key]);

                                break;
                            case nameof(InventoryItemGroupSpecies):
                                groupSpeciesFilter = new HashSet<System.Guid>(filteredData[key]);

                                break;
                        }
                    }
                }
            }

            // An item Guid set under 1000 entries is pushed into the item query. A set of 1000 or
            // more skips this step and is applied after the query by removing D_InventoryItem
            // rows, so each set is applied exactly once. Example: 999 Guids become a Contains
            // condition, while 1000 Guids go to the row-removal step below.
            if (inventoryItemFilter != null && inventoryItemFilter.Count < 1000) {
                inventoryItemQuery = inventoryItemQuery.Where(x => inventoryItemFilter.Contains(x.Guid));
            }

            // fixedFilter applies on top of every option, Project and Selected included. When no
            // work query exists yet it starts from all works, so a work condition in fixedFilter
            // still limits works.
            if (fixedFilter != null) {
                inventoryItemQuery = fixedFilter.ApplyFilter(inventoryItemQuery);
                workFilterQuery = fixedFilter.ApplyWorkFilter(workFilterQuery ?? repo.GetQueryable<Work>());
            }

            // Loads every level of every level setting of the project, with LevelSettings
            // included, and maps each to LevelDto for FromDataSet.
            var levelGuids = await repo.GetQueryable<Project>()
                                           .Where(x => x.Guid == project.Guid)
                                           .SelectMany(x => x.ProjectSettings.LevelSettings.SelectMany(y => y.Levels))
                                           .Include(x => x.LevelSettings)
                                           .ToListAsync()
                                       ;

            var levels = levelGuids.Select(x => LevelDto.Create(x)).ToList();

            // The columns come from queryColumns, which may differ from the resultColumns that
            // GetExportData writes out. The DataSet is disposed when the method returns, after
            // FromDataSet has read it.
            using var sourceData = await database.Queries.GetInventoryItemTableData(inventoryItemQuery.Select(x => x.Guid),
                workFilterQuery?.Select(x => x.Guid), queryFilter, queryColumns.Select(x => x.GetQueryOptions()).ToList(), true);

            // Rows are collected with ToList before removal because a DataRowCollection cannot
            // change while it is being enumerated. A Guid cell may arrive as a Guid or as text,
            // and the fallback parses its string form.
            if (inventoryItemFilter != null && inventoryItemFilter.Count >= 1000) {
                sourceData.Tables["D_InventoryItem"].AsEnumerable()
                    .Where(x => !inventoryItemFilter.Contains(x["Guid"] as System.Guid? ?? new System.Guid(x["Guid"].ToString())))
                    .ToList().ForEach(x => sourceData.Tables["D_InventoryItem"].Rows.Remove(x));
            }

            // Work, pathogen and group-species sets are never put into SQL. Their rows are removed
            // here only when the query returned that table, which depends on the requested
            // columns. Removing a child row leaves its inventory item row in place.
            if (workFilter != null && sourceData.Tables.Contains($"D_{nameof(Work)}")) {
                sourceData.Tables[$"D_{nameof(Work)}"].AsEnumerable()
                    .Where(x => !workFilter.Contains(x["Guid"] as System.Guid? ?? new System.Guid(x["Guid"].ToString()))).ToList()
                    .ForEach(x => {
                        sourceData.Tables[$"D_{nameof(Work)}"].Rows.Remove(x);
                    });
            }

            if (pathogenFilter != null && sourceData.Tables.Contains("D_TreePathogen")) {
                sourceData.Tables["D_TreePathogen"].AsEnumerable()
                    .Where(x => !pathogenFilter.Contains(x["Guid"] as System.Guid? ?? new System.Guid(x["Guid"].ToString()))).ToList()
                    .ForEach(x => sourceData.Tables["D_TreePathogen"].Rows.Remove(x));
            }

            if (groupSpeciesFilter != null && sourceData.Tables.Contains("D_InventoryItemGroupSpecies")) {
                sourceData.Tables["D_InventoryItemGroupSpecies"].AsEnumerable()
                    .Where(x => !groupSpeciesFilter.Contains(x["Guid"] as System.Guid? ?? new System.Guid(x["Guid"].ToString()))).ToList()
                    .ForEach(x => sourceData.Tables["D_InventoryItemGroupSpecies"].Rows.Remove(x));
            }

            var result = InventoryItemTableDto.FromDataSet(sourceData, queryColumns, project, levels, joined, false);

            return result;
        }

        /// <summary>
        /// Returns the Guids of the items that the levels, filter and filteredData leave, without
        /// building DTOs. Unlike the export path, a null or empty levelsFilter means the whole
        /// project and only the InventoryItem key of filteredData counts. Work filters are not
        /// applied here.
        /// </summary>
        public static async Task<List<System.Guid>> GetExportFilterInventoryItemGuids(IDatabase database, ProjectDto project,
            System.Collections.Generic.List<System.Guid> levelsFilter, Model.Filter filter,
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Guid>> filteredData,
            bool activeOnly = true) {
            using var repo = database.GetRepository();

            // With activeOnly false the context's record-state filtering is switched off for this
            // repository only, so the query runs without it.
            if (!activeOnly) {
                repo.Context.RecordStateFilterEnabled = false;
            }

            IQueryable<InventoryItem> inventoryItemQuery;

            if (levelsFilter == null || levelsFilter.Count == 0) {
                inventoryItemQuery = repo.GetQueryable<InventoryItem>().Where(x => x.ProjectGuid == project.Guid);
            }
            else {
                inventoryItemQuery = repo.GetQueryable<InventoryItem>().Where(x => levelsFilter.Contains(x.LevelGuid));
            }

            HashSet<System.Guid> inventoryItemFilter = null;
            (string sql, System.Collections.Generic.List<(string, object)> parameters)? queryFilter = null;

            if (filter != null) {
                inventoryItemQuery = filter.ApplyFilter(inventoryItemQuery);
                queryFilter = filter.GetQueryFilter();
            }

            if (filteredData != null) {
                foreach (string key in filteredData.Keys) {
                    if (key == nameof(InventoryItem)) {
                        inventoryItemFilter = new HashSet<System.Guid>(filteredData[key]);
                    }
                }
            }

            if (inventoryItemFilter != null && inventoryItemFilter.Count < 1000) {
                inventoryItemQuery = inventoryItemQuery.Where(x => inventoryItemFilter.Contains(x.Guid));
            }

            // A single Guid column marked IsAlwaysInResult is enough to read item identities from
            // the query result.
            var columns = new System.Collections.Generic.List<Controls.TableColumn> {
                new Controls.TableColumn(nameof(InventoryItem.Guid), Controls.TableColumn.Tables.InventoryItem, false, null) {
                    IsAlwaysInResult = true
                }
            };

            using var sourceData = await database.Queries.GetInventoryItemTableData(inventoryItemQuery.Select(x => x.Guid), null,
                queryFilter, columns.Select(x => x.GetQueryOptions()).ToList(), false);

            // Guids are de-duplicated in the order they first appear, in case the result holds an
            // item in more than one row.
            var guids = new System.Collections.Generic.List<System.Guid>();

            foreach (System.Data.DataRow row in sourceData.Tables[0].Rows) {
                System.Guid guid = row["Guid"].ConvertDbValue<System.Guid>();

                if (!guids.Contains(guid)) {
                    guids.Add(guid);
                }
            }

            // Sets of 1000 or more are applied here in memory, matching the threshold above, and
            // the order is kept.
            if (inventoryItemFilter != null && inventoryItemFilter.Count >= 1000) {
                guids = guids.Where(x => inventoryItemFilter.Contains(x)).ToList();
            }

            return guids;
        }

        /// <summary>
        /// Builds the report DataSet for one work order: project items that have at least one work
        /// on the order, with works limited to that order. Output tables are always split (joined
        /// false), so works appear in their own TreeWork table.
        /// </summary>
        public static async Task<System.Data.DataSet> GetWorkOrderReportData(IDatabase database, ExportOptions option, ProjectDto project,
            WorkOrderDto workOrder, System.Collections.Generic.List<System.Guid> selectedWorkGuids, System.Collections.Generic.List<IDataItem> resultColumns) {
            using var repo = database.GetRepository();

            // Record-state filtering is switched off, and the item query then admits only Active
            // records explicitly, so the allowed states are set here rather than by the
            // context.
            repo.Context.RecordStateFilterEnabled = false;

            var inventoryItemQuery = repo.GetQueryable<InventoryItem>().Where(x =>
                x.ProjectGuid == project.Guid && x.Works.Any(y => y.WorkOrderGuid == workOrder.Guid) &&
                (x.RecordState == RecordStates.Active));

            // The list holds Guid? so that Contains compares against the nullable WorkOrderGuid in
            // the EF query.
            var workOrderGuids = new System.Collections.Generic.List<System.Guid?> { workOrder.Guid };
            var workFilterQuery = repo.GetQueryable<Work>().Where(x => workOrderGuids.Contains(x.WorkOrderGuid));

            HashSet<System.Guid> workFilter = null;

            // Only Selected narrows works further. Any other option exports every work of the
            // order and leaves selectedWorkGuids unused.
            if (option == ExportOptions.Selected) {
                workFilter = new HashSet<System.Guid>(selectedWorkGuids);
            }

            // With record-state filtering off, levels are taken only from a project whose own
            // RecordState is Active.
            var levels = (await repo.GetQueryable<Project>().Where(x => x.Guid == project.Guid && x.RecordState == RecordStates.Active)
                    .SelectMany(x => x.ProjectSettings.LevelSettings.SelectMany(y => y.Levels))
                    .Include(x => x.LevelSettings)
                    .ToListAsync())
                .Select(x => LevelDto.Create(x)).ToList()
                ;

            using var sourceData = await database.Queries.GetInventoryItemTableData(inventoryItemQuery.Select(x => x.Guid), workFilterQuery?.Select(x => x.Guid), queryFilter: null, columns: resultColumns.Select(x => x.GetQueryOptions()).ToList());

            // After unselected works are removed, items left with no remaining work are removed
            // too. Example: item A has works W1 and W2 and item B has W3; selecting only W1 keeps
            // A with W1 and drops B. This runs only when both tables came back from the query.
            if (workFilter != null && sourceData.Tables.Contains("D_Work") && sourceData.Tables.Contains("D_InventoryItem")) {
                sourceData.Tables["D_Work"].AsEnumerable()
                    .Where(x => !workFilter.Contains(x["Guid"] as System.Guid? ?? new System.Guid(x["Guid"].ToString())))
                    .ToList().ForEach(x => {
                        sourceData.Tables["D_Work"].Rows.Remove(x);
                    });

                var inventoryItems = sourceData.Tables["D_Work"].AsEnumerable().Select(x => (x["InventoryItemGuid"] as System.Guid?) ?? new System.Guid(x["InventoryItemGuid"].ToString()))
                    .Distinct()
                    .ToList();

                sourceData.Tables["D_InventoryItem"].AsEnumerable()
                    .Where(x => !inventoryItems.Contains(x["Guid"] as System.Guid? ?? new System.Guid(x["Guid"].ToString())))
                    .ToList().ForEach(x => {
                        sourceData.Tables["D_InventoryItem"].Rows.Remove(x);
                    });
            }

            // From here the DataSet is built the same way as in GetExportData, always with joined
            // false.
            var result = InventoryItemTableDto.FromDataSet(sourceData, resultColumns, project, levels, false);

            var ds = new System.Data.DataSet();

            foreach (var column in resultColumns.Distinct(x => x.DatabaseTable)) {
                string tableName = GetDsTableName(column, false);

                if (!ds.Tables.Contains(tableName)) {
                    ds.Tables.Add(tableName);
                }
            }

            if (ds.Tables.Count > 0) {
                foreach (var column in resultColumns) {
                    ds.Tables[GetDsTableName(column, false)].Columns.Add(column.Id, GetColumnType(column));
                }

                foreach (var d in result) {
                    FillDataSet(ds, d, resultColumns, false);
                }
            }

            return ds;
        }

        /// <summary>
        /// Counts, for each primary-axis value, how many distinct secondary-axis values occur, and
        /// returns the chart table from CreateChartResultDataTable. It returns null when either
        /// axis id is empty or not found in its list. Narrowing follows the rules of GetExportDto,
        /// except that every Guid set is applied to the single flat table that GetChartSeriesData
        /// returns.
        /// </summary>
        public static async Task<System.Data.DataTable> GetChartSeriesData(IDatabase database, ExportOptions option, ChartSeriesSetup series,
            System.Collections.Generic.IList<DataItem> primaryAxisItems, System.Collections.Generic.IList<DataItem> secondaryAxisItems,
            ProjectDto project, System.Collections.Generic.List<System.Guid> levelsFilter,
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Guid>> selectedData, Model.Filter filter,
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Guid>> filteredData) {
            var primaryAxisItem =
                primaryAxisItems.Where(x => x.Id == series.PrimaryAxisItem).FirstOrDefault();

            var secondaryAxisItem =
                secondaryAxisItems.Where(x => x.Id == series.SecondaryAxisItem)
                    .FirstOrDefault();

            if (!string.IsNullOrEmpty(series.PrimaryAxisItem) && !string.IsNullOrEmpty(series.SecondaryAxisItem) && primaryAxisItem != null && secondaryAxisItem != null) {
                using var repo = database.GetRepository();
                IQueryable<InventoryItem> inventoryItemQuery;

                if (option == ExportOptions.Project) {
                    inventoryItemQuery = repo.GetQueryable<InventoryItem>().Where(x => x.ProjectGuid == project.Guid);
                }
                else {
                    inventoryItemQuery = repo.GetQueryable<InventoryItem>().Where(x => levelsFilter.Contains(x.LevelGuid));
                }

                IQueryable<Work> workFilterQuery = null;
                HashSet<System.Guid> inventoryItemFilter = null;
                HashSet<System.Guid> workFilter = null;
                HashSet<System.Guid> pathogenFilter = null;
                HashSet<System.Guid> groupSpeciesFilter = null;
                (string sql, System.Collections.Generic.List<(string, object)> parameters)? queryFilter = null;

                if (option == ExportOptions.Selected) {
                    foreach (string key in selectedData.Keys) {
                        switch (key) {
                            case nameof(InventoryItem):
                                inventoryItemFilter = new HashSet<System.Guid>(selectedData[key]);

                                break;
                            case nameof(Work):
                                workFilter = new HashSet<System.Guid>(selectedData[key]);

                                break;
                            case nameof(TreePathogen):
                                pathogenFilter = new HashSet<System.Guid>(selectedData[key]);

                                break;
                            case nameof(InventoryItemGroupSpecies):
                                groupSpeciesFilter = new HashSet<System.Guid>(selectedData[key]);

                                break;
                        }
                    }
                }
                else if (option == ExportOptions.Filtered) {
                    if (filter != null) {
                        inventoryItemQuery = filter.ApplyFilter(inventoryItemQuery);
                        workFilterQuery = filter.ApplyWorkFilter(repo.GetQueryable<Work>());
                        queryFilter = filter.GetQueryFilter();
                    }

                    if (filteredData != null) {
                        foreach (string key in filteredData.Keys) {
                            switch (key) {
                                case nameof(InventoryItem):
                                    inventoryItemFilter = new HashSet<System.Guid>(filteredData[key]);

                                    break;
                                case nameof(Work):
                                    workFilter = new HashSet<System.Guid>(filteredData[key]);

                                    break;
                                case nameof(TreePathogen):
                                    pathogenFilter = new HashSet<System.Guid>(filteredData[key]);

                                    break;
                                case nameof(InventoryItemGroupSpecies):
                                    groupSpeciesFilter = new HashSet<System.Guid>(filteredData[key]);

                                    break;
                            }
                        }
                    }
                }

                // Same split as in GetExportDto: item sets under 1000 go into the query, and
                // larger ones are removed from the flat table below.
                if (inventoryItemFilter != null && inventoryItemFilter.Count < 1000) {
                    inventoryItemQuery = inventoryItemQuery.Where(x => inventoryItemFilter.Contains(x.Guid));
                }

                // Each tuple is (table, column, alias). Guid columns are requested only for active
                // sets, because the row removals below read them by alias; the item Guid is always
                // included for the large-set case.
                System.Collections.Generic.List<(string, string, string)> columns =
                    new System.Collections.Generic.List<(string, string, string)> {
                    primaryAxisItem.GetQueryOptions(),
                    secondaryAxisItem.GetQueryOptions(),
                    ("D_InventoryItem", nameof(InventoryItem.Guid), $"D_{nameof(InventoryItem)}_{nameof(InventoryItem.Guid)}"),
                };

                if (workFilter != null) {
                    columns.Add(("D_Work", nameof(Work.Guid), $"D_{nameof(Work)}_{nameof(Work.Guid)}"));
                }

                if (pathogenFilter != null) {
                    columns.Add(("D_TreePathogen", nameof(TreePathogen.Guid), "D_TreePathogen_Guid"));
                }

                if (groupSpeciesFilter != null) {
                    columns.Add(("D_InventoryItemGroupSpecies", nameof(InventoryItemGroupSpecies.Guid),
                        "D_InventoryItemGroupSpecies_Guid"));
                }

                var levelGuids = await repo.GetQueryable<Project>().Where(x => x.Guid == project.Guid)
                    .SelectMany(x => x.ProjectSettings.LevelSettings.SelectMany(y => y.Levels))
                    .Include(x => x.LevelSettings)
                    .ToListAsync();

                // Keyed by the Guid string so that GetChartStringValue can turn a level Guid cell
                // into the level name.
                var levels = levelGuids.Select(x => LevelDto.Create(x)).ToDictionary(x => x.Guid.ToString());

                var sourceData = await database.Queries.GetChartSeriesData(inventoryItemQuery.Select(x => x.Guid), workFilterQuery?.Select(x => x.Guid), queryFilter, columns, true);

                if (inventoryItemFilter != null && inventoryItemFilter.Count >= 1000) {
                    sourceData.AsEnumerable().Where(x => !inventoryItemFilter.Contains(x[$"D_{nameof(InventoryItem)}_{nameof(InventoryItem.Guid)}"] as System.Guid? ?? new System.Guid(x[$"D_{nameof(InventoryItem)}_{nameof(InventoryItem.Guid)}"].ToString())))
                        .ToList().ForEach(x => sourceData.Rows.Remove(x));
                }

                // A row whose work Guid is DBNull is kept, so items with no work stay counted.
                // Only rows carrying a work outside the set are removed, and the pathogen and
                // group-species steps below follow the same rule.
                if (workFilter != null) {
                    sourceData.AsEnumerable().Where(x => (x[$"D_{nameof(Work)}_{nameof(Work.Guid)}"] != System.DBNull.Value) && !workFilter.Contains(x[$"D_{nameof(Work)}_{nameof(Work.Guid)}"] as System.Guid? ?? new System.Guid(x[$"D_{nameof(Work)}_{nameof(Work.Guid)}"].ToString())))
                        .ToList().ForEach(x => sourceData.Rows.Remove(x));
                }

                if (pathogenFilter != null) {
                    sourceData.AsEnumerable().Where(x => (x[$"D_{nameof(TreePathogen)}_{nameof(TreePathogen.Guid)}"] != System.DBNull.Value) && !pathogenFilter.Contains(x[$"D_{nameof(TreePathogen)}_{nameof(TreePathogen.Guid)}"] as System.Guid? ?? new System.Guid(x[$"D_{nameof(TreePathogen)}_{nameof(TreePathogen.Guid)}"].ToString())))
                        .ToList().ForEach(x => sourceData.Rows.Remove(x));
                }

                if (groupSpeciesFilter != null) {
                    sourceData.AsEnumerable()
                        .Where(x => (x[$"D_{nameof(InventoryItemGroupSpecies)}_{nameof(InventoryItemGroupSpecies.Guid)}"] != System.DBNull.Value) && !groupSpeciesFilter.Contains(x[$"D_{nameof(InventoryItemGroupSpecies)}_{nameof(InventoryItemGroupSpecies.Guid)}"] as System.Guid? ?? new System.Guid(x[$"D_{nameof(InventoryItemGroupSpecies)}_{nameof(InventoryItemGroupSpecies.Guid)}"].ToString())))
                        .ToList().ForEach(x => sourceData.Rows.Remove(x));
                }

                // Each row becomes a pair of the converted primary value and the raw secondary
                // value, and rows with no secondary value are dropped. Grouping by primary value
                // and counting distinct pairs gives the number of distinct secondary values per
                // primary value. Example: Oak with secondary values A, A and B gives (Oak, Oak,
                // 2), with the primary value doubling as the legend value.
                var groups = sourceData.AsEnumerable()
                    .Select(x => new {
                        PrimaryAxisItem = ConvertValue(primaryAxisItem, x[primaryAxisItem.DatabaseAlias]),
                        SecondaryAxisItem = x[secondaryAxisItem.DatabaseAlias]
                    }).Where(x => x.SecondaryAxisItem != System.DBNull.Value)
                    .GroupBy(x => x.PrimaryAxisItem)
                    .Select(x => (x.Key, x.Key, x.Distinct().Count()))
                    ;

                // DropDownDisplayMemberPath is set on the DataItem taken from primaryAxisItems
                // itself, so the chosen format stays on that item after the call. Anything other
                // than Code or Description falls back to DisplayText.
                if (primaryAxisItem.ColumnType == ColumnTypes.DropDown) {
                    primaryAxisItem.DropDownDisplayMemberPath = series.ChartSetup.PrimaryAxisLookuptableFormat switch
                    {
                        LookuptableFormat.Code => nameof(IComboboxItem.CodeText),
                        LookuptableFormat.Description => nameof(IComboboxItem.DescriptionText),
                        _ => nameof(IComboboxItem.DisplayText),
                    };
                }

                // The legend uses a copy of the primary item, so it can show the same values in
                // its own lookup format without changing the axis labels.
                DataItem legendItemClone = new DataItem(primaryAxisItem);

                if (legendItemClone.ColumnType == ColumnTypes.DropDown) {
                    legendItemClone.DropDownDisplayMemberPath = series.ChartSetup.LegendLookuptableFormat switch
                    {
                        LookuptableFormat.Code => nameof(IComboboxItem.CodeText),
                        LookuptableFormat.Description => nameof(IComboboxItem.DescriptionText),
                        _ => nameof(IComboboxItem.DisplayText),
                    };
                }

                var result = CreateChartResultDataTable(series, primaryAxisItem, secondaryAxisItem, legendItemClone, groups, levels);

                return result;
            }

            return null;
        }

        /// <summary>
        /// Builds a chart table from rows already in memory, whose columns are named by DataItem
        /// Id. The legend item defaults to the primary item when series.LegendItem is not found.
        /// Returns null when an axis is unset or not found, data is null, or data lacks the primary
        /// column.
        /// </summary>
        public static System.Data.DataTable GetChartSeriesData(System.Data.DataTable data, ChartSeriesSetup series,
            System.Collections.Generic.IList<DataItem> primaryAxisItems, System.Collections.Generic.IList<DataItem> secondaryAxisItems) {
            var primaryAxisItem =
                primaryAxisItems.Where(x => x.Id == series.PrimaryAxisItem).FirstOrDefault();

            var secondaryAxisItem =
                secondaryAxisItems.Where(x => x.Id == series.SecondaryAxisItem)
                    .FirstOrDefault();
            var legendItem = primaryAxisItems.Where(x => x.Id == series.LegendItem).FirstOrDefault();
            legendItem ??= primaryAxisItem;

            if (!string.IsNullOrEmpty(series.PrimaryAxisItem) && !string.IsNullOrEmpty(series.SecondaryAxisItem) && primaryAxisItem != null &&
                secondaryAxisItem != null && data != null && data.Columns.Contains(primaryAxisItem.Id)) {
                // Rows are grouped by the pair of primary and legend values and counted plainly,
                // not distinctly. Example: rows (Oak, Young), (Oak, Young) and (Oak, Old) give
                // (Oak, Young, 2) and (Oak, Old, 1).
                var groups = data.AsEnumerable()
                    .Select(x => new {
                        PrimaryAxisItem = x[primaryAxisItem.Id],
                        LegendItem = x[legendItem.Id]
                    })
                    .GroupBy(x => (x.PrimaryAxisItem, x.LegendItem))
                    .Select(x => (x.Key.PrimaryAxisItem, x.Key.LegendItem, x.Count()))
                    ;

                // levels is null here, so GetChartStringValue skips all conversion: labels are the
                // raw values' ToString text, or the localized "Empty" for null and DBNull.
                var result = CreateChartResultDataTable(series, primaryAxisItem, secondaryAxisItem, legendItem, groups, null);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Turns one stored value into display text. Drop-down keys become their lookup text,
        /// booleans the localized Yes or No, and DateTime values the current culture's short date.
        /// A null dataItem skips conversion, and null or DBNull gives null rather than an empty
        /// string.
        /// </summary>
        public static string GetDisplayValue(IDataItem dataItem, object val) {
            object validatedValue = val;

            if (dataItem != null) {
                if (dataItem.ColumnType == ColumnTypes.DropDown) {
                    validatedValue = AlterDropDownValue(dataItem, val);
                }
                else if (dataItem.ColumnType == ColumnTypes.Bool) {
                    validatedValue = AlterBoolValue(dataItem, val);
                }
                else if (dataItem.ColumnType == ColumnTypes.DateTime && val is System.DateTime) {
                    validatedValue = ((System.DateTime)val).ToShortDateString();
                }
            }

            if (validatedValue == null || validatedValue == System.DBNull.Value) {
                return null;
            }

            return validatedValue.ToString();
        }

        /// <summary>
        /// Multi-valued cells come back from GetValue as List&lt;object&gt;. Each entry is
        /// converted, sorted with the natural comparer and joined with line breaks, and an empty
        /// list gives null.
        /// </summary>
        public static string GetDisplayValue(IDataItem dataItem, InventoryItemTableDto inventoryItem,
            bool ignoreDoneWork = false) {
            object val = GetValue(dataItem, inventoryItem, ignoreDoneWork);

            if (val is System.Collections.Generic.List<object> objects) {
                string text = null;

                if (objects.Count > 0) {
                    var list = objects.Select(x => GetDisplayValue(dataItem, x)).OrderBy(x => x, _comparer).ToList();
                    text = string.Join(System.Environment.NewLine, list);
                }

                return text;
            }

            return GetDisplayValue(dataItem, val);
        }

        /// <summary>
        /// Reads the value for dataItem through its DisplayPropertyInfo on the object that matches
        /// its DatabaseTable. For group species, pathogens and works the single object is
        /// preferred, and only when it is null does the list form apply, giving a
        /// List&lt;object&gt;. With ignoreDoneWork, works with a DoneDate are skipped, and a done
        /// single Work falls through to WorkList. If no branch matches, null is returned.
        /// </summary>
        public static object GetValue(IDataItem dataItem, InventoryItemTableDto inventoryItem,
            bool ignoreDoneWork = false) {
            object val = null;

            if (dataItem.DisplayPropertyInfo != null) {
                if (dataItem.DatabaseTable == Controls.TableColumn.Tables.Level) {
                    // The part of DatabaseAlias that Tail("_") returns is used as the key into
                    // Levels.
                    string levelKey = dataItem.DatabaseAlias.Tail("_");
                    val = dataItem.DisplayPropertyInfo.GetValue(inventoryItem.Levels[levelKey]);
                }
                else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.InventoryItem) {
                    val = dataItem.DisplayPropertyInfo.GetValue(inventoryItem);
                }
                else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.Project) {
                    val = dataItem.DisplayPropertyInfo.GetValue(inventoryItem.Project);
                }
                else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.GroupPlantSpecies &&
                         inventoryItem.GroupPlantSpecies != null) {
                    val = dataItem.DisplayPropertyInfo.GetValue(inventoryItem.GroupPlantSpecies);
                }
                else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.GroupPlantSpecies &&
                         (inventoryItem.GroupPlantSpeciesList != null) && (inventoryItem.GroupPlantSpeciesList.Count > 0)) {
                    System.Collections.Generic.List<object> list =
                        new System.Collections.Generic.List<object>();

                    foreach (var groupPlant in inventoryItem
                        .GroupPlantSpeciesList) {
                        list.Add(dataItem.DisplayPropertyInfo.GetValue(groupPlant));
                    }

                    val = list;
                }
                else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.Pathogen &&
                         inventoryItem.Pathogen != null) {
                    val = dataItem.DisplayPropertyInfo.GetValue(inventoryItem.Pathogen);
                }
                else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.Pathogen &&
                         inventoryItem.PathogenList != null && inventoryItem.PathogenList.Count > 0) {
                    System.Collections.Generic.List<object> list =
                        new System.Collections.Generic.List<object>();

                    foreach (var pathogen in inventoryItem.PathogenList) {
                        list.Add(dataItem.DisplayPropertyInfo.GetValue(pathogen));
                    }

                    val = list;
                }
                else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.TreeWork && inventoryItem.Work != null &&
                         (!ignoreDoneWork || !inventoryItem.Work.DoneDate.HasValue)) {
                    val = dataItem.DisplayPropertyInfo.GetValue(inventoryItem.Work);
                }
                else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.TreeWork &&
                         inventoryItem.WorkList != null && inventoryItem.WorkList.Count > 0) {
                    System.Collections.Generic.List<object> list =
                        new System.Collections.Generic.List<object>();

                    foreach (var work in inventoryItem.WorkList.Where(x =>
                        !ignoreDoneWork || !x.DoneDate.HasValue)) {
                        list.Add(dataItem.DisplayPropertyInfo.GetValue(work));
                    }

                    val = list;
                }
            }
            else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.Udf) {
                string udfKey = dataItem.DatabaseAlias.Tail("_");

                if (inventoryItem.Udf.ContainsKey(udfKey)) {
                    val = inventoryItem.Udf[udfKey];
                }
            }
            else {
                throw new System.InvalidOperationException("Could not get field value.");
            }

            return val;
        }

        /// <summary>
        /// Drop-down columns are string because AlterDropDownValue replaces keys with text before
        /// the cell is written. Nullable property types are unwrapped because a DataColumn cannot
        /// take Nullable&lt;T&gt;, and GetColumnValue writes nulls as DBNull instead.
        /// </summary>
        private static System.Type GetColumnType(IDataItem column) {
            if (column.ColumnType == ColumnTypes.DropDown) {
                return typeof(string);
            }

            if (column.DisplayPropertyInfo != null) {
                return System.Nullable.GetUnderlyingType(column.DisplayPropertyInfo.PropertyType) ?? column.DisplayPropertyInfo.PropertyType;
            }

            return typeof(string);
        }

        /// <summary>
        /// Writes one DTO into the prepared DataSet, grouping the columns by table name. The
        /// InventoryItem table gets exactly one row per DTO, while TreeWork, Pathogen and
        /// GroupPlantSpecies get one row per entry of the matching list, or none when the list is
        /// null. With joined, every column falls into the InventoryItem group, so each DTO is one
        /// row.
        /// </summary>
        private static void FillDataSet(System.Data.DataSet ds, InventoryItemTableDto inventoryItem,
            System.Collections.Generic.List<IDataItem> columns, bool joined) {
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IDataItem>> columnGroups =
                new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IDataItem>>();

            foreach (IDataItem column in columns) {
                string key = GetDsTableName(column, joined);

                if (columnGroups.ContainsKey(key)) {
                    columnGroups[key].Add(column);
                }
                else {
                    columnGroups[key] = new System.Collections.Generic.List<IDataItem> { column };
                }
            }

            foreach (string key in columnGroups.Keys) {
                System.Data.DataTable table = ds.Tables[key];

                if (key == nameof(Controls.TableColumn.Tables.InventoryItem)) {
                    var row = table.NewRow();

                    foreach (IDataItem column in columnGroups[key]) {
                        row[column.Id] = GetColumnValue(column, inventoryItem);
                    }

                    table.Rows.Add(row);
                }
                else if (key == nameof(Controls.TableColumn.Tables.TreeWork) && inventoryItem.WorkList != null) {
                    foreach (var work in inventoryItem.WorkList) {
                        var row = table.NewRow();

                        foreach (IDataItem column in columnGroups[key]) {
                            row[column.Id] = GetColumnValue(column, work);
                        }

                        table.Rows.Add(row);
                    }
                }
                else if (key == nameof(Controls.TableColumn.Tables.Pathogen) && inventoryItem.PathogenList != null) {
                    foreach (var pathogen in inventoryItem.PathogenList) {
                        var row = table.NewRow();

                        foreach (IDataItem column in columnGroups[key]) {
                            row[column.Id] = GetColumnValue(column, pathogen);
                        }

                        table.Rows.Add(row);
                    }
                }
                else if ((key == nameof(Controls.TableColumn.Tables.GroupPlantSpecies)) && (inventoryItem.GroupPlantSpeciesList != null)) {
                    foreach (var gp in inventoryItem.GroupPlantSpeciesList) {
                        var row = table.NewRow();

                        foreach (IDataItem column in columnGroups[key]) {
                            row[column.Id] = GetColumnValue(column, gp);
                        }

                        table.Rows.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a cell for the InventoryItem table, including the single Work, Pathogen or
        /// GroupPlantSpecies that a joined row carries. Unlike GetValue it never reads the list
        /// forms. The value passes through AlterDropDownValue, and null becomes DBNull.
        /// </summary>
        private static object GetColumnValue(IDataItem column, InventoryItemTableDto inventoryItem) {
            object val = null;

            if (column.DisplayPropertyInfo != null) {
                if (column.DatabaseTable == Controls.TableColumn.Tables.Level) {
                    string levelKey = column.DatabaseAlias.Tail("_");
                    val = column.DisplayPropertyInfo.GetValue(inventoryItem.Levels[levelKey]);
                }
                else if (column.DatabaseTable == Controls.TableColumn.Tables.InventoryItem) {
                    val = column.DisplayPropertyInfo.GetValue(inventoryItem);
                }
                else if (column.DatabaseTable == Controls.TableColumn.Tables.Project) {
                    val = column.DisplayPropertyInfo.GetValue(inventoryItem.Project);
                }
                else if (column.DatabaseTable == Controls.TableColumn.Tables.GroupPlantSpecies &&
                         inventoryItem.GroupPlantSpecies != null) {
                    val = column.DisplayPropertyInfo.GetValue(inventoryItem.GroupPlantSpecies);
                }
                else if (column.DatabaseTable == Controls.TableColumn.Tables.Pathogen && inventoryItem.Pathogen != null) {
                    val = column.DisplayPropertyInfo.GetValue(inventoryItem.Pathogen);
                }
                else if (column.DatabaseTable == Controls.TableColumn.Tables.TreeWork && inventoryItem.Work != null) {
                    val = column.DisplayPropertyInfo.GetValue(inventoryItem.Work);
                }
            }
            else if (column.DatabaseTable == Controls.TableColumn.Tables.Udf) {
                string udfKey = column.DatabaseAlias.Tail("_");

                if (inventoryItem.Udf.ContainsKey(udfKey)) {
                    val = inventoryItem.Udf[udfKey];
                }
            }
            else {
                throw new System.InvalidOperationException("Could not get field value.");
            }

            val = AlterDropDownValue(column, val);

            return val ?? System.DBNull.Value;
        }

        /// <summary>
        /// Fills TreeWork table rows, and GetDsTableName routes only TreeWork columns here. A
        /// column without DisplayPropertyInfo throws, and the pathogen and group-species overloads
        /// below follow the same pattern.
        /// </summary>
        private static object GetColumnValue(IDataItem column, WorkTableDto work) {
            object val;

            if (column.DisplayPropertyInfo != null && (column.DatabaseTable == Controls.TableColumn.Tables.TreeWork)) {
                val = column.DisplayPropertyInfo.GetValue(work);
            }
            else {
                throw new System.InvalidOperationException("Could not get field value.");
            }

            val = AlterDropDownValue(column, val);

            return val ?? System.DBNull.Value;
        }

        private static object GetColumnValue(IDataItem column, PathogenTableDto pathogen) {
            object val;

            if (column.DisplayPropertyInfo != null &&
                column.DatabaseTable == Controls.TableColumn.Tables.Pathogen) {
                val = column.DisplayPropertyInfo.GetValue(pathogen);
            }
            else {
                throw new System.InvalidOperationException("Could not get field value.");
            }

            val = AlterDropDownValue(column, val);

            return val ?? System.DBNull.Value;
        }

        private static object GetColumnValue(IDataItem column, GroupPlantSpeciesTableDto groupPlantSpecies) {
            object val;

            if (column.DisplayPropertyInfo != null &&
                (column.DatabaseTable == Controls.TableColumn.Tables.GroupPlantSpecies)) {
                val = column.DisplayPropertyInfo.GetValue(groupPlantSpecies);
            }
            else {
                throw new System.InvalidOperationException("Could not get field value.");
            }

            val = AlterDropDownValue(column, val);

            return val ?? System.DBNull.Value;
        }

        /// <summary>
        /// Replaces a drop-down key with its text from DropDownItems. Non-drop-down columns,
        /// columns without items and keys with no matching item pass through unchanged. The value
        /// is first normalised with ConvertDbValue against DisplayPropertyInfo, then matched by
        /// type: Guid keys against BaseModelDto items, InventoryItemTypes and int keys against
        /// ListBoxTextItem entries.
        /// </summary>
        private static object AlterDropDownValue(IDataItem column, object val) {
            object validatedValue = val;

            if (column.ColumnType == ColumnTypes.DropDown && column.DropDownItems != null) {
                if (column.DisplayPropertyInfo != null) {
                    validatedValue = val.ConvertDbValue(column.DisplayPropertyInfo);
                }

                if (validatedValue is System.Guid) {
                    System.Guid valGuid = (System.Guid)validatedValue;

                    foreach (object o in column.DropDownItems) {
                        BaseModelDto baseModel = o as BaseModelDto;

                        if (baseModel != null && baseModel.Guid == valGuid) {

                            IComboboxItem comboboxItem = o as IComboboxItem;

                            if (comboboxItem != null)
                            {
                                // An explicit member path other than DisplayText is read by name
                                // through GetPropertyValue, while an empty path or DisplayText
                                // uses DisplayText directly.
                                if ((!string.IsNullOrEmpty(column.DropDownDisplayMemberPath) && (column.DropDownDisplayMemberPath != nameof(IComboboxItem.DisplayText))))
                                {
                                    validatedValue = comboboxItem.GetPropertyValue(column.DropDownDisplayMemberPath);
                                    break;
                                }
                                else
                                {
                                    validatedValue = comboboxItem.DisplayText;
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (validatedValue is InventoryItemTypes) {
                    InventoryItemTypes x = (InventoryItemTypes)validatedValue;

                    foreach (object o in column.DropDownItems) {
                        Controls.ListBoxTextItem<InventoryItemTypes> listBoxTextItem =
                            o as Controls.ListBoxTextItem<InventoryItemTypes>;

                        if (listBoxTextItem != null && listBoxTextItem.Value == x) {
                            validatedValue = listBoxTextItem.Text;

                            break;
                        }
                    }
                }
                else if (validatedValue is int) {
                    int x = (int)validatedValue;

                    foreach (object o in column.DropDownItems) {
                        Controls.ListBoxTextItem<int> listBoxTextItem = o as Controls.ListBoxTextItem<int>;

                        if (listBoxTextItem != null && listBoxTextItem.Value == x) {
                            // ToolTip serves as the description of an int item. Example: Text "3"
                            // with ToolTip "Good" gives "Good" for DescriptionText and "3 - Good"
                            // for DisplayText. Any other path, or an empty ToolTip, gives "3".
                            if (!string.IsNullOrEmpty(listBoxTextItem.ToolTip) && (column.DropDownDisplayMemberPath == nameof(IComboboxItem.DescriptionText)))
                            {
                                validatedValue = listBoxTextItem.ToolTip;
                                break;
                            }
                            else if (!string.IsNullOrEmpty(listBoxTextItem.ToolTip) && (column.DropDownDisplayMemberPath == nameof(IComboboxItem.DisplayText)))
                            {
                                validatedValue = listBoxTextItem.Text + " - " + listBoxTextItem.ToolTip;
                                break;
                            }
                            else
                            {
                                validatedValue = listBoxTextItem.Text;
                                break;
                            }

                        }
                    }
                }
            }

            return validatedValue;
        }

        /// <summary>
        /// Normalises a raw chart value before grouping, so values that belong together share one
        /// key. Booleans go through ConvertDbValue, dates lose their time part, and rating columns
        /// map DBNull to 0 and other values to int. The first matching branch wins, so a Bool or
        /// DateTime rating column never reaches the int step. Example: 10:00 and 15:30 on the same
        /// day group as one date.
        /// </summary>
        private static object ConvertValue(IDataItem column, object val) {
            object validatedValue = val;

            if (column.ColumnType == ColumnTypes.Bool) {
                validatedValue = val.ConvertDbValue<bool>();
            }
            else if (column.ColumnType == ColumnTypes.DateTime && val is System.DateTime time) {
                validatedValue = time.Date;
            }
            else if (column.ValuePropertyInfo != column.DisplayPropertyInfo &&
                     column.DisplayPropertyInfo.Name.StartsWith("StemCirc") && val is decimal circumference) {
                validatedValue = circumference.DiameterToCircumference();
            }
            else if (column.IsRatingColumn) {
                if (val == DBNull.Value) {
                    validatedValue = 0;
                }
                else {
                    validatedValue = val.ConvertDbValue<int>();
                }
            }

            return validatedValue;
        }

        /// <summary>
        /// Only an actual bool becomes the localized Yes or No; null, DBNull and other types pass
        /// through.
        /// </summary>
        private static object AlterBoolValue(IDataItem column, object val) {
            object validatedValue = val;

            if (column.ColumnType == ColumnTypes.Bool && val is bool check) {
                if (check) {
                    validatedValue = "Yes".GetLocalized();
                }
                else {
                    validatedValue = "No".GetLocalized();
                }
            }

            return validatedValue;
        }

        /// <summary>
        /// Converts a chart cell into its label, but only when both dataItem and levels are given.
        /// Level columns look up the name by the value's string form, and a value missing from
        /// levels stays as it is. null and DBNull become the localized "Empty" label, so empty
        /// groups still get a category.
        /// </summary>
        private static string GetChartStringValue(IDataItem dataItem, object val, System.Collections.Generic.Dictionary<string, LevelDto> levels) {
            object validatedValue = val;

            if (dataItem != null && levels != null) {
                if (dataItem.ColumnType == ColumnTypes.DropDown) {
                    validatedValue = AlterDropDownValue(dataItem, val);
                }
                else if (dataItem.ColumnType == ColumnTypes.Bool) {
                    validatedValue = AlterBoolValue(dataItem, val);
                }
                else if (dataItem.ColumnType == ColumnTypes.DateTime && val is System.DateTime) {
                    validatedValue = ((System.DateTime)val).ToShortDateString();
                }
                else if (dataItem.DatabaseTable == Controls.TableColumn.Tables.Level) {
                    if (levels.ContainsKey(val?.ToString())) {
                        validatedValue = levels[val?.ToString()].Name;
                    }
                }
            }

            return validatedValue == null || validatedValue == DBNull.Value
                ? "Empty".GetLocalized()
                : validatedValue.ToString();
        }

        /// <summary>
        /// joined sends every column to the single InventoryItem table. Otherwise only TreeWork,
        /// Pathogen and GroupPlantSpecies columns get their own tables, while Level, Project, Udf
        /// and all other columns stay with InventoryItem.
        /// </summary>
        private static string GetDsTableName(IDataItem column, bool joined) {
            return joined ? nameof(Controls.TableColumn.Tables.InventoryItem) : column.DatabaseTable switch
            {
                Controls.TableColumn.Tables.TreeWork => nameof(Controls.TableColumn.Tables.TreeWork),
                Controls.TableColumn.Tables.Pathogen => nameof(Controls.TableColumn.Tables.Pathogen),
                Controls.TableColumn.Tables.GroupPlantSpecies => nameof(Controls.TableColumn.Tables.GroupPlantSpecies),
                _ => nameof(Controls.TableColumn.Tables.InventoryItem),
            };
        }

        /// <summary>
        /// Builds the chart table with three columns: the primary label as string, the count as
        /// decimal under the secondary item's Id, and LegendLabelColumn. The second member of each
        /// group tuple is the legend value, read into secondaryAxisValue.
        /// </summary>
        private static System.Data.DataTable CreateChartResultDataTable(
            ChartSeriesSetup series,
            DataItem primaryAxisItem,
            DataItem secondaryAxisItem,
            DataItem legendItem,
            System.Collections.Generic.IEnumerable<(object PrimaryAxisItem, object LegendItemTmp, int Count)> groups,
            System.Collections.Generic.Dictionary<string, LevelDto> levels
        ) {
            var result = new System.Data.DataTable();

            var primaryCol = result.Columns.Add(primaryAxisItem.Id, typeof(string));
            var secondaryCol = result.Columns.Add(secondaryAxisItem.Id, typeof(decimal));
            var legendCol = result.Columns.Add("LegendLabelColumn", typeof(string));

            foreach (var group in groups) {
                var primaryAxisValue = group.PrimaryAxisItem;
                var secondaryAxisValue = group.LegendItemTmp;
                var count = group.Count;
                var row = result.NewRow();

                // With HideEmpty, groups whose primary value is DBNull, or 0 for rating columns,
                // are dropped. On the database path ConvertValue has already mapped a missing
                // rating to 0.
                if (series.HideEmpty && ((primaryAxisValue == System.DBNull.Value) || ((primaryAxisItem.IsRatingColumn && primaryAxisValue is int) && (int)primaryAxisValue == 0)))
                {
                    continue;
                }

                // Groups under MinCount are dropped before percentages are taken, so the
                // percentages are shares of the kept groups only.
                if (count >= series.MinCount)
                {
                    row[primaryCol] = GetChartStringValue(primaryAxisItem, primaryAxisValue, levels);
                    row[secondaryCol] = count;
                    row[legendCol] = GetChartStringValue(legendItem, secondaryAxisValue, levels);
                    result.Rows.Add(row);

                }
            }

            // Counts become shares of the kept total, rounded to two places. Example: counts 3 and
            // 1 become 75 and 25, and a zero total leaves the counts as they are.
            if (series.CountPercent) {
                decimal sum = result.AsEnumerable().Sum(x => x.Field<decimal>(secondaryCol));

                if (sum > 0) {
                    result.AsEnumerable().ForEach(x => x[secondaryCol] = System.Math.Round((x.Field<decimal>(secondaryCol) * 100) / sum, 2));
                }
            }

            // Sorting by label uses the natural comparer; otherwise rows are sorted by count or
            // percentage. CopyToDataTable returns a new table and throws on an empty sequence,
            // which is why the row count is checked first.
            if (result.Rows.Count > 0) {
                if (series.SortItem == ChartSeriesSetup.SortingItem.PrimaryAxis) {
                    if (series.SortDirection == ChartSeriesSetup.SortingDirection.Ascending) {
                        result = result.AsEnumerable().OrderBy(x => x.Field<string>(primaryCol), _comparer).CopyToDataTable();
                    }
                    else {
                        result = result.AsEnumerable().OrderByDescending(x => x.Field<string>(primaryCol), _comparer).CopyToDataTable();
                    }
                }
                else {
                    if (series.SortDirection == ChartSeriesSetup.SortingDirection.Ascending) {
                        result = result.AsEnumerable().OrderBy(x => x.Field<decimal>(secondaryCol)).CopyToDataTable();
                    }
                    else {
                        result = result.AsEnumerable().OrderByDescending(x => x.Field<decimal>(secondaryCol)).CopyToDataTable();
                    }
                }
            }

            return result;
        }
    }
}
