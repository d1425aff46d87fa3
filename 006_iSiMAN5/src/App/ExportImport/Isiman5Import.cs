/*
 * Copies a chosen database file to a temporary file, opens the copy as SQLite, and accepts it only
 * when its newest recorded schema version equals the current one. OpenSourceDatabase must run
 * first; GetProjects then lists the source projects, and ImportProjects moves each selected
 * project into the target database one at a time. Each project is moved table by table in a fixed
 * order. In copy mode every GUID is remapped through a per-project dictionary; in overwrite and
 * synchronize modes rows are upserted under a condition. Attachment rows follow, then their binary
 * content in small chunks. Warnings and per-project failures collect in one shared log, and
 * Dispose deletes the temporary copy.
 */
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using log4net;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalroNia.Wpf.Extensions;
using iSiMAN5.Data.Databases;
using System.IO;
using System.Text;

namespace iSiMAN5.App.ExportImport
{
    /// <summary>
    /// Holds at most one opened source copy at a time. GetProjects returns an empty list and
    /// ImportProjects throws until OpenSourceDatabase has assigned a source database.
    /// </summary>
    public class Isiman5Import : IDisposable
    {
        private readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDatabase _targetDatabase;
        private string _sourceDatabasePath;
        /// <summary>
        /// Path of the working copy that the SQLite source object actually opens. The file at
        /// _sourceDatabasePath is only read by File.Copy.
        /// </summary>
        private string _tempDatabasePath;
        private SQLite _sourceDatabase;
        /// <summary>
        /// Stays null until the first warning or error is added, so ImportLog returns null after a
        /// run with no problems.
        /// </summary>
        private StringBuilder _importLogBuilder;

        public Isiman5Import(IDatabase targetDatabase)
        {
            _targetDatabase = targetDatabase;
        }

        /// <summary>
        /// Reset to null at the start of every ImportProjects call, so it only ever shows the
        /// entries of the latest run.
        /// </summary>
        public string ImportLog => _importLogBuilder?.ToString();

        /// <summary>
        /// Opens a copy rather than the chosen file, so the chosen file itself is only read by the
        /// copy step. Returns the version only when it matches Configuration.DB_VERSION exactly;
        /// both older and newer sources are rejected.
        /// </summary>
        public Version OpenSourceDatabase(string sourceDatabasePath)
        {
            // Cleared first so that a failure while copying leaves no earlier source database in
            // place for GetProjects or ImportProjects.
            _sourceDatabase = null;
            _sourceDatabasePath = sourceDatabasePath;

            try
            {
                CreateTempDatabase(_sourceDatabasePath);

                _sourceDatabase = new SQLite(_tempDatabasePath, false);
                _sourceDatabase.Init(null).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Every open failure becomes one localized message with the original message on
                // the next line, and the original exception is kept as the inner exception.
                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.SourceDatabaseOpenError", true) + Environment.NewLine + ex.Message, ex);
            }

            // Read outside the try block, so the version-missing ISiManException reaches the
            // caller as is instead of being wrapped as an open error.
            Version sourceDatabaseVersion = GetSourceDatabaseVersion();

            if (sourceDatabaseVersion != Configuration.DB_VERSION)
                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.iSiMAN5DbVersionNotSupported", true));
            
            return sourceDatabaseVersion;
        }

        /// <summary>
        /// Returns one entry per source project sorted by name, or an empty list when no source
        /// database is open.
        /// </summary>
        public List<ProjectImportDto> GetProjects()
        {
            List<ProjectImportDto> result = new List<ProjectImportDto>();

            if (_sourceDatabase != null)
            {
                using (IRepository repo = _sourceDatabase.GetRepository())
                {
                    // With the record-state filter off, projects whose RecordState is anything
                    // other than Default are listed too; IsDeleted marks them.
                    repo.Context.RecordStateFilterEnabled = false;

                    List<Project> projects = repo.GetQueryable<Project>()
                        .OrderBy(x => x.Name)
                        .ToList();

                    foreach (Project project in projects)
                    {
                        // SynchronizationGuid carries the source project's Guid, and every later
                        // per-project query in the source and the target filters on it.
                        result.Add(new ProjectImportDto()
                        {
                            OriginalName = project.Name,
                            IsDeleted = project.RecordState != RecordStates.Active,
                            SynchronizationGuid = project.Guid
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Projects are imported strictly one after another. A failure in one project is logged as
        /// fatal and the loop moves on, so the returned list holds only the projects that finished.
        /// </summary>
        public async Task<List<ProjectDto>> ImportProjects(List<ProjectImportDto> projects, bool importAttachments, string sourceAttachmentsPath, IProgress<ProgressState> progress)
        {
            if (_sourceDatabase == null)
                throw new InvalidOperationException("Source database is not set.");

            _importLogBuilder = null;
            List<ProjectDto> importedProjects = new List<ProjectDto>();

            // The source attachment path is set once before the loop, because ImportAttachments
            // reads binary content through this same source storage for every project.
            if (importAttachments)
                await _sourceDatabase.Multimedia.SetPath(sourceAttachmentsPath, true);

            foreach(ProjectImportDto projectToImport in projects)
            {
                try
                {
                    // Each project gets its own Progress<int> that turns its 0–100 value into a
                    // share of the overall bar. The stage text says synchronizing or importing
                    // depending on the Synchronize flag.
                    ProjectDto importedProject = await ImportProject(
                        projectToImport,
                        importAttachments,
                        new Progress<int>(x => ReportImportProjectProgress(
                            progress, 
                            projects,
                            projectToImport, 
                            x,
                            LocalizationHelper.GetLocalized(projectToImport.Synchronize ? "Messages.SynchronizingData" : "Messages.ImportingData", true))));
                    importedProjects.Add(importedProject);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    // Fatal entries are prefixed with an asterisk and carry all nested exception
                    // messages joined by spaces.
                    AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportFatalError", ex.GetAllMessages(" ")), projectToImport, true);
                }
            }

            return importedProjects;
        }

        /// <summary>
        /// Returns null when no source database has been opened.
        /// </summary>
        public MultimediaStorage GetSourceMultimediaStorage()
        {
            return _sourceDatabase?.Multimedia;
        }

        /// <summary>
        /// Takes the DbVersion row with the latest Date. A source without any such row is rejected,
        /// and a missing source yields an empty Version.
        /// </summary>
        private Version GetSourceDatabaseVersion()
        {
            if (_sourceDatabase != null)
            {
                using (IRepository repo = _sourceDatabase.GetRepository())
                {
                    DbVersion dbVersion = repo.FindAll<DbVersion>(null, x => x.OrderByDescending(y => y.Date), null, 1)
                        .FirstOrDefault();

                    if (dbVersion != null)
                        return dbVersion.Version;
                    else
                        throw new ISiManException(LocalizationHelper.GetLocalized("Messages.DatabaseVersionMissing", true));
                }
            }

            return new Version();
        }

        /// <summary>
        /// Entries are separated by one blank line, because two line breaks are appended before
        /// every entry except the first. A fatal entry reads like "* Error - Imported name:
        /// message", using the localized word.
        /// </summary>
        private void AddToImportLog(string message, ProjectImportDto projectToImport, bool fatal = false)
        {
            if (_importLogBuilder == null)
                _importLogBuilder = new StringBuilder();
            else
            {
                _importLogBuilder.AppendLine();
                _importLogBuilder.AppendLine();
            }

            string messageType = fatal ?
                "* " + LocalizationHelper.GetLocalized("Messages.Error", true) :
                LocalizationHelper.GetLocalized("Messages.Warning", true);

            _importLogBuilder.AppendFormat("{0} - {1}: {2}", messageType, projectToImport.ImportedName, message);
        }

        /// <summary>
        /// The previous temporary copy is deleted first, so opening another source does not leave
        /// old copies in the temp folder. The copy overwrites the target path in case that path
        /// already exists as a file.
        /// </summary>
        private void CreateTempDatabase(string sourceDatabasePath)
        {
            DeleteTempDatabase();

            string tempDatabasePath = Io.CreateTempFile(Program.TempDir, ".db");
            File.Copy(sourceDatabasePath, tempDatabasePath, true);

            _tempDatabasePath = tempDatabasePath;
        }

        /// <summary>
        /// All errors are swallowed, so a locked or already removed temporary file never makes
        /// Dispose or a reopen throw.
        /// </summary>
        private void DeleteTempDatabase()
        {
            try
            {
                if (!string.IsNullOrEmpty(_tempDatabasePath) && File.Exists(_tempDatabasePath))
                    File.Delete(_tempDatabasePath);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Each project owns an equal slice of 0–100 by its position in the list. With four
        /// projects, the third reporting 50 gives a step of 25, and the total is 2 × 25 + 25 × 0.5
        /// = 62.5. The message names the imported name for copies and the synchronizing target name
        /// otherwise.
        /// </summary>
        private void ReportImportProjectProgress(IProgress<ProgressState> progress, List<ProjectImportDto> projects, ProjectImportDto project, decimal progressValue, string stage = null)
        {
            int projectCount = projects.Count;
            int projectIndex = projects.FindIndex(x => x == project) + 1;

            decimal projectStepValue = 100m / projectCount;
            decimal currentTotalProgressValue = (projectIndex - 1) * projectStepValue + projectStepValue * (progressValue / 100);

            string message = LocalizationHelper.GetLocalized(
                project.Synchronize ? "Messages.SynchronizingProject" : "Messages.ImportingProject",
                project.Copy ? project.ImportedName : project.SynchronizingTargetName, projectIndex.ToString(), projectCount.ToString());

            if (!string.IsNullOrEmpty(stage))
                message += Environment.NewLine + stage;

            progress.Report(new ProgressState(message, currentTotalProgressValue));
        }

        /// <summary>
        /// Tables go in a fixed order: the project row, then lookup tables, settings, levels, work
        /// orders, inventory items and their details, and finally history. In copy mode the order
        /// also matters for history, whose reference columns are remapped without creating new
        /// mappings, so the rows it points to must be processed earlier in this same call. Table
        /// imports cover 0–80 of the project's progress and attachments cover 80–100.
        /// </summary>
        private async Task<ProjectDto> ImportProject(ProjectImportDto projectToImport, bool importAttachments, IProgress<int> progress)
        {
            progress.Report(0);
            ProjectDto importedProject = null;

            await ImportTableData("D_Project", projectToImport);
            await ImportTableData("L_Worker", projectToImport);
            await ImportTableData("L_WorkLimitations", projectToImport);
            await ImportTableData("L_Vitality", projectToImport);
            await ImportTableData("L_Vigor", projectToImport);
            await ImportTableData("L_TreeSite", projectToImport);
            await ImportTableData("L_TreeAssociate", projectToImport);
            await ImportTableData("L_TrafficFrequency", projectToImport);
            await ImportTableData("L_TotalResult", projectToImport);
            await ImportTableData("L_ToolAdvice", projectToImport);
            await ImportTableData("L_Technology", projectToImport);
            await ImportTableData("L_SurfaceSealing", projectToImport);
            await ImportTableData("L_StemSprecles", projectToImport);
            await ImportTableData("L_StemGrowth", projectToImport);
            await ImportTableData("L_StemFlux", projectToImport);
            await ImportTableData("L_ShrubType", projectToImport);
            await ImportTableData("L_ShrubHeightClass", projectToImport);
            await ImportTableData("L_ShrubDamage", projectToImport);
            await ImportTableData("L_ShootPattern", projectToImport);
            await ImportTableData("L_ShootLength", projectToImport);
            await ImportTableData("L_ShootGrowth", projectToImport);
            await ImportTableData("L_SafetyExpectation", projectToImport);
            await ImportTableData("L_RootSystem", projectToImport);
            await ImportTableData("L_ReducedStability", projectToImport);
            await ImportTableData("L_ProtectionStatus", projectToImport);
            await ImportTableData("L_Priority", projectToImport);
            await ImportTableData("L_PlantSpecies", projectToImport);            
            await ImportTableData("L_PathogenType", projectToImport);
            await ImportTableData("L_PathogenLocation", projectToImport);
            await ImportTableData("L_PathogenImpact", projectToImport);
            await ImportTableData("L_PathogenDirection", projectToImport);
            await ImportTableData("L_Pathogen", projectToImport);
            await ImportTableData("L_Owner", projectToImport);
            await ImportTableData("L_Neighborhood", projectToImport);
            await ImportTableData("L_Longevity", projectToImport);
            await ImportTableData("L_Location", projectToImport);
            await ImportTableData("L_InspectionCycle", projectToImport);
            await ImportTableData("L_HistoricalValue", projectToImport);
            await ImportTableData("L_HealthHazard", projectToImport);
            await ImportTableData("L_HabitatValue", projectToImport);
            await ImportTableData("L_Habitat", projectToImport);
            await ImportTableData("L_GroupType", projectToImport);
            await ImportTableData("L_Execution", projectToImport);
            await ImportTableData("L_EcoValue", projectToImport);
            await ImportTableData("L_Defoliation", projectToImport);
            await ImportTableData("L_Deadwood", projectToImport);
            await ImportTableData("L_DamageDegree", projectToImport);
            await ImportTableData("L_CrownShape", projectToImport);
            await ImportTableData("L_CrownSector", projectToImport);
            await ImportTableData("L_CrownLevel", projectToImport);
            await ImportTableData("L_Contractor", projectToImport);
            await ImportTableData("L_Compaction", projectToImport);
            await ImportTableData("L_CodominantsDescription", projectToImport);
            await ImportTableData("L_Codominants", projectToImport);
            await ImportTableData("L_BudQuantity", projectToImport);
            await ImportTableData("L_Branches", projectToImport);
            await ImportTableData("L_BioticDamage", projectToImport);
            await ImportTableData("L_Bark", projectToImport);
            await ImportTableData("L_AmenityValue", projectToImport);
            await ImportTableData("L_AgeClass", projectToImport);
            await ImportTableData("L_Access", projectToImport);
            await ImportTableData("L_AbioticDamage", projectToImport);

            await ImportTableData("D_ProjectSettings", projectToImport);
            await ImportTableData("I_Query", projectToImport);
            await ImportTableData("I_Chart", projectToImport);
            await ImportTableData("I_BrinonorService", projectToImport);
            await ImportTableData("D_LevelSettings", projectToImport);
            await ImportTableData("D_UdfSettings", projectToImport);
            progress.Report(20);
            await ImportTableData("D_UdfOption", projectToImport);
            await ImportTableData("D_Level", projectToImport);
            await ImportTableData("D_WorkOrder", projectToImport);
            progress.Report(30);
            await ImportTableData("D_InventoryItem", projectToImport);
            progress.Report(50);            
            await ImportTableData("D_InventoryItemGroupSpecies", projectToImport);
            await ImportTableData("D_TreePathogen", projectToImport);
            progress.Report(60);
            await ImportTableData("D_Work", projectToImport);
            progress.Report(65);
            await ImportTableData("D_UdfData", projectToImport);
            await ImportTableData("D_InventoryItemNote", projectToImport);
            progress.Report(70);
            await ImportTableData("D_InventoryItemHistory", projectToImport);
            progress.Report(80);

            if (importAttachments)
                await ImportAttachments(
                    projectToImport,
                    new Progress<int>(x =>
                    {
                        // Scales attachment progress into the remaining 20 points, rounding up.
                        // For example, 33 gives ceil(6.6) = 7 and a report of 87.
                        int progressValue = (int)Math.Ceiling(20 * x / 100d);
                        progress.Report(80 + progressValue);
                    }));

            // ImportedGuid must identify the project row in the target by now. Without it the
            // project counts as failed, and ImportProjects logs it as fatal.
            if (projectToImport.ImportedGuid.HasValue)
            {
                using (IRepository repo = _targetDatabase.GetRepository())
                {
                    // The record-state filter is off so the project is found even when its record
                    // state is not Default.
                    repo.Context.RecordStateFilterEnabled = false;

                    importedProject = ProjectDto.Create(await repo.GetAsync<Project>(projectToImport.ImportedGuid.Value));
                }
            }
            else
                throw new ISiManException("Imported project GUID is missing.");

            progress.Report(100);
            return importedProject;
        }

        /// <summary>
        /// Selects every column of the table, limited to the project's rows when
        /// GetProjectCondition returns a condition. Without a condition the whole table is taken.
        /// The chosen mode then decides between a conditional upsert and a copy under new GUIDs.
        /// </summary>
        private async Task ImportTableData(string tableName, ProjectImportDto project)
        {
            string selectCommand = $"SELECT * FROM \"{tableName}\" WHERE 1=1";
            string projectCondition = _sourceDatabase.GetProjectCondition(tableName);

            if (!string.IsNullOrEmpty(projectCondition))
                selectCommand += $" AND {projectCondition} = '{project.SynchronizationGuid.ToString()}'";

            // Levels are read in order of their settings' Depth, so shallower levels are inserted
            // before deeper ones.
            if (tableName == "D_Level")
                selectCommand += $" ORDER BY (SELECT \"Depth\" FROM \"D_LevelSettings\" WHERE \"D_LevelSettings\".\"Guid\" = \"D_Level\".\"LevelSettingsGuid\")";

            DataTable data = await _sourceDatabase.Queries.QueryDataAsync(selectCommand);
            Dictionary<string, (Func<DataRow, object> f, Type t)> insertMapping = GetInsertMapping(data);
            string where = null;

            // Synchronize: a table with a LastChange column replaces an existing target row only
            // when the incoming LastChange is newer and the row belongs to the project. "excluded"
            // names the incoming row of the upsert.
            if (project.Synchronize)
            {
                if (insertMapping.ContainsKey("LastChange"))
                    where = $"\"{tableName}\".\"LastChange\" < \"excluded\".\"LastChange\" AND {projectCondition} = '{project.SynchronizationGuid.ToString()}'";
                else
                {
                    // Without LastChange, a row is updated only if at least one column differs.
                    // "is not" and "IS DISTINCT FROM" both treat NULL as a comparable value, so
                    // NULL versus 'a' counts as different, where a plain <> would give NULL.
                    string op = _targetDatabase.Type == DatabaseType.SQLite ? "is not" : "IS DISTINCT FROM";
                    where = $"{projectCondition} = '{project.SynchronizationGuid.ToString()}' AND ({string.Join(" OR ", insertMapping.Keys.Select(x => $"\"{tableName}\".\"{x}\" {op} excluded.\"{x}\""))})";
                }
            }
            else if (project.Overwrite)
            {
                // Overwrite uses the same difference test as synchronizing without LastChange,
                // whatever the LastChange dates are.
                string op = _targetDatabase.Type == DatabaseType.SQLite ? "is not" : "IS DISTINCT FROM";
                where = $"{projectCondition} = '{project.SynchronizationGuid.ToString()}' AND ({string.Join(" OR ", insertMapping.Keys.Select(x => $"\"{tableName}\".\"{x}\" {op} excluded.\"{x}\""))})";
            }
            else
            {
                // Copy mode remaps GUIDs in place. The helper reads the table name from the
                // DataTable itself, not from tableName. The single project row is then renamed to
                // the chosen name and its LastOpenedDate is cleared.
                RegenerateGuids(project, data);

                if (tableName == "D_Project" && data.Rows.Count == 1)
                {
                    data.Rows[0]["Name"] = project.ImportedName;
                    data.Rows[0]["LastOpenedDate"] = DBNull.Value;
                }
            }

            // In copy mode the where clause is null, and the flag passed is true for every mode
            // except copy.
            await _targetDatabase.Queries.InsertData(data.AsEnumerable(), tableName, insertMapping, !project.Copy, where);
            data.Dispose();
        }

        /// <summary>
        /// Attachment rows are copied without their Data, Thumbnail and DiskStorageFileName
        /// columns. Binary content is then transferred separately per attachment through the
        /// multimedia storages, five attachments at a time.
        /// </summary>
        private async Task ImportAttachments(ProjectImportDto project, IProgress<int> progress)
        {
            string tableName = "D_Attachment";
            // WHERE 1=0 returns no rows, only the column schema, which is used to build the
            // reduced column list.
            string selectCommand = $"SELECT * FROM \"{tableName}\" WHERE 1=0";
            DataTable data = await _sourceDatabase.Queries.QueryDataAsync(selectCommand);

            string columns = "";

            foreach (DataColumn column in data.Columns)
            {
                if (column.ColumnName == nameof(Attachment.Data) || column.ColumnName == nameof(Attachment.Thumbnail) || column.ColumnName == nameof(Attachment.DiskStorageFileName))
                    continue;

                if (columns.Length > 0)
                    columns += ", ";

                columns += $"\"{tableName}\".\"{column.ColumnName}\"";
            }

            selectCommand = $"SELECT {columns} FROM \"{tableName}\" WHERE 1=1";
            string projectCondition = _sourceDatabase.GetProjectCondition(tableName);

            if (!string.IsNullOrEmpty(projectCondition))
                selectCommand += $" AND {projectCondition} = '{project.SynchronizationGuid.ToString()}'";

            // The same select later runs against the target in synchronize mode, because the
            // column list and project condition are written with the table name and fit both
            // databases.
            DataTable sourceIsiman5Attachments = await _sourceDatabase.Queries.QueryDataAsync(selectCommand);

            using (IRepository sourceRepo = _sourceDatabase.GetRepository())
            {
                sourceRepo.Context.RecordStateFilterEnabled = false;

                Project sourceProject = await sourceRepo.GetAsync<Project>(project.SynchronizationGuid);

                using (IRepository targetRepo = _targetDatabase.GetRepository())
                {
                    targetRepo.Context.RecordStateFilterEnabled = false;

                    Project importedProject = await targetRepo.GetAsync<Project>(project.ImportedGuid);

                    Dictionary<string, (Func<DataRow, object> f, Type t)> insertMapping = GetInsertMapping(sourceIsiman5Attachments);

                    // targetGuids refers to the same list object as sourceGuids unless copy mode
                    // replaces it. In synchronize mode, removals from sourceGuids therefore remove
                    // from targetGuids too, and positions stay aligned.
                    List<Guid> sourceGuids = sourceIsiman5Attachments.AsEnumerable().Select(x => x["Guid"].ConvertDbValue<Guid>()).ToList();
                    List<Guid> targetGuids = sourceGuids;

                    string where = null;

                    if (project.Synchronize)
                    {
                        where = $"\"{tableName}\".\"LastChange\" < \"excluded\".\"LastChange\" AND {projectCondition} = '{project.SynchronizationGuid.ToString()}'";

                        // z datasetu vyfiltruju pouze vztahy, které nejsou zmínìné v databázi (nebo mají novìjší datum LastChange).
                        var sourceAttachmentStates = sourceIsiman5Attachments
                            .AsEnumerable()
                            .Select(x => new { Guid = x["Guid"].ConvertDbValue<Guid>(), LastChange = x["LastChange"].ConvertDbValue<DateTime>() }).ToList();

                        // Drops from the transfer list every attachment that already exists in the
                        // target with a LastChange at least as recent. For example, source 10:00
                        // and target 10:00 is dropped, while source 11:00 and target 10:00 is
                        // kept.
                        foreach (DataRow row in (await _targetDatabase.Queries.QueryDataAsync(selectCommand)).Rows)
                        {
                            Guid targetGuid = row["Guid"].ConvertDbValue<Guid>();
                            var existingRow = sourceAttachmentStates.FirstOrDefault(x => x.Guid == targetGuid);

                            if (existingRow != null && existingRow.LastChange <= row["LastChange"].ConvertDbValue<DateTime>())
                                sourceGuids.Remove(targetGuid);
                        }

                        sourceAttachmentStates = null;
                    }
                    else if (project.Overwrite)
                    {
                        string op = _targetDatabase.Type == DatabaseType.SQLite ? "is not" : "IS DISTINCT FROM";
                        where = $"{projectCondition} = '{project.SynchronizationGuid.ToString()}' AND ({string.Join(" OR ", insertMapping.Keys.Select(x => $"\"{tableName}\".\"{x}\" {op} excluded.\"{x}\""))})";
                    }
                    else
                    {
                        // After remapping, the target GUIDs are read again from the same rows in
                        // the same order, so position i in both lists refers to the same
                        // attachment.
                        RegenerateGuids(project, sourceIsiman5Attachments);
                        targetGuids = sourceIsiman5Attachments.AsEnumerable().Select(x => x["Guid"].ConvertDbValue<Guid>()).ToList();
                    }

                    // Rows are inserted before any binary content, so the chunk loop below can
                    // load the target attachments by their GUIDs.
                    await _targetDatabase.Queries.InsertData(sourceIsiman5Attachments.AsEnumerable(), tableName, insertMapping, !project.Copy, where);

                    List<(Guid Guid, string Folder)> folders = null;

                    // For disk storage, each inventory item's Tag is collected once as the folder
                    // for that item's attachments.
                    if (_targetDatabase.Multimedia.StorageType == MultimediaStorage.StorageTypes.External)
                    {
                        using (IRepository repo = _targetDatabase.GetRepository())
                        {
                            repo.Context.RecordStateFilterEnabled = false;

                            var invItems = await repo.GetQueryable<InventoryItem>()
                                .Where(x => x.ProjectGuid == project.ImportedGuid)
                                .Select(x => new { x.Guid, x.Tag })
                                .ToListAsync();

                            folders = invItems.Select(x => (x.Guid, x.Tag)).ToList();
                        }
                    }

                    // Each chunk loads at most five attachments, with Data and Thumbnail, from the
                    // source and from the target in new repositories.
                    int chunkLength = 5;
                    for (int i = 0; i < sourceGuids.Count; i += chunkLength)
                    {
                        // Reported before each chunk, rounding up. With 12 attachments, i = 0, 5
                        // and 10 give 9, 50 and 92; 100 is reported by the caller after this
                        // method.
                        int batchProgress = (int)Math.Ceiling(100 * (i + 1) / (double)sourceGuids.Count);
                        progress.Report(batchProgress);

                        List<Guid> chunkSourceGuids = sourceGuids.Skip(i).Take(chunkLength).ToList();
                        List<Guid> chunkTargetGuids = targetGuids.Skip(i).Take(chunkLength).ToList();

                        using (IRepository sourceAttachmentsRepo = _sourceDatabase.GetRepository())
                        {
                            sourceAttachmentsRepo.Context.RecordStateFilterEnabled = false;

                            using (IRepository targetAttachmentsRepo = _targetDatabase.GetRepository())
                            {
                                // It should never save LastChange when importing / synchronizing.
                                targetAttachmentsRepo.Context.RecordStateFilterEnabled = false;
                                targetAttachmentsRepo.Context.DoNotSaveLastChange = true;

                                List<Attachment> sourceAttachments = await sourceAttachmentsRepo.GetQueryable<Attachment>()
                                    .Where(x => chunkSourceGuids.Contains(x.Guid))
                                    .Include(x => x.Data)
                                    .Include(x => x.Thumbnail)
                                    .ToListAsync();

                                List<Attachment> targetAttachments = await targetAttachmentsRepo.GetQueryable<Attachment>()
                                    .Where(x => chunkTargetGuids.Contains(x.Guid))
                                    .Include(x => x.Data)
                                    .Include(x => x.Thumbnail)
                                    .ToListAsync();

                                foreach (Attachment sourceAttachment in sourceAttachments)
                                {
                                    // The target GUID is found by the source GUID's position in
                                    // the chunk, which relies on the two lists being aligned.
                                    Guid targetGuid = chunkTargetGuids[chunkSourceGuids.IndexOf(sourceAttachment.Guid)];
                                    Attachment targetAttachment = targetAttachments.FirstOrDefault(x => x.Guid == targetGuid);

                                    // Source attachments with no matching target row are skipped
                                    // without a log entry.
                                    if (targetAttachment != null)
                                    {
                                        try
                                        {
                                            InventoryItemAttachment attachment = targetAttachment as InventoryItemAttachment;
                                            string folder = null;

                                            // A folder is chosen only for inventory item
                                            // attachments under disk storage; any other attachment
                                            // gets a null folder.
                                            if (_targetDatabase.Multimedia.StorageType == MultimediaStorage.StorageTypes.External && folders != null)
                                            {
                                                if (attachment != null)
                                                    folder = folders.Where(x => x.Guid == attachment.InventoryItemGuid).Select(x => x.Folder).FirstOrDefault();
                                            }

                                            _targetDatabase.Multimedia.ImportData(sourceAttachment, _sourceDatabase.Multimedia, sourceProject, targetAttachment, importedProject, folder);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed file is logged as a warning only, and the
                                            // remaining attachments and the project import go on.
                                            AddToImportLog(LocalizationHelper.GetLocalized("Messages.ImportFileError", sourceAttachment.Name, ex.GetAllMessages(" ")), project);
                                        }
                                    }
                                }

                                // Changes made by ImportData are saved once per chunk.
                                await targetAttachmentsRepo.SaveAsync();
                            }
                        }
                    }

                    sourceIsiman5Attachments.Dispose();
                }
            }            
        }

        /// <summary>
        /// Maps every column name to a getter that reads that cell from a row, paired with the
        /// column's data type. The keys are the column names that the where clauses compare, and
        /// they are unique because DataTable column names are unique. Each lambda captures its own
        /// column, since foreach variables are per iteration.
        /// </summary>
        private Dictionary<string, (Func<DataRow, object> f, Type t)> GetInsertMapping(DataTable data)
        {
            Dictionary<string, (Func<DataRow, object> f, Type t)> mapping = new Dictionary<string, (Func<DataRow, object> f, Type t)>();

            foreach (DataColumn column in data.Columns)
                mapping.Add(column.ColumnName, (x => x[column.ColumnName], column.DataType));

            return mapping;
        }

        /// <summary>
        /// History rows are handled separately, because the meaning of their GUID columns depends
        /// on EntityType and PropertyName. In all other tables, every column with a key is remapped
        /// row by row through the project's shared mapping. The same old GUID therefore gets the
        /// same new GUID in every table; for example, D_ProjectSettings.Guid and
        /// ProjectSettingsGuid both resolve through the "ProjectGuid" mapping.
        /// </summary>
        private void RegenerateGuids(ProjectImportDto project, DataTable data)
        {
            string tableName = data.TableName;

            if (tableName == "D_InventoryItemHistory")
            {
                FixHistoryGuids(project, data);
                return;
            }

            foreach (DataColumn column in data.Columns)
            {
                string key = GetGuidColumnKey(tableName, column.ColumnName);

                if (!string.IsNullOrEmpty(key))
                {
                    foreach (DataRow row in data.Rows)
                    {
                        FixCellValue(project, row, column.ColumnName, key);
                    }
                }
            }
        }

        /// <summary>
        /// Null and DBNull cells and a null key leave the row unchanged. A Guid cell or a string
        /// cell is parsed, mapped, and written back as a string. When createMissingGuid is false,
        /// an unmapped GUID stays as it was.
        /// </summary>
        private void FixCellValue(ProjectImportDto project, DataRow row, string columnName, string guidColumnKey, bool createMissingGuid = true)
        {
            if (columnName == null || guidColumnKey == null)
                return;

            object value = row[columnName];
            if (value == null || value == DBNull.Value)
            {
                return;
            }

            if (value is Guid || value is Guid?)
            {
                Guid? oldGuid = (Guid?)value;
                if (oldGuid != null)
                {
                    Guid? newGuid = GetGuid(project, guidColumnKey, oldGuid.Value, createMissingGuid);
                    if (newGuid != null)
                        row[columnName] = newGuid.Value.ToString();                        
                }
            }
            else if (value is string str)
            {
                // A string that is not a GUID makes the Guid constructor throw, and the exception
                // ends the current project's import as fatal.
                Guid oldGuid = new Guid(str);
                Guid? newGuid = GetGuid(project, guidColumnKey, oldGuid, createMissingGuid);
                if (newGuid != null)
                    row[columnName] = newGuid.Value.ToString();
            }
        }

        /// <summary>
        /// The history row's own Guid and its InventoryItemGuid may get new mappings. The three
        /// reference columns are only translated when an earlier table already mapped that GUID
        /// under the chosen key. An EntityType outside 0–8 or a non-GUID PropertyName leaves a null
        /// key, and then the cell is not touched.
        /// </summary>
        private void FixHistoryGuids(ProjectImportDto project, DataTable data)
        {
            foreach (DataRow row in data.Rows)
            {
                FixCellValue(project, row, "Guid", "InventoryItemHistoryGuid");
                FixCellValue(project, row, "InventoryItemGuid", "InventoryItemGuid");

                long entityType = row.Field<long>("EntityType");
                string propertyName = row.Field<string>("PropertyName");

                // Zkusím zjistit sloupec se souèasným GUID (PK) záznamu.
                string relatedEntityGuidFieldName = null;
                switch (entityType)
                {
                    case 0: // InventoryItem
                    case 1: // Tree
                    case 2: // Plant
                    case 3: // Pole
                        relatedEntityGuidFieldName = "InventoryItemGuid";
                        break;
                    case 4: // TreePathogen
                        relatedEntityGuidFieldName = "TreePathogenGuid";
                        break;
                    case 5: // InventoryItemGroupSpecies
                        relatedEntityGuidFieldName = "InventoryItemGroupSpeciesGuid";
                        break;
                    case 6: // InventoryItemUdfData
                        relatedEntityGuidFieldName = "UdfDataGuid";
                        break;
                    case 7: // InventoryItemNote
                        relatedEntityGuidFieldName = "InventoryItemNoteGuid";
                        break;
                    case 8: // Work
                        relatedEntityGuidFieldName = "WorkGuid";
                        break;
                    default:
                        break;
                }

                // Pokud name podaøilo zjistit, je oldValueGuid a newValueGuid stejné jako název polozky v PropertyName.
                // Pokud nenení v PropertyName (napø. {RelatedEntityOperation}), tak se nemení.
                string originalGuidColumnName = null;
                // "Guid" means the entity's own key, for example WorkGuid when EntityType is 8.
                // Any other name ending in Guid is used as the key as it stands, for example
                // WorkOrderGuid.
                if (propertyName != null)
                {
                    if (propertyName == "Guid")
                        originalGuidColumnName = relatedEntityGuidFieldName;
                    else if (propertyName.EndsWith("Guid"))
                        originalGuidColumnName = propertyName;
                }

                FixCellValue(project, row, "RelatedEntityGuid", relatedEntityGuidFieldName, false);
                FixCellValue(project, row, "OldValueGuid", originalGuidColumnName, false);
                FixCellValue(project, row, "NewValueGuid", originalGuidColumnName, false);
            }
        }

        /// <summary>
        /// Returns the mapping key for a column, or null for columns that do not end in Guid, which
        /// RegenerateGuids skips. The Guid column of D_ProjectSettings and any ProjectSettingsGuid
        /// share "ProjectGuid", and D_Level's ParentGuid shares "LevelGuid" so parents and children
        /// map consistently.
        /// </summary>
        private string GetGuidColumnKey(string tableName, string columnName)
        {
            if (columnName == "Guid")
            {
                if (tableName == "D_ProjectSettings")
                    return "ProjectGuid";
                else
                    return tableName.Tail("_") + "Guid";
            }
            else if (columnName.EndsWith("Guid"))
            {
                if (columnName == "ProjectSettingsGuid")
                    return "ProjectGuid";
                else if (tableName == "D_Level" && columnName == "ParentGuid")
                    return "LevelGuid";
                else
                    return columnName;
            }

            return null;
        }

        /// <summary>
        /// Looks up the old GUID under the key and creates the key's dictionary on first use. A
        /// known GUID returns its stored replacement. An unknown GUID returns a new one that is
        /// stored, or null when createMissingGuid is false.
        /// </summary>
        private Guid? GetGuid(ProjectImportDto project, string columnKey, Guid oldGuid, bool createMissingGuid)
        {
            if (project.Isi5GuidMapping.ContainsKey(columnKey))
            {
                if (project.Isi5GuidMapping[columnKey].ContainsKey(oldGuid))
                {
                    return project.Isi5GuidMapping[columnKey][oldGuid];
                }
                else if (createMissingGuid)
                {
                    Guid newGuid = Guid.NewGuid();
                    project.Isi5GuidMapping[columnKey][oldGuid] = newGuid;
                    return newGuid;
                }
            }
            else if (createMissingGuid)
            {
                Guid newGuid = Guid.NewGuid();
                project.Isi5GuidMapping[columnKey] = new Dictionary<Guid, Guid>
                {
                    { oldGuid, newGuid }
                };

                return newGuid;
            }

            return null;
        }

        /// <summary>
        /// Only removes the temporary copy; any error while deleting it is swallowed.
        /// </summary>
        public void Dispose()
        {
            DeleteTempDatabase();
        }
    }
}
