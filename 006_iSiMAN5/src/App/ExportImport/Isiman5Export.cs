/*
 * Copies selected projects from a source database into a freshly created SQLite file, then moves
 * that file to the requested path. Export creates the temp database and calls ExportData, which
 * loops over the projects and calls ExportProjectData for each one. ExportProjectData reduces the
 * checked levels to guid lists, optionally resolves filtered inventory item guids, then copies
 * rows table by table through ExportTableData and file content through ExportAttachments. Each
 * stage gets its own IProgress whose callback rescales inner percentages into the caller's range.
 * The temp path, target database and export log are instance state shared by these methods, so one
 * instance should run one export at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using static iSiMAN5.Data.Databases.MultimediaStorage;
using iSiMAN5.Data.Models.Base;
using log4net;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.App.ExportImport
{
    /// <summary>
    /// Holds the state of a single export run: the temp target database created by
    /// CreateTempDatabase, its file path, and the accumulated log. Dispose only removes the temp
    /// file; it does not touch the source database passed to the constructor.
    /// </summary>
    public class Isiman5Export : IDisposable
    {
        /// <summary>
        /// Ukládá záznamy aktivity při exportu
        /// </summary>
        private StringBuilder _exportLogBuilder;
        /// <summary>
        /// Vystupní databáze
        /// </summary>
        private SQLite _targetDatabase;
        /// <summary>
        /// Cesta k temp souboru databáze do kterého se exportuje pro následné zkopírování na požadované místo
        /// </summary>
        private string _tempDatabasePath;
        /// <summary>
        /// Zdrojová databáze
        /// </summary>
        private readonly IDatabase _sourceDatabase;
        /// <summary>
        /// Vrací text záznamů exportu
        /// </summary>
        public string ExportLog => _exportLogBuilder?.ToString();

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="sourceDatabase"></param>
        public Isiman5Export(IDatabase sourceDatabase)
        {
            // The source database is read by every table query, by the filter lookup and by the
            // attachment repositories; it is never written to.
            _sourceDatabase = sourceDatabase;
        }

        /// <summary>
        /// Metoda provede export databáze
        /// </summary>
        /// <param name="projects"> Kolekce projektů, které budou exportovány </param>
        /// <param name="targetPath">target path for export database</param>
        /// <param name="checkedLevels">Taggované úrovně v záložce "úrovně"</param>
        /// <param name="filter">Filter</param>
        /// <param name="filterData">Data pro export atributů ve filteru</param>
        /// <param name="exportAttachments">Určuje, zda exportovat attachmenty</param>
        /// <param name="attachmentsPath">Určuje cestu k souborům v případě definovaného úložiště pro importovaná data na disku</param>
        /// <param name="storageType">Určuje typ úložiště importovaných dat</param>
        /// <param name="progressReporter">Report prubezneho stavu ulohy</param>
        /// <returns></returns>
        public async Task Export(List<ProjectDto> projects,
            string targetPath,
            IList<LevelDto> checkedLevels,
            Filter filter,
            Dictionary<string, List<Guid>> filterData,
            bool exportAttachments,
            string attachmentsPath,
            StorageTypes storageType,
            IProgress<ProgressState> progressReporter)
        {
            // Errors are not rethrown. Any exception during creation, export or the final move is
            // written to the export log as a fatal entry, so callers must inspect ExportLog to
            // learn whether the export succeeded.
            try
            {
                // create target database
                progressReporter.Report(new ProgressState(LocalizationHelper.GetLocalized("Messages.DatabaseCreating", true), 1));
                // The temp file must exist and be initialized before ExportData runs, because
                // every insert goes to _targetDatabase.
                await CreateTempDatabase(storageType, attachmentsPath);

                // export data
                progressReporter.Report(new ProgressState(LocalizationHelper.GetLocalized("Messages.DatabaseCreating", true), 5));
                // Creation takes the first 5 percent and data export the remaining 95. The
                // callback maps an inner value of 0 to 5 and an inner value of 100 to 100, keeping
                // the inner description.
                await ExportData(projects, checkedLevels, filter, filterData, exportAttachments, new Progress<ProgressState>(x =>
                {
                    progressReporter.Report(new ProgressState(x.ProgressDescription, 5 + 95 * x.ProgressValue / 100));
                }));

                // move database to final location
                progressReporter.Report(new ProgressState(100));
                // Any existing file at the target path is replaced, because File.Move fails when
                // the destination already exists.
                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }

                // Forces a collection and waits for finalizers before the move. Any objects still
                // holding handles on the temp database file are then finalized, so the file can be
                // moved.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // After a successful move the temp path no longer points to an existing file, so
                // the later DeleteTempDatabase call finds nothing to delete.
                File.Move(_tempDatabasePath, targetPath);
            }
            catch (Exception e)
            {
                _log.Error(e);
                AddToExportLog(
                    LocalizationHelper.GetLocalized("Messages.ExportFatalError", e.GetAllMessages(" ")),
                    true);
            }
            finally
            {
                // Runs on both success and failure so a partially written temp file does not stay
                // in the temp directory. Its own errors are only logged, so they cannot replace
                // the original outcome.
                try
                {
                    DeleteTempDatabase();
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Vytvoření temp databáze
        /// </summary>
        private async Task CreateTempDatabase(StorageTypes storageType, string attachmentsPath)
        {
            // The temp file is created in Program.TempDir with a .db extension. Its path is kept
            // so Export can move it and DeleteTempDatabase can remove it.
            _tempDatabasePath = Io.CreateTempFile(Program.TempDir, ".db");
            _targetDatabase = new SQLite(_tempDatabasePath, true);
            // The storage type and attachments path are set on the multimedia store before Init.
            // ExportAttachments later reads StorageType to decide whether inventory item tags are
            // needed.
            _targetDatabase.Multimedia.SetStorage(storageType, attachmentsPath);
            await _targetDatabase.Init(null);
        }

        /// <summary>
        /// Dodatečné smazání temp databáze (v případě průseru atp.)
        /// </summary>
        private void DeleteTempDatabase()
        {
            try
            {
                // Safe to call repeatedly and before CreateTempDatabase has run. An empty path or
                // a file that is already gone or moved is skipped, and delete failures are
                // swallowed.
                if (!string.IsNullOrEmpty(_tempDatabasePath) && File.Exists(_tempDatabasePath))
                {
                    File.Delete(_tempDatabasePath);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Metoda přidá záznam do spisku aktivity
        /// </summary>
        /// <param name="message">Text zprávy</param>
        /// <param name="fatal">Určuje, zda se jedná o fatal error</param>
        private void AddToExportLog(string message, bool fatal = false)
        {
            // The builder is created on the first entry, so ExportLog stays null when nothing was
            // logged. Each later entry is preceded by two line breaks, which end the previous
            // entry and leave one blank line between entries.
            if (_exportLogBuilder == null)
            {
                _exportLogBuilder = new StringBuilder();
            }
            else
            {
                _exportLogBuilder.AppendLine();
                _exportLogBuilder.AppendLine();
            }

            // Fatal entries are marked with a leading "* " plus the localized error label. All
            // other entries get the localized warning label, for example the per-file attachment
            // failures.
            var prefix = fatal
                ? "* " + LocalizationHelper.GetLocalized("Messages.Error", true)
                : LocalizationHelper.GetLocalized("Messages.Warning", true);
            _exportLogBuilder.AppendFormat("{0}: {1}", prefix, message);
        }

        /// <summary>
        /// Metoda provede export dat
        /// </summary>
        /// <param name="projects">Exportované projekty</param>
        /// <param name="checkedLevels"></param>
        /// <param name="filter"></param>
        /// <param name="filterData"></param>
        /// <param name="exportAttachments">Určuje, zda exportovat attachmenty</param>
        /// <param name="progress">Report průběhu v procentech</param>
        /// <returns></returns>
        private async Task ExportData(List<ProjectDto> projects, IList<LevelDto> checkedLevels, Filter filter, Dictionary<string, List<Guid>> filterData, bool exportAttachments, IProgress<ProgressState> progress)
        {
            // Reports progress on a 0 to 100 scale for the whole project list; Export rescales it
            // into its own 5 to 100 band.
            progress.Report(new ProgressState(0));

            for (var i = 0; i < projects.Count; i++)
            {
                var project = projects[i];
                // Keeps only checked levels that exist in the model and whose level settings
                // belong to this project. A project with no such levels receives an empty list,
                // and ExportProjectData then copies nothing for it.
                var projectCheckedLevels = checkedLevels.Where(x => x.ModelObject != null && x.ModelObject.LevelSettings.ProjectSettingsGuid == project.Guid).ToList();

                // export project data
                var i1 = i;
                // i1 is a per-iteration copy of the loop index. Progress<T> may invoke its
                // callback later on the captured synchronization context, by which point the
                // shared loop variable i would already have advanced to another project.
                await ExportProjectData(project, projectCheckedLevels, filter, filterData, exportAttachments, new Progress<int>(x =>
                {
                    // Combines the project position with the inner 0 to 100 project progress into
                    // an overall state and labels it with the project name.
                    var progressState = ProgressState.Create(projects.Count, i1, 100, 0, x);
                    progressState.ProgressDescription = LocalizationHelper.GetLocalized(
                        "Messages.ExportingProject", project.Name);
                    progress.Report(progressState);
                }));
            }

            // finished
            progress.Report(new ProgressState(100));
        }

        /// <summary>
        /// Metoda provede export dat projektu
        /// </summary>
        /// <param name="project">Exportovaný projekt</param>
        /// <param name="checkedLevels">Taggovane urovne</param>
        /// <param name="filter"></param>
        /// <param name="filterData"></param>
        /// <param name="exportAttachments">Určuje, zda exportovat attachmenty</param>
        /// <param name="progress">Report průběhu v procentech</param>
        private async Task ExportProjectData(ProjectDto project, IList<LevelDto> checkedLevels, Filter filter, Dictionary<string, List<Guid>> filterData,
            bool exportAttachments, IProgress<int> progress)
        {
            // Nothing is exported for a project without checked levels; only the 0 and 100
            // progress reports are made.
            progress.Report(0);
            if (checkedLevels.Count > 0)
            {
                var levelGuids = new List<Guid>();
                var levelLeafGuids = new List<Guid>();
                // Leaf levels are those at the project's maximum depth. Only leaf guids are used
                // to restrict inventory item tables, while levelGuids collects every ancestor so
                // the level tree stays complete.
                var maxLevelDepth = project.GetMaxLevelDepth();
                var containsUncommittedLevels = false;
                foreach (var levelDto in checkedLevels)
                {
                    // Walks from each checked level up to the root. Every existing level on the
                    // way is added once to levelGuids, and those at maximum depth are also added
                    // once to levelLeafGuids. Example: checking a depth-3 leaf under depth-2 and
                    // depth-1 parents adds three guids to levelGuids and one to levelLeafGuids.
                    foreach (var parent in levelDto.PathToRoot())
                    {
                        // A level without a ModelObject is skipped when it is not itself checked.
                        // A checked one stops the walk and both loops.
                        if (parent.ModelObject != null) // check level exists, uncommitted levels are ignored
                        {
                            if (parent.Depth == maxLevelDepth && !levelLeafGuids.Contains(parent.Guid))
                            {
                                levelLeafGuids.Add(parent.Guid);
                            }
                            if (!levelGuids.Contains(parent.Guid))
                            {
                                levelGuids.Add(parent.Guid);
                            }
                        }
                        else if (parent.IsChecked)
                        {
                            containsUncommittedLevels = true;
                            break;
                        }
                    }

                    if (containsUncommittedLevels)
                    {
                        break;
                    }
                }

                // Null lists mean no level condition at all in ExportTableData and
                // ExportAttachments, so every level, item and attachment of the project is copied.
                if (containsUncommittedLevels)
                {
                    // if uncommitted levels are present - export whole project 
                    levelGuids = null;
                    levelLeafGuids = null;
                }

                List<Guid> inventoryItemFilteredGuids = null;
                // The filter guid list stays null when neither a filter nor filter data is given.
                // In that case ApplyFilter is never called and rows are limited only by project
                // and level.
                if (filter != null || filterData != null)
                {
                    // The leaf guid list (possibly null) is passed along so the filter lookup
                    // works within the same level selection as the table queries.
                    inventoryItemFilteredGuids = await DataExport.GetExportFilterInventoryItemGuids(_sourceDatabase, project, levelLeafGuids, filter, filterData, true);
                }

                // Ciselniky
                await ExportTableData("D_Project", project);
                await ExportTableData("L_Worker", project);
                await ExportTableData("L_WorkLimitations", project);
                await ExportTableData("L_Vitality", project);
                await ExportTableData("L_Vigor", project);
                await ExportTableData("L_TreeSite", project);
                await ExportTableData("L_TreeAssociate", project);
                await ExportTableData("L_TrafficFrequency", project);
                await ExportTableData("L_TotalResult", project);
                await ExportTableData("L_ToolAdvice", project);
                await ExportTableData("L_Technology", project);
                await ExportTableData("L_SurfaceSealing", project);
                await ExportTableData("L_StemSprecles", project);
                await ExportTableData("L_StemGrowth", project);
                await ExportTableData("L_StemFlux", project);
                await ExportTableData("L_ShrubType", project);
                await ExportTableData("L_ShrubHeightClass", project);
                await ExportTableData("L_ShrubDamage", project);
                await ExportTableData("L_ShootPattern", project);
                await ExportTableData("L_ShootLength", project);
                await ExportTableData("L_ShootGrowth", project);
                await ExportTableData("L_SafetyExpectation", project);
                await ExportTableData("L_RootSystem", project);
                await ExportTableData("L_ReducedStability", project);
                await ExportTableData("L_ProtectionStatus", project);
                await ExportTableData("L_Priority", project);
                await ExportTableData("L_PlantSpecies", project);
                await ExportTableData("L_PathogenType", project);
                await ExportTableData("L_PathogenLocation", project);
                await ExportTableData("L_PathogenImpact", project);
                await ExportTableData("L_PathogenDirection", project);
                await ExportTableData("L_Pathogen", project);
                await ExportTableData("L_Owner", project);
                await ExportTableData("L_Neighborhood", project);
                await ExportTableData("L_Longevity", project);
                await ExportTableData("L_Location", project);
                await ExportTableData("L_InspectionCycle", project);
                await ExportTableData("L_HistoricalValue", project);
                await ExportTableData("L_HealthHazard", project);
                await ExportTableData("L_HabitatValue", project);
                await ExportTableData("L_Habitat", project);
                await ExportTableData("L_GroupType", project);
                await ExportTableData("L_Execution", project);
                await ExportTableData("L_EcoValue", project);
                await ExportTableData("L_Defoliation", project);
                await ExportTableData("L_Deadwood", project);
                await ExportTableData("L_DamageDegree", project);
                await ExportTableData("L_CrownShape", project);
                await ExportTableData("L_CrownSector", project);
                await ExportTableData("L_CrownLevel", project);
                await ExportTableData("L_Contractor", project);
                await ExportTableData("L_Compaction", project);
                await ExportTableData("L_CodominantsDescription", project);
                await ExportTableData("L_Codominants", project);
                await ExportTableData("L_BudQuantity", project);
                await ExportTableData("L_Branches", project);
                await ExportTableData("L_BioticDamage", project);
                await ExportTableData("L_Bark", project);
                await ExportTableData("L_AmenityValue", project);
                await ExportTableData("L_AgeClass", project);
                await ExportTableData("L_Access", project);
                await ExportTableData("L_AbioticDamage", project);

                // Projekty
                await ExportTableData("D_ProjectSettings", project);
                await ExportTableData("I_Query", project);
                await ExportTableData("I_Chart", project);
                await ExportTableData("I_BrinonorService", project);
                await ExportTableData("D_LevelSettings", project);
                await ExportTableData("D_UdfSettings", project);
                // Fixed progress milestones within the project: settings reach 20, levels and work
                // orders 30, inventory items 50, history 60, species and pathogens 70, work 75,
                // notes 80. Attachments fill the rest up to 100.
                progress.Report(20);
                await ExportTableData("D_UdfOption", project);
                // Levels are restricted by levelGuids, which includes all ancestors of the checked
                // levels, so the exported tree has no missing parents.
                await ExportTableData("D_Level", project, levelGuids);
                await ExportTableData("D_WorkOrder", project);
                progress.Report(30);
                // Inventory item tables are restricted by leaf level guids and then, in memory, by
                // the filter guid list.
                await ExportTableData("D_InventoryItem", project, levelLeafGuids, inventoryItemFilteredGuids);
                progress.Report(50);
                await ExportTableData("D_InventoryItemHistory", project, levelLeafGuids, inventoryItemFilteredGuids);
                progress.Report(60);
                await ExportTableData("D_InventoryItemGroupSpecies", project, levelLeafGuids, inventoryItemFilteredGuids);
                await ExportTableData("D_TreePathogen", project, levelLeafGuids, inventoryItemFilteredGuids);
                progress.Report(70);
                await ExportTableData("D_Work", project, levelLeafGuids, inventoryItemFilteredGuids);
                progress.Report(75);
                // User-defined data uses the full levelGuids list rather than only leaves, so rows
                // tied to any exported level can be included. It is still trimmed by the inventory
                // item filter.
                await ExportTableData("D_UdfData", project, levelGuids, inventoryItemFilteredGuids);
                await ExportTableData("D_InventoryItemNote", project, levelLeafGuids, inventoryItemFilteredGuids);
                progress.Report(80);
                if (exportAttachments)
                {
                    // Attachments are copied only when requested, after all rows they may refer to
                    // have been inserted.
                    await ExportAttachments(project, levelGuids, inventoryItemFilteredGuids, new Progress<int>(x =>
                    {
                        // exportAttachments takes from 80% to 100%
                        var value = (int)Math.Ceiling(20.0 * x / 100);
                        // Maps attachment progress 0 to 100 onto 80 to 100 with rounding up.
                        // Example: an inner 37 gives ceil(7.4) = 8, so 88 is reported.
                        progress.Report(80 + value);
                    }));
                }
            }

            progress.Report(100);
        }

        /// <summary>
        /// Metoda provede export dat tabulky
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <param name="project">Projekt</param>
        /// <param name="levelGuids">Guid úrovní tagovaných k exportu</param>
        /// <param name="inventoryItemFilteredGuids">Inventory item guid of inventory items loaded from filter</param>
        private async Task ExportTableData(string tableName, ProjectDto project, List<Guid> levelGuids = null, List<Guid> inventoryItemFilteredGuids = null)
        {
            // load data from source database
            var sql = $"SELECT * FROM \"{tableName}\" WHERE 1=1";

            // The WHERE 1=1 base lets each optional condition be appended uniformly with AND. When
            // the database returns no project condition for the table, all of its rows are read.
            var projectCondition = _sourceDatabase.GetProjectCondition(tableName);
            if (!string.IsNullOrEmpty(projectCondition))
            {
                sql += $" AND {projectCondition} = '{project.Guid}'";
            }

            // Null levelGuids adds no level clause. A list adds an IN clause on the column that
            // GetLevelCondition returns for this table.
            if (levelGuids != null)
            {
                var levelGuidsIn = _sourceDatabase.Queries.CreateIn(levelGuids);
                var levelConditionColumn = _sourceDatabase.GetLevelCondition(tableName);
                sql += $" AND {levelConditionColumn} IN ({levelGuidsIn})";
            }

            // Level rows are ordered by the depth of their level settings, so the inserts write
            // shallower levels before deeper ones.
            if (tableName == "D_Level")
            {
                sql += " ORDER BY (SELECT \"Depth\" FROM \"D_LevelSettings\" WHERE \"D_LevelSettings\".\"Guid\" = \"D_Level\".\"LevelSettingsGuid\")";
            }

            // load data
            DataTable data = await _sourceDatabase.Queries.QueryDataAsync(sql);

            // filter data
            if (inventoryItemFilteredGuids != null)
            {
                ApplyFilter(data, tableName, inventoryItemFilteredGuids);
            }

            // Columns are copied one to one by name and type, so the target table must have the
            // same column names as the source.
            var mapping = GetInsertMapping(data);
            await _targetDatabase.Queries.InsertData(data.AsEnumerable(), tableName, mapping);
            data.Dispose();
        }

        /// <summary>
        /// Metoda provede export souboru priloh
        /// </summary>
        /// <param name="project">Projekt</param>
        /// <param name="levelGuids">Guid úrovní tagovaných k exportu</param>
        /// <param name="inventoryItemFilteredGuids">Inventory item guid of inventory items loaded from filter</param>
        /// <param name="progress">Report prubehu exportu</param>
        private async Task ExportAttachments(ProjectDto project,
            List<Guid> levelGuids,
            List<Guid> inventoryItemFilteredGuids,
            IProgress<int> progress)
        {
            // load data from source database
            var tableName = "D_Attachment";
            // The WHERE 1=0 query returns no rows, only the table schema, which is used to learn
            // the column names.
            var sql = $"SELECT * FROM \"{tableName}\" WHERE 1=0";
            DataTable data = await _sourceDatabase.Queries.QueryDataAsync(sql);

            // remove binary columns from source datatable
            var sqlCols = "";
            foreach (DataColumn column in data.Columns)
            {
                // Data and Thumbnail are left out of the row copy, so the bulk insert transfers
                // only attachment metadata. The binary content is copied per attachment further
                // down through the multimedia store.
                if (column.ColumnName != nameof(Attachment.Data) && column.ColumnName != nameof(Attachment.Thumbnail))
                {
                    if (sqlCols.Length > 0)
                    {
                        sqlCols += ", ";
                    }

                    sqlCols += $"\"{tableName}\".\"{column.ColumnName}\"";
                }
            }

            // load attachment data
            sql = $"SELECT {sqlCols} FROM \"{tableName}\" WHERE 1=1";

            var projectCondition = _sourceDatabase.GetProjectCondition(tableName);
            if (!string.IsNullOrEmpty(projectCondition))
            {
                sql += $" AND {projectCondition} = '{project.Guid}'";
            }

            if (levelGuids != null)
            {
                var levelGuidsIn = _sourceDatabase.Queries.CreateIn(levelGuids);
                var levelConditionColumn = _sourceDatabase.GetLevelCondition(tableName);
                // Besides attachments on exported levels, attachments linked to a project or a
                // work order are always kept, since they are not tied to a level.
                sql += $" AND ({levelConditionColumn} IN ({levelGuidsIn}) OR \"ProjectGuid\" IS NOT NULL OR \"WorkOrderGuid\" IS NOT NULL)";
            }

            data = await _sourceDatabase.Queries.QueryDataAsync(sql);

            // filter data
            if (inventoryItemFilteredGuids != null)
            {
                ApplyFilter(data, tableName, inventoryItemFilteredGuids);
            }

            var mapping = GetInsertMapping(data);
            // Inserting the metadata rows first creates the target attachments that the chunk loop
            // later loads by guid and fills with content.
            await _targetDatabase.Queries.InsertData(data.AsEnumerable(), tableName, mapping);

            // Import attachment file content
            var sourceAttachmentGuids = data.AsEnumerable().Select(x => x[nameof(Attachment.Guid)].ConvertDbValue<Guid>()).ToList();
            List<(Guid, string)> attachmentInventoryItemTags = null;
            // Only file-system storage needs inventory item tags. They are read once from the
            // target database with the record-state filter off, and later passed to ImportData for
            // each inventory item attachment.
            if (_targetDatabase.Multimedia.StorageType == StorageTypes.External)
            {
                // get inventory item tags
                using (var repository = _targetDatabase.GetRepository())
                {
                    repository.Context.RecordStateFilterEnabled = false;
                    var query = from x in repository.GetQueryable<InventoryItem>()
                                select new { x.Guid, x.Tag };
                    var inventoryItemTags = await query.ToListAsync();
                    attachmentInventoryItemTags = inventoryItemTags.Select(u => new ValueTuple<Guid, string>(u.Guid, u.Tag)).ToList();
                }
            }

            // Attachments are processed five at a time, each chunk with fresh source and target
            // repositories. Progress is reported before each chunk as ceil(100 * (i + 1) / count).
            // Example: for 12 attachments, i = 0, 5 and 10 report 9, 50 and 92.
            const int chunkSize = 5; // to avoid "A second operation started on this context before a previous asynchronous operation completed" (could be decreased but performance would be worse)
            for (var i = 0; i < sourceAttachmentGuids.Count; i += chunkSize)
            {
                progress.Report((int)Math.Ceiling(100.0 * (i + 1) / sourceAttachmentGuids.Count));
                var chunkGuids = sourceAttachmentGuids.Skip(i).Take(chunkSize);
                using (var sourceRepository = _sourceDatabase.GetRepository())
                {
                    sourceRepository.Context.RecordStateFilterEnabled = false;
                    using (var targetRepository = _targetDatabase.GetRepository())
                    {
                        // do not record changes
                        targetRepository.Context.RecordStateFilterEnabled = false;
                        targetRepository.Context.DoNotSaveLastChange = true;

                        // load source attachments
                        var sourceAttachments = await sourceRepository.GetQueryable<Attachment>().Where(x => chunkGuids.Contains(x.Guid)).Include(x => x.Data).Include(x => x.Thumbnail).ToListAsync();

                        // load target attachments
                        var targetAttachments = await targetRepository.GetQueryable<Attachment>().Where(x => chunkGuids.Contains(x.Guid)).Include(x => x.Data).Include(x => x.Thumbnail).ToListAsync();
                        foreach (var sourceAttachment in sourceAttachments)
                        {
                            var targetAttachment = targetAttachments.FirstOrDefault(x => x.Guid == sourceAttachment.Guid);
                            // A source attachment without a matching target row is skipped
                            // silently.
                            if (targetAttachment != null)
                            {
                                try
                                {
                                    // import file content
                                    string inventoryItemTag = null;
                                    // The tag stays null for database storage and for attachments
                                    // that are not InventoryItemAttachment. If the item guid is
                                    // not among the loaded tags, FirstOrDefault also gives null.
                                    if (_targetDatabase.Multimedia.StorageType == StorageTypes.External && attachmentInventoryItemTags != null)
                                    {
                                        if (targetAttachment is InventoryItemAttachment inventoryItemAttachment)
                                        {
                                            inventoryItemTag = attachmentInventoryItemTags
                                                .Where(x => x.Item1 == inventoryItemAttachment.InventoryItemGuid)
                                                .Select(x => x.Item2)
                                                .FirstOrDefault();
                                        }
                                    }
                                    _targetDatabase.Multimedia.ImportData(sourceAttachment, _sourceDatabase.Multimedia, project.ModelObject, targetAttachment, project.ModelObject, inventoryItemTag);
                                }
                                catch (Exception e)
                                {
                                    // A failed file is recorded as a warning and the loop
                                    // continues with the next attachment, so one bad file does not
                                    // stop the export.
                                    AddToExportLog(LocalizationHelper.GetLocalized("Messages.ExportFileError", sourceAttachment.Name, e.GetAllMessages(" ")));
                                }
                            }
                        }

                        // save changes
                        await targetRepository.SaveAsync();
                    }
                }
            }

            data.Dispose();
        }

        /// <summary>
        /// Builds a per-column accessor and type for InsertData. The foreach variable is captured
        /// per iteration, so each lambda reads its own column.
        /// </summary>
        private Dictionary<string, (Func<DataRow, object> value, Type dataType)> GetInsertMapping(DataTable data)
        {
            var mapping = new Dictionary<string, (Func<DataRow, object> value, Type dataType)>();
            foreach (DataColumn column in data.Columns)
            {
                // Duplicate column names in the DataTable would make Add throw, but DataTable
                // already requires unique column names.
                mapping.Add(column.ColumnName, (x => x[column.ColumnName], column.DataType));
            }

            return mapping;
        }

        private void ApplyFilter(DataTable data, string tableName, List<Guid> inventoryItemFilteredGuids)
        {
            // Rows are matched on InventoryItemGuid, except in the inventory item table itself,
            // where the row's own Guid is the item guid.
            var filterTableColumn = "InventoryItemGuid";
            if (tableName == "D_InventoryItem")
            {
                // in inventory item table filter by guid
                filterTableColumn = "Guid";
            }
            // Tables without the match column are left unchanged, so the filter only affects rows
            // tied to an inventory item.
            if (data.Columns.Contains(filterTableColumn))
            {
                // Rows with a null item guid are kept. Other values are read as Guid, or parsed
                // from their string form when stored as text, and rows not in the filter list are
                // removed. ToList materializes the matches first because removing rows while
                // enumerating the collection would throw.
                data.AsEnumerable().Where(x => x[filterTableColumn] != DBNull.Value && !inventoryItemFilteredGuids.Contains(x[filterTableColumn] as Guid? ?? new Guid(x[filterTableColumn].ToString()))).ToList().ForEach(x => data.Rows.Remove(x));
            }
        }

        public void Dispose()
        {
            // Removes the temp file if an export left one behind. After a successful move there is
            // nothing to delete.
            DeleteTempDatabase();
        }
    }
}
